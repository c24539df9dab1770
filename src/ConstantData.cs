/// <summary>
/// Hidden numeric constants, read as text from the same table as StringResources.
/// </summary>
internal static class ConstantData
{
    public static int GetInt(int id)
    {
        return int.Parse(StringResources.GetString(id), System.Globalization.CultureInfo.InvariantCulture);
    }
}
