/*
 * User control that builds the URL for a single picture, pointing at the ErpImages route either on
 * this site or on a configured CDN host. Picture names are reduced to a bare name. For users
 * allowed to upload images, a random query suffix is appended on load so they always fetch a fresh
 * copy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Log;

namespace Plugin.ImageUpload
{
    public class ImageControl : System.Web.UI.UserControl
    {
        private string _path;
        private string _picture;
        private string cdn;

        public Module Module
        {
            get { return Domain.Configuration.Modules["IMAGEUPLOAD"] as Module; }
        }

        public string Alt { get; set; }

        /// <summary>
        /// Uploaders get no CDN unless Full is set, so their URLs stay on this site; otherwise an
        /// assigned value takes precedence over the module's CDN property.
        /// </summary>
        public string Cdn
        {
            get
            {
                if (!ImageUploadHelpers.UserCanUploadImages || Full)
                    return cdn ?? Module?.GetProperty<string>("CDN");
                return null;
            }
            set { cdn = value; }
        }

        public string CssClass { get; set; }

        public int Height { get; set; }

        public string Path
        {
            // {0} is the size and {1} is the picture name.
            get { return _path ?? "ErpImages/fff/{0}/{1}"; }
            set { _path = value; }
        }

        public string Picture
        {
            get { return _picture; }
            set
            {
                // Strips the extension and replaces the characters matched by FixFilenameRegex
                // with '_'; for example, 'A.B.jpg' becomes 'A_B'.
                _picture = value != null
                    ? ImageUploadHelpers.FixFilenameRegex.Replace(System.IO.Path.GetFileNameWithoutExtension(value), "_").Trim()
                    : null;
            }
        }

        public string Number
        {
            get { return Picture; }
            set { Picture = value; }
        }

        public bool Full { get; set; }
        public bool ReturnSrc { get; set; }

        public string Src
        {
            get
            {
                // With no size, the original picture is requested. Otherwise equal sides give a
                // single number: 200x200 with the default Path gives 'ErpImages/fff/200/123'.
                if (Width == 0 && Height == 0)
                {
                    if (!string.IsNullOrEmpty(Cdn))
                        return Request.Url.Scheme + "://" + Cdn + "/ErpImages/" + Picture.TrimStart('/');
                    return Domain.GetApplicationPath("ErpImages/" + Picture);
                }

                string size = Width == Height
                    ? Width.ToString(CultureInfo.InvariantCulture)
                    : string.Format("{0}x{1}", Width, Height);
                if (!string.IsNullOrEmpty(Cdn))
                    return Request.Url.Scheme + "://" + Cdn + "/" + string.Format(Path, size, Picture).TrimStart('/');
                return Domain.GetApplicationPath(string.Format(Path, size, Picture));
            }
        }

        public int Width { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (ImageUploadHelpers.UserCanUploadImages)
                Picture = ImageUploadHelpers.ProcessImageName(Picture);
            // When Full is set and there is no CDN, the request host is used, which makes Src an
            // absolute URL.
            if (Full && string.IsNullOrEmpty(Cdn))
                Cdn = Request.Url.Host;
        }
    }
}
