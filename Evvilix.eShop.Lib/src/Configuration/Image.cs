/*
 * Models a configurable image as a set of image-file variants, each chosen by culture and user
 * group, plus display settings; ImageCollection holds such images addressed by Name. Join merges
 * an incoming definition into an existing one. Diff produces only the parts of this object that
 * differ from a reference copy. Clone copies deeply while keeping Guid values, so an object found
 * with GetObjectByGuid in a clone or diff maps back to its source. IsEqual compares strings
 * ignoring case and recurses into links and file collections, and Diff uses it to decide whether
 * anything changed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Serialized as XML through the attributes on its properties; DefaultImage, Tag and Guid are
    /// marked XmlIgnore and are not written.
    /// </summary>
    [Serializable]
    public class Image : IGuidSupport
    {
        private int m_iSortOrder;
        private int m_iTag;
        private Link m_Link;
        private string m_strDescription;
        private string m_strName;
        private string m_strPosition;
        private string m_strStyle;
        /// <summary>
        /// Each instance starts with a fresh GUID string; Clone and Diff overwrite it with the
        /// source's value so that copies share identity with their source.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Starts as an empty collection, and the ImageFiles setter replaces it only with a
        /// non-null value, so Join and IsEqual can use it without a null check.
        /// </summary>
        private ImageFileCollection m_Images = new ImageFileCollection();

        /// <summary>
        /// The default constructor uses the new GUID as the name, so an unnamed image still gets a
        /// distinct key in an ImageCollection, which looks images up by Name.
        /// </summary>
        public Image()
        {
            this.m_strName = this.m_Guid;
        }

        public Image(string name)
        {
            this.Name = name;
        }

        public Image(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        [XmlAttribute()]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value); }
        }

        [XmlAttribute()]
        public string Style
        {
            get { return m_strStyle; }
            set { m_strStyle = Utilities.SetString(value); }
        }

        [XmlElement()]
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = Utilities.SetString(value); }
        }

        [XmlElement()]
        public Link Link
        {
            get { return m_Link; }
            set { m_Link = value; }
        }

        [XmlAttribute()]
        public int SortOrder
        {
            get { return m_iSortOrder; }
            set { m_iSortOrder = value; }
        }

        [XmlAttribute()]
        public string Position
        {
            get { return m_strPosition; }
            set { m_strPosition = Utilities.SetString(value); }
        }

        [XmlArray(ElementName = "ImageFiles")]
        [XmlArrayItem(typeof(ImageFile), ElementName = "ImageFile")]
        public ImageFileCollection ImageFiles
        {
            get { return m_Images; }
            set
            {
                // Assigning null empties the current collection instead of storing null, which
                // keeps the field non-null.
                if (value != null)
                    m_Images = value;
                else
                    m_Images.Clear();
            }
        }

        /// <summary>
        /// The default image for the product.
        /// This is what we call the generic image for the product,
        /// the one that is used when no culture sensitive or role sensitive
        /// image has been specified.
        /// </summary>
        [XmlIgnore()]
        public ImageFile DefaultImage
        {
            // The default is the file whose culture and user group are both null; a null argument
            // to the comparisons matches only a null value, so any file with a culture or a group
            // is never returned here.
            get
            {
                return this.GetExact(null, null);
            }
            // Adds value only when no file with null culture and null group exists yet; an
            // existing default stays in place. Assigning null removes the existing default if
            // there is one.
            set
            {
                ImageFile imf = this.GetExact(null, null);
                if (value != null)
                {
                    if (imf == null)
                        m_Images.Add(value);
                }
                else
                {
                    if (imf != null)
                        m_Images.Remove(imf);
                }
            }
        }

        /// <summary>
        /// Linear scan returning the first file whose culture and user group both equal the
        /// arguments, ignoring case, with null matching only null. For example, GetExact("de",
        /// null) finds a file with Culture "DE" and no group, but not one with group "Admin". This
        /// method takes the culture first, while IsEqualUserGroupAndCulture takes the group first.
        /// </summary>
        public ImageFile GetExact(string culture, string userGroup)
        {
            if (m_Images != null)
            {
                foreach (ImageFile imf in m_Images)
                {
                    if (imf.IsEqualUserGroupAndCulture(userGroup, culture))
                        return imf;
                }
            }
            return null;
        }

        /// <summary>
        /// Runtime-only value: it is excluded from XML, and neither Clone nor Diff copies it.
        /// </summary>
        [XmlIgnore()]
        public int Tag
        {
            get { return m_iTag; }
            set { m_iTag = value; }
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
        /// Matches by culture and group only, so a stored file with a different file name still
        /// counts as existing. A null imageFile throws NullReferenceException when its properties
        /// are read.
        /// </summary>
        public bool Exists(ImageFile imageFile)
        {
            ImageFile file = this.GetExact(imageFile.Culture,
                                           imageFile.UserGroup);
            if (file != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Any exception thrown by the collection's Add is swallowed and reported as false.
        /// </summary>
        public bool AddImageFile(ImageFile image)
        {
            try
            {
                m_Images.Add(image);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// These overloads pass a null MIME type, so ImageFile derives one from the file extension.
        /// Leaving culture and group null puts the file in the DefaultImage slot.
        /// </summary>
        public bool AddImageFile(string fileName)
        {
            ImageFile img = new ImageFile(fileName, null, null, null);
            return AddImageFile(img);
        }
        public bool AddImageFile(string fileName, string culture)
        {
            ImageFile img = new ImageFile(fileName, null, culture, null);
            return AddImageFile(img);
        }
        public bool AddImageFile(string fileName, string culture, string userGroup)
        {
            ImageFile img = new ImageFile(fileName, null, culture, userGroup);
            return AddImageFile(img);
        }
        /// <summary>
        /// Non-null Description, Style, Link and Position from img overwrite the current values,
        /// and null ones leave them unchanged. SortOrder is taken only when positive, so an
        /// incoming 0 never resets an existing order. Name is left unchanged, and files are merged
        /// slot by slot through ImageFileCollection.Join. A null img is ignored.
        /// </summary>
        public void Join(Image img)
        {
            if (img != null)
            {
                this.m_strDescription = img.Description ?? this.m_strDescription;
                this.m_strStyle = img.Style ?? this.m_strStyle;
                if (img.Link != null)
                {
                    this.m_Link = img.Link;
                }
                if (img.SortOrder > 0)
                {
                    this.m_iSortOrder = img.SortOrder;
                }
                this.m_strPosition = img.Position ?? this.m_strPosition;
                this.m_Images.Join(img.ImageFiles);
            }
        }

        /// <summary>
        /// Returns null when image is equal by IsEqual, and a full Clone when image is null.
        /// Otherwise it returns a new Image with the same Name and Guid. Description and Style are
        /// included only where they are non-null and differ by ordinal, case-sensitive comparison.
        /// Link (by reference, not cloned), Position and SortOrder are always copied. Only the
        /// image files that differ from or are missing in image are kept. Example: Style "big"
        /// against "BIG", with everything else equal, gives null because IsEqual ignores case.
        /// </summary>
        public Image Diff(Image image)
        {
            if (image != null)
            {
                if (!IsEqual(image))
                {
                    // This constructor generates a new GUID, which is replaced by this.Guid below.
                    Image obj = new Image(Name);
                    if ((Description != null) && (Description != image.Description))
                    {
                        obj.Description = Description;
                    }
                    if ((Style != null) && (Style != image.Style))
                    {
                        obj.Style = Style;
                    }
                    obj.Link = this.Link;
                    obj.Position = this.Position;
                    obj.SortOrder = SortOrder;
                    obj.Guid = this.Guid;
                    obj.ImageFiles = ImageFiles.Diff(image.ImageFiles);
                    return obj;
                }
                return null;
            }
            return Clone();
        }

        /// <summary>
        /// Deep copy: Link and ImageFiles are cloned, and Guid is kept so that GetObjectByGuid
        /// finds the matching element in either tree.
        /// </summary>
        public Image Clone()
        {
            Image result = new Image();
            result.Name = this.Name;
            result.Description = this.Description;
            result.Style = this.Style;
            result.Position = this.Position;            
            if (Link != null)
            {
                result.Link = this.Link.Clone();
            }

            if (ImageFiles != null)
                result.ImageFiles = ImageFiles.Clone();

            result.SortOrder = SortOrder;
            result.Guid = this.Guid;
            return result;
        }
        /// <summary>
        /// Depth-first search that checks this image, then anything reachable from Link, then the
        /// image files. The first match wins, and null means the GUID was not found.
        /// </summary>
        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
            {
                return this;
            }
            if (Link != null)
            {
                object obj = Link.GetObjectByGuid(guid);
                if (obj != null)
                {
                    return obj;
                }
            }
            if (ImageFiles != null)
            {
                object obj = ImageFiles.GetObjectByGuid(guid);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// Strings compare ordinally ignoring case, with null equal only to null; Guid and Tag are
        /// not compared. Links count as equal when both are null or when Link.IsEqual holds; one
        /// null and one set is unequal.
        /// </summary>
        public bool IsEqual(object obj)
        {
            Image image = obj as Image;
            if ((image != null)
                && (string.Compare(this.Name, image.Name, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.Style, image.Style, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.Position, image.Position, StringComparison.OrdinalIgnoreCase) == 0)
                && (string.Compare(this.Description, image.Description, StringComparison.OrdinalIgnoreCase) == 0)
                && (this.SortOrder == image.SortOrder)
                && (this.ImageFiles.IsEqual(image.ImageFiles))
                ) 
            {
                if ((Link != null) && (image.Link != null))
                {
                    return Link.IsEqual(image.Link);
                }
                return ((Link == null) && (image.Link == null));
            }
            return false;
        }
    }

    /// <summary>
    /// The base collection is built with the key property "Name", and Join, Diff and IsEqual pair
    /// images across collections by that name.
    /// </summary>
    [Serializable]
    public class ImageCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();
        public ImageCollection()
            : base(typeof(Image), "Name", true, true)
        {
        }

        public ImageCollection(bool synchronization)
            : base(typeof(Image), "Name", true, synchronization)
        {
        }

        /// <summary>
        /// Typed lookup by name; the callers below treat a null result as "no image with that
        /// name".
        /// </summary>
        public new Image this[string name]
        {
            get { return (Image)base[name]; }
            set { base[name] = value; }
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
        /// Each incoming image is merged into the same-named image via Image.Join when one exists.
        /// Otherwise the incoming instance itself is added, so both collections then share that
        /// object.
        /// </summary>
        public void Join(ImageCollection cc)
        {
            if (cc != null)
            {
                foreach (Image img in cc)
                {
                    Image elem = this[img.Name];
                    if (elem != null)
                    {
                        elem.Join(img);
                    }
                    else
                    {
                        this.Add(img);
                    }
                }
            }
        }
        /// <summary>
        /// The result holds images that differ from syscoll (via Image.Diff) or are absent from it
        /// (as clones); images found only in syscoll are not represented. The result keeps this
        /// collection's Guid. A null syscoll yields a full clone.
        /// </summary>
        public ImageCollection Diff(ImageCollection syscoll)
        {
            if (syscoll != null)
            {
                ImageCollection diffColl = new ImageCollection();
                foreach (Image img in this)
                {
                    Image syselem = syscoll[img.Name];
                    if (syselem != null)
                    {
                        Image diff = img.Diff(syselem);
                        if (diff != null)
                        {
                            diffColl.Add(diff);
                        }
                    }
                    else
                    {
                        diffColl.Add(img.Clone());
                    }

                }
                diffColl.Guid = this.Guid;
                return diffColl;
            }
            return this.Clone();
        }

        public ImageCollection Clone()
        {
            ImageCollection result = new ImageCollection();
            foreach (Image img in this)
            {
                result.Add(img.Clone());
            }

            result.Guid = this.Guid;
            return result;
        }

        /// <summary>
        /// The collection's own Guid is checked first, then each image's tree in collection order.
        /// </summary>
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
        /// <summary>
        /// Counts must match, and each image must equal the same-named image in obj. A missing name
        /// passes null to Image.IsEqual, which returns false.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ImageCollection images = obj as ImageCollection;
            if ((images == null) || (base.Count != images.Count))
            {
                return false;
            }

            foreach (Image img in this)
            {
                if (!img.IsEqual(images[img.Name]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
