using System.Reflection;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.FileExplorer;

/// <summary>
/// Names the folder that the active Explorer window shows, read from the shell's open windows.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Window)]
public class FileExplorerRetriever : DocumentRetreiverBase
{
	protected override bool CheckForProcess(ApplicationInfo application)
	{
		return string.Equals(application.ProcessName, "explorer", StringComparison.OrdinalIgnoreCase);
	}

	protected override DocumentInfo? GetDocumentFromApplication(ApplicationInfo application)
	{
		object? shell = null;
		try
		{
			// The shell is bound late by ProgID. If the ProgID is not registered,
			// GetTypeFromProgID returns null and CreateInstance throws.
			shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application")!);
			var windows = shell!.GetType().InvokeMember("Windows", BindingFlags.InvokeMethod, null, shell, null)!;
			foreach (var window in (System.Collections.IEnumerable)windows)
			{
				// The shell lists browser windows too; only the one with the active handle counts.
				var hwnd = Convert.ToInt64(window.GetType().InvokeMember("HWND", BindingFlags.GetProperty, null, window, null));
				if (hwnd != application.WindowHandle.ToInt64())
					continue;
				var document = window.GetType().InvokeMember("Document", BindingFlags.GetProperty, null, window, null)!;
				var folder = document.GetType().InvokeMember("Folder", BindingFlags.GetProperty, null, document, null)!;
				var self = folder.GetType().InvokeMember("Self", BindingFlags.GetProperty, null, folder, null)!;
				var path = (string)self.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, self, null)!;
				return new DocumentInfo
				{
					DocumentGroupName = System.IO.Path.GetFileName(path.TrimEnd('\\')),
					DocumentName = path,
					DocumentType = "Folder"
				};
			}
			// This is reached when no shell window has the active handle.
			return null;
		}
		finally
		{
			// The shell is released even when a lookup throws or no window matches.
			if (shell != null)
				Marshal.ReleaseComObject(shell);
		}
	}
}
