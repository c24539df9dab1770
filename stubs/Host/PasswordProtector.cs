// Stands in for the host's password protector (IPE), which the legacy Exchange importer hands its
// stored password to. There is no Windows data protection on this machine: a stored password is
// the Base64 form of its UTF-8 text, and Decrypt turns it back.
namespace ManicTime.Api
{
    public interface IPE
    {
        string Decrypt(string protectedText);
    }

    public class PasswordProtector : IPE
    {
        public string Decrypt(string protectedText) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(protectedText));
    }
}
