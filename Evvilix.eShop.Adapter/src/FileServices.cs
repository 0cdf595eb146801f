/*
 * Exposes the eShop.Files service, whose GetFiles method turns a list of requested paths into file
 * attachments on the response. Each name is stripped of invalid path and file name characters. If
 * the cleaned path does not exist, it is retried with a purely alphanumeric name. A file that is
 * found is attached with its size, attributes and timestamps. Failures on one name are logged and
 * skipped, and the call still reports success.
 */
namespace Evvilix.eShop.Adapter
{
	using Evvilix.eShop.Lib;
	using Evvilix.Sys.Lib.Messaging;
	using Evvilix.Fusion.Lib;
	using Evvilix.Sys.Lib.Log;
	using System.Collections;
	using System.IO;
	using System;
	using System.Text.RegularExpressions;

    // eShop.Files
    public sealed class FileServices : AdapterService
	{
		public FileServices(IFusionServer server, eShopAdapter parent) : base("eShop.Files", server)
        {
			AddMethod("GetFiles", "eShopAdministrator", typeof(IMessageBody), new AdapterMethod(GetFiles), true);
        }

		private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
		private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

		private static void GetFiles(IMessage request, IMessage response, AdapterService adapterService,
			IFusionSession session)
		{
			// Files may arrive as a collection or as one string separated by commas or semicolons.
			// Empty entries from the split are kept and end in the logged catch below.
			ICollection files = request.Body["Files"] as ICollection;
			if (files == null)
			{
				string strFiles = request.Body["Files"] as string;
				if (strFiles == null)
				{
					string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidParameter, "Files");
					Logging.Log(LogContent.Error, errorMessage);
					return;
				}
				files = strFiles.Split(',', ';');
			}

			if (files.Count > 0)
			{
				response.Attachments = new MessageAttachments();
				foreach (string fileName in files)
				{
					string strFile = fileName;
					try
					{
						// Remove invalid path and filename chars
						int invalidIndex = strFile.IndexOfAny(InvalidPathChars);
						while (invalidIndex >= 0)
						{
							strFile = strFile.Remove(invalidIndex, 1);
							invalidIndex = strFile.IndexOfAny(InvalidPathChars);
						}

						// With no separator, LastIndexOfAny gives -1, so the whole string counts
						// as the file name.
						int fileNameStart = strFile.LastIndexOfAny(new[] {'/', '\\'}) + 1;
						if (fileNameStart < strFile.Length)
						{
							invalidIndex = strFile.IndexOfAny(InvalidFileNameChars, fileNameStart);
							while (invalidIndex >= 0)
							{
								strFile = strFile.Remove(invalidIndex, 1);
								invalidIndex = strFile.IndexOfAny(InvalidFileNameChars, fileNameStart);
							}
						}

						if (!File.Exists(strFile))
						{
							// As a fallback, a missing docs/my report.pdf becomes myreport.pdf in
							// the docs directory, keeping its extension.
							string dir = Path.GetDirectoryName(strFile);
							string name = Path.GetFileNameWithoutExtension(strFile);
							string ext = Path.GetExtension(strFile);
							if (!string.IsNullOrEmpty(name))
							{
								name = Regex.Replace(name, "[^A-Za-z0-9]", "");
								strFile = Path.Combine(dir, name + ext);
							}
						}
						FileInfo fileInfo = new FileInfo(strFile);
						if (fileInfo.Exists)
						{
							var attachment = new FileAttachment(fileInfo.Name, fileInfo.FullName);
							attachment["Length"] = fileInfo.Length;
							attachment["Attributes"] = fileInfo.Attributes;
							attachment["CreationTime"] = fileInfo.CreationTime;
							attachment["LastAccessTime"] = fileInfo.LastAccessTime;
							attachment["LastWriteTime"] = fileInfo.LastWriteTime;
							response.Attachments.AddAttachment(attachment);
						}
					}
					catch (Exception e)
					{
						Logging.Log(LogContent.Exception, "Couldn't find the file: " + strFile, e);
					}
				}
			}

			// Success is reported even when no file was attached.
			response.Head.ErrorMessage = null;
			response.Head.ErrorCode = 0;
		}
	}
}
