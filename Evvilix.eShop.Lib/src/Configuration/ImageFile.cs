/*
 * Describes one image-file variant and a collection of variants with lookup rules for choosing
 * one. A variant is a file name with a MIME type, an optional culture and an optional user group.
 * The pair of culture and user group acts as the variant's slot: GetExact, Join, Diff, Replace and
 * Delete all locate files by it, while the base collection is keyed by UniqueId, the per-instance
 * GUID. GetImageFile resolves the best variant for a request by trying a group match in the
 * requested culture, then a group-less file in that culture, then the same search without a
 * culture. Clone and Diff keep Guid values so results can be traced back to their source.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{

    [Serializable]
    public class ImageFile : IGuidSupport
    {
        private string m_strCulture;
        private string m_strFileName;
        private string m_strMimeType;
        private string m_strUserGroup;
        /// <summary>
        /// A fresh GUID per instance, also exposed as UniqueId, which is the collection's key
        /// property.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();

        public ImageFile()
        {
        }

        /// <summary>
        /// Assigning null to MimeType makes the setter derive a type from the file extension, which
        /// is why FileName is set first.
        /// </summary>
        public ImageFile(string imageFile)
        {
            this.FileName = imageFile;
            this.MimeType = null;
        }

        /// <summary>
        /// FileName is assigned before MimeType because the MimeType setter reads m_strFileName
        /// when it has to derive a type.
        /// </summary>
        public ImageFile(string imageFile, string mimeType)
        {
            this.FileName = imageFile;
            this.MimeType = mimeType;
        }

        public ImageFile(string imageFile, string mimeType, string culture, string userGroup)
        {
            this.FileName = imageFile;
            this.MimeType = mimeType;
            this.Culture = culture;
            this.UserGroup = userGroup;
        }

        [XmlAttribute(AttributeName = "File")]
        public string FileName
        {
            get { return m_strFileName; }
            set { m_strFileName = Utilities.SetString(value); }
        }

        [XmlAttribute()]
        public string MimeType
        {
            get { return m_strMimeType; }
            // A null value keeps the current MIME type. If the resulting type is still null or
            // empty, it is looked up from the file name's extension. Example: new
            // ImageFile("logo.png", null) gets whatever FileUtil.GetMimeTypeForExtension returns
            // for that extension.
            set
            {
                if (value != null)
                    m_strMimeType = Utilities.SetString(value);

                if (string.IsNullOrEmpty(m_strMimeType))
                {
                    string ext = FileUtil.GetFileExtension(this.m_strFileName, false);
                    m_strMimeType = FileUtil.GetMimeTypeForExtension(ext);
                }
            }
        }

        [XmlAttribute()]
        public string Culture
        {
            get { return m_strCulture; }
            set { m_strCulture = Utilities.SetString(value); }
        }

        [XmlAttribute()]
        public string UserGroup
        {
            get { return m_strUserGroup; }
            set { m_strUserGroup = Utilities.SetString(value); }
        }

        /// <summary>
        /// Read-only alias of Guid; ImageFileCollection names this property as its key.
        /// </summary>
        [XmlIgnore()]
        public string UniqueId
        {
            get
            {
                return this.m_Guid;
            }
        }

        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// Ordinal and case-insensitive; null equals only null, so IsEqualGroup(null) is true
        /// exactly for files with no user group.
        /// </summary>
        public bool IsEqualGroup(string userGroup)
        {
            return (0 == string.Compare(userGroup, this.UserGroup, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsEqualCulture(string culture)
        {
            return (0 == string.Compare(culture, this.Culture, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Both parts must match; this is the slot test used by every culture-and-group lookup in
        /// this document.
        /// </summary>
        public bool IsEqualUserGroupAndCulture(string userGroup, string culture)
        {
            return IsEqualGroup(userGroup) && IsEqualCulture(culture);
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid != guid)
            {
                return null;
            }
            return this;
        }

        /// <summary>
        /// Guid is copied so the clone keeps the source's identity. FileName is set before
        /// MimeType, so an empty MIME type would be derived from the copied file name.
        /// </summary>
        public ImageFile Clone()
        {
            ImageFile file = new ImageFile();

            file.Culture = this.Culture;
            file.FileName = this.FileName;
            file.Guid = this.Guid;
            file.MimeType = this.MimeType;
            file.UserGroup = this.UserGroup;

            return file;
        }

        /// <summary>
        /// All four text fields are compared ignoring case; Guid is not compared, so a clone equals
        /// its source.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ImageFile file = obj as ImageFile;
            if ((file != null) 
                && (string.Compare(this.Culture, file.Culture, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.FileName, file.FileName, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.MimeType, file.MimeType, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.UserGroup, file.UserGroup, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats the text as "file[culture]", "file[group]" or "file[culture,group]", for example
        /// "a.png[de,Admin]". With neither culture nor group set, it returns only the file name.
        /// </summary>
        public override string ToString()
        {
            if ((Culture == null) && (UserGroup == null))
            {
                return FileName;
            }
            if (UserGroup == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", new object[] { this.FileName, this.Culture });

            }
            if (Culture == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", new object[] { this.FileName, this.UserGroup });
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}[{1},{2}]", new object[] { this.FileName, this.Culture, this.UserGroup });
        }

        /// <summary>
        /// Two image files are Equal when their ToString texts match ignoring case, so MimeType and
        /// Guid play no part. For any other object, base.Equals decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            ImageFile imf = obj as ImageFile;
            if (imf != null)
            {
                return string.Compare(this.ToString(), imf.ToString(), true, CultureInfo.InvariantCulture) == 0;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// XOR of the hash codes of file name, culture and group, with a null part contributing 0.
        /// </summary>
        public override int GetHashCode()
        {
            int fileHash = (FileName != null) ? FileName.GetHashCode() : 0;
            int cultureHash = (Culture != null) ? Culture.GetHashCode() : 0;
            int ugHash = (UserGroup != null) ? UserGroup.GetHashCode() : 0;
            return fileHash ^ cultureHash ^ ugHash;
        }

        /// <summary>
        /// Copies all four fields from imf, including null culture, group or file name, whereas
        /// Image.Join keeps existing values when the incoming ones are null. Guid is kept. A null
        /// incoming MIME type keeps the current one through the setter. A null imf is ignored.
        /// </summary>
        public void Join(ImageFile imf)
        {
            if (imf != null)
            {
                this.Culture = imf.Culture;
                this.FileName = imf.FileName;
                this.MimeType = imf.MimeType;
                this.UserGroup = imf.UserGroup;
            }
        }
        /// <summary>
        /// Returns a clone when sysobj is null or differs by IsEqual, and null when the two are
        /// equal.
        /// </summary>
        public ImageFile Diff(ImageFile sysobj)
        {
            if (sysobj != null)
            {
                if (!IsEqual(sysobj))
                {
                    return this.Clone();
                }
                return null;
            }
            return this.Clone();
        }

        
    }

    /// <summary>
    /// Keyed by UniqueId, so the base key is each file's Guid rather than its culture or group.
    /// </summary>
    [Serializable]
    public class ImageFileCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        public ImageFileCollection()
            : base(typeof(ImageFile), "UniqueId", true, true)
        {
        }

        public ImageFileCollection(bool synchronization)
            : base(typeof(ImageFile), "UniqueId", true, synchronization)
        {
        }

        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// Merges slot by slot: a file in the same culture-and-group slot is updated via
        /// ImageFile.Join. Otherwise the incoming instance itself is added and becomes shared
        /// between both collections.
        /// </summary>
        public void Join(ImageFileCollection cc)
        {
            if (cc != null)
            {
                foreach (ImageFile imgf in cc)
                {
                    ImageFile elem = this.GetExact(imgf.Culture, imgf.UserGroup);
                    if (elem != null)
                    {
                        elem.Join(imgf);
                    }
                    else
                    {
                        this.Add(imgf);
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as ImageCollection.Diff, but files are paired by culture and group instead
        /// of by name. Files found only in syscoll do not appear in the result.
        /// </summary>
        public ImageFileCollection Diff(ImageFileCollection syscoll)
        {
            if (syscoll != null)
            {
                ImageFileCollection diffColl = new ImageFileCollection();

                foreach (ImageFile imf in this)
                {
                    ImageFile syselem = syscoll.GetExact(imf.Culture, imf.UserGroup);
                    if (syselem != null)
                    {

                        ImageFile diff = imf.Diff(syselem);
                        if (diff != null)
                        {
                            diffColl.Add(diff);
                        }
                    }
                    else
                    {
                        diffColl.Add(imf.Clone());
                    }

                }
                diffColl.Guid = this.Guid;
                return diffColl;
            }
            return this.Clone();
        }
        /// <summary>
        /// Among files of the requested culture, it returns the first, in collection order, whose
        /// group is any of userGroups. Failing that, it returns the last group-less file of that
        /// culture. Failing that, it repeats the search with a null culture. Example: with files
        /// a(de, no group), b(de, Admin) and c(no culture, no group), ("de", "Admin") returns b,
        /// ("de", "Guest") returns a, and ("fr", "Admin") returns c.
        /// </summary>
        public ImageFile GetImageFile(string culture, params string[] userGroups)
        {
            if (userGroups == null)
            {
                // Only an explicit null array reaches this branch. A call with no groups passes an
                // empty array, which skips the group loop and leaves only the group-less default.
                return GetImageFile(culture);
            }
            int length = base.Count;
            int groupCount = userGroups.Length;
            ImageFile defaultFile = null;
            for (int i = 0; i < length; i++)
            {
                ImageFile elem = (ImageFile)this[i];
                if (elem.IsEqualCulture(culture))
                {
                    for (int j = 0; j < groupCount; j++)
                    {
                        if (elem.IsEqualGroup(userGroups[j]))
                        {
                            return elem;
                        }
                    }
                    if (elem.IsEqualGroup(null))
                    {
                        defaultFile = elem;
                    }
                }
            }
            if (defaultFile != null)
            {
                return defaultFile;
            }
            // There is only one fallback level: the recursive call passes a null culture, so it
            // cannot recurse again.
            if (culture != null)
            {
                return this.GetImageFile(null, userGroups);
            }
            return null;
        }

        /// <summary>
        /// Returns the first group-less file of the exact culture; otherwise, the last file with
        /// neither culture nor group seen during the scan. With a null culture, both branches look
        /// at null-culture files, and the first group-less one is returned.
        /// </summary>
        private ImageFile GetImageFile(string culture)
        {
            ImageFile result = null;
            int count = base.Count;
            for (int i = 0; i < count; i++)
            {
                ImageFile imf = (ImageFile)this[i];
                if (imf.IsEqualCulture(culture))
                {
                    if (imf.IsEqualGroup(null))
                    {
                        return imf;
                    }
                }
                else if (imf.IsEqualCulture(null) && imf.IsEqualGroup(null))
                {
                    result = imf;
                }
            }
            return result;
        }

        /// <summary>
        /// Every file occupying imf's culture-and-group slot is replaced in place by imf; if none
        /// does, nothing is added. A null imf throws as soon as a non-null element is checked.
        /// </summary>
        public void Replace(ImageFile imf)
        {
            for (int i = 0; i < base.Count; i++)
            {
                ImageFile elem = (ImageFile)this[i];
                if ((elem != null) && elem.IsEqualUserGroupAndCulture(imf.UserGroup, imf.Culture))
                {
                    this[i] = imf;
                }
            }
        }

        /// <summary>
        /// Removes only the first file found in that slot.
        /// </summary>
        public void Delete(string culture, string userGroup)
        {
            ImageFile imf = this.GetExact(culture, userGroup);
            if (imf != null)
            {
                base.Remove(imf);
            }
        }
        public ImageFile GetExact(string culture, string userGroup)
        {
            foreach (ImageFile imf in this)
            {
                if (imf.IsEqualUserGroupAndCulture(userGroup, culture))
                    return imf;
            }
            return null;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
            {
                return this;
            }
            foreach (IGuidSupport supp in this)
            {
                object obj = supp.GetObjectByGuid(guid);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }

        public ImageFileCollection Clone()
        {
            ImageFileCollection result = new ImageFileCollection();
            foreach (ImageFile imf in this)
            {
                result.Add(imf.Clone());
            }
            result.Guid = this.Guid;
            return result;
        }

        /// <summary>
        /// Requires equal counts and, for each file here, a file in the same slot of coll that is
        /// equal by IsEqual, which includes file name and MIME type.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ImageFileCollection coll = obj as ImageFileCollection;
            if ((coll == null) || (base.Count != coll.Count))
            {
                return false;
            }

            foreach (ImageFile imf in this)
            {
                ImageFile elem = coll.GetExact(imf.Culture, imf.UserGroup);
                if (elem != null)
                {
                    if (!imf.IsEqual(elem))
                    {
                        return false;
                    }
                    continue;
                }
                return false;
            }
            return true;
        }
    }
}
