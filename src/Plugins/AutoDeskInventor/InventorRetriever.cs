/*
 * Reports the document open in a running Inventor instance as a DocumentInfo. CheckForProcess
 * matches the process by name. GetDocumentFromApplication calls GetInventorDrawing, which reads
 * the active document's full path through late-bound COM property gets. The result is cached under
 * the process name, so a busy Inventor still yields the last document read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheOnProcess)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// HResult is a signed int, so the catch filter casts it to uint before comparing it with
        /// this constant.
        /// </summary>
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

        // Checks whether the affected process is AutoDesk Inventor
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // The comparison ignores case, so "Inventor" matches, but a name with an ".exe" suffix
            // does not.
            return String.Equals(application.ProcessName, "inventor", StringComparison.OrdinalIgnoreCase);
        }

        // For caching (if not disabled)
        private readonly Dictionary<string, DocumentInfo> _cache = new Dictionary<string, DocumentInfo>();

        // While Inventor is busy it answers with RPC_E_SERVERCALL_RETRYLATER; the last document
        // read for the process stands until it answers again.
        protected override DocumentInfo GetDocumentFromApplication(ApplicationInfo application)
        {
            try
            {
                // The assignment stores the result, even a null, before returning it. A later busy
                // reply then returns that null. All processes named "inventor" share this one
                // entry.
                return _cache[application.ProcessName] = GetInventorDrawing();
            }
            catch (COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
            {
                // Gives null if nothing was read yet. COM errors with any other HRESULT are not
                // caught and propagate.
                return _cache.GetValueOrDefault(application.ProcessName);
            }
        }

        // This collects the data from invertor via COM
        private DocumentInfo GetInventorDrawing()
        {
            object inventor = null;
            object activeDoc = null;
            try
            {
                inventor = Finkit.ManicTime.Common.Win32.COM.MarshalEx.GetActiveObject("Inventor.Application");

                if (inventor == null)
                    return null;

                // InvokeMember with GetProperty reads the property by name at run time, so no
                // compiled Inventor types are needed.
                activeDoc = inventor.GetType().InvokeMember(
                    "ActiveDocument",
                    BindingFlags.GetProperty,
                    null,
                    inventor,
                    null
                    );

                if (activeDoc == null)
                    return null;

                var fileName = (string)activeDoc.GetType().InvokeMember(
                    "FullFileName",
                    BindingFlags.GetProperty,
                    null,
                    activeDoc,
                    null
                    );

                // A null or empty path yields no document.
                if (string.IsNullOrEmpty(fileName))
                    return null;

                // For "C:\Parts\Bracket.ipt" the group name is "Bracket" and the document name is
                // the full path.
                return new DocumentInfo()
                {
                    DocumentGroupName = System.IO.Path.GetFileNameWithoutExtension(fileName),
                    DocumentName = fileName,
                    DocumentType = "Inventor drawing"
                };
            }
            finally
            {
                // Releases the COM references even when an early return or a failed COM call leaves
                // the method.
                if (activeDoc != null)
                    Marshal.ReleaseComObject(activeDoc);
                if (inventor != null)
                    Marshal.ReleaseComObject(inventor);
            }
        }
    }
}
