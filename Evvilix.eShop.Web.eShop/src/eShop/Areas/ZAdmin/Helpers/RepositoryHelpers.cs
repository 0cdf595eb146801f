/*
 * Moves text files between the admin area and the remote file repository. Reads go through Utility
 * to a local path. Writes send a PutFiles request with the content as a stream attachment. Listing
 * sends a GetFileList request for a file area. Text uses Encoding.Default both ways, so
 * round-tripped content keeps the same code page. Errors reported in the reply header become
 * RepositoryException.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Data;
using System.Text;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Lib;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    public static class RepositoryHelpers
    {
        public static string GetFileFromRepository(string filename, string fileArea)
        {
            // Only the name without its extension is looked up, so "terms.htx" and "terms.txt"
            // find the same file; an empty path returns an empty string.
            var path = Utility.GetFileFromFusion(fileArea, Path.GetFileNameWithoutExtension(filename));
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            return File.ReadAllText(path, Encoding.Default);
        }

        public static void SaveToRepository(this Stream fileStream, string filename, string fileArea)
        {
            if (fileStream == null)
                return;

            var msg = Evvilix.eShop.Web.Base.Domain.eShopClient.CreateRequestMessage("Fusion.Files", "PutFiles");
            msg.Body["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
            msg.Body["filearea"] = fileArea;
            msg.Attachments = new MessageAttachments();

            // The stored file always gets ".htx": "terms.txt" is sent as "terms.htx" with name
            // "terms".
            var attachment = new StreamAttachment($"{Path.GetFileNameWithoutExtension(filename)}.htx", fileStream, true);
            attachment["name"] = Path.GetFileNameWithoutExtension(filename);
            attachment["doctype"] = "text";
            // Records the session user's id, so a signed-in session is required.
            attachment["lastupdateby"] = MainClass.Library.eShopSession.User.UserId;

            msg.Attachments.AddAttachment(attachment);

            var response = Evvilix.eShop.Web.Base.Domain.eShopClient.SendRequestMessage(msg, 60000);
            // Any non-null ErrorMessage throws, including an empty one.
            if (response.Head.ErrorMessage != null)
            {
                throw new RepositoryException(response.Head.ErrorMessage);
            }
        }

        public static void SaveToRepository(this string data, string filename, string fileArea)
        {
            // Flush pushes buffered characters into the stream, and the rewind to 0 makes the
            // upload start at the first byte rather than at the end.
            using (MemoryStream stream = new MemoryStream())
            using (var writer = new StreamWriter(stream, Encoding.Default))
            {
                writer.Write(data);
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                SaveToRepository(stream, filename, fileArea);
            }
        }

        /// <summary>
        /// The argument is sent as the file area, while the repository always comes from the
        /// configuration; null or empty omits the file area.
        /// </summary>
        public static IEnumerable<string> ListFilesFromRepository(string repository)
        {
            var msgBody = new MessageBody();
            msgBody["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
            if (!string.IsNullOrEmpty(repository))
            {
                msgBody["filearea"] = repository;
            }

            // Being an iterator, the request is sent only when enumeration starts, with a 3000 ms
            // wait.
            var response = Evvilix.eShop.Web.Base.Domain.eShopClient.SendRequestMessage(msgBody, "Fusion.Files", "GetFileList", 3000);
            if (response.Body == null)
                yield break;

            if (response.Body["files"] is DataTable table && table.Rows.Count > 0)
            {
                // Rows are returned in Name order through DefaultView; string.Format renders a
                // DBNull name as an empty string.
                table.DefaultView.Sort = "Name asc";

                if (table.Rows.Count > 0)
                {
                    for (var i = 0; i < table.DefaultView.Count; i++)
                    {
                        var row = table.DefaultView[i];
                        yield return string.Format("{0}", row["Name"]);
                    }
                }
            }
        }
    }

    [Serializable]
    class RepositoryException : Exception
    {
        public RepositoryException()
        {
        }

        public RepositoryException(string message) : base(message)
        {
        }

        public RepositoryException(string message, Exception innerException) : base(message, innerException)
        {
        }

#pragma warning disable SYSLIB0051
        protected RepositoryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
#pragma warning restore SYSLIB0051
    }
}
