/*
 * User control that lists the JPEG names found in one article folder under ProductPictures and
 * builds ErpImages URLs for them. The folder comes from a set value or from the 'artno' query
 * value and is cleaned before use. Users allowed to upload get one extra placeholder name at the
 * end of the list so a new image can be added. Every built URL carries a random suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Log;

namespace Plugin.ImageUpload
{
    public class ImageList : UserControl
    {
        private string _folder;
        private string _format;
        private string _formatNoCanvas;
        private List<string> _images;
        private string cdn;
        public Module Module {get {return Domain.Configuration.Modules["IMAGEUPLOAD"] as Module; }}
        public string Folder {
            // The first read stores the raw 'artno' value; cleaning is applied on every read.
            get { return ImageUploadHelpers.CleanFolderName(_folder ?? (_folder = Request["artno"])); }
            set { _folder = value; }
        }
        public string Number
        {
            get { return Folder; }
            set { Folder = value; }
        }
        public string Format {
            // {0} is the image name, {1} the folder and {2} the size; for example, '01_a', '123'
            // and '260' give 'ErpImages/fff/260/01_a?folder=123'.
            get { return _format ?? (_format = "ErpImages/fff/{2}/{0}?folder={1}"); }
            set { _format = value; }
        }
        public string FormatNoCanvas {
            get { return _formatNoCanvas ?? (_formatNoCanvas = "ErpImages/{2}/{0}?folder={1}"); }
            set { _formatNoCanvas = value; }
        }
        public List<string> Images {
            get { return _images ?? (_images = new List<string>()); }
            set { _images = value; }
        }

        public string Cdn
        {
            // Uploaders always get null, so their URLs stay on this site.
            get { return !ImageUploadHelpers.UserCanUploadImages ? cdn ?? Module.GetProperty<string>("CDN") : null; }
            set { cdn = value; }
        }


        public string GetImageSrc(string name, string size = "260", FormatType formatType = FormatType.Default)
        {
            string src = GetImageSrcInner(name, size, formatType);
            if (!string.IsNullOrEmpty(Cdn))
                return Request.Url.Scheme + "://" + Cdn + "/" + src.TrimStart('/');
            return src;
        }
        public string Width { get; set; }

        public string FullWidth { get; set; }

        public enum FormatType
        {
            Default,
            NoCanvas
        }

        /// <summary>
        /// The format already contains a query string, so ProcessImageName appends '&amp;amp;' plus
        /// a short random value.
        /// </summary>
        public string GetImageSrcInner(string name, string size = "260", FormatType formatType = FormatType.Default)
        {
            if (formatType == FormatType.NoCanvas)
                return Domain.GetApplicationPath(ImageUploadHelpers.ProcessImageName(string.Format(FormatNoCanvas, name, Folder, size)));
            return Domain.GetApplicationPath(ImageUploadHelpers.ProcessImageName(string.Format(Format, name, Folder, size)));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Folder))
                return;

            string folderPath = Server.MapPath(Path.Combine("~", "ProductPictures", Folder));
            if (Directory.Exists(folderPath))
            {
                // Files are sorted by full path, so zero-padded prefixes such as '01_' sort in
                // numeric order.
                var files = Directory.GetFiles(folderPath, "*.jpg").OrderBy(x => x);
                foreach (string file in files)
                    AddFileToList(Path.GetFileNameWithoutExtension(file));
            }
            else
            {
                Logging.LogInfo("Filepath {0} does not exist", folderPath);
            }

            if (ImageUploadHelpers.UserCanUploadImages)
            {
                // The placeholder continues the numbering: with three images it is '04_' followed
                // by a random name with its dot removed.
                string emptyImage = (Images.Count + 1).ToString().PadLeft(2, '0') + "_"
                                    + (Path.GetRandomFileName().Replace(".", string.Empty));
                AddFileToList(emptyImage);
            }
        }

        private void AddFileToList(string file)
        {
            string fileName = Path.GetFileName(file);
            Images.Add(fileName);
        }
    }
}
