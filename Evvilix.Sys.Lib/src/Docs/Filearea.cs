/*
 * Describes one file area and stores it as "<Path>\<Name>.config" through ConfigFile<Filearea>.
 * Name, MaxStorages, KeepVersions, KeepDeleted and the Storages and Files lists are serialized,
 * while Path, IsDirty and Repository are not. Each setter marks the object dirty. NewFileItem asks
 * the storage collection for a storage, records the storage name on the new item, raises that
 * storage's file count and adds the item. Save writes only when the filearea or either collection
 * is dirty, and clears all three flags after a successful write. FileareaCollection is a
 * SmartCollection of Filearea items with a Repository back-reference.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Sys.Lib.Docs
{
    public class Filearea
    {
        private FileItemCollection m_FileItems;
        private StorageCollection m_Storages;
        private bool m_fIsDirty;
        private bool m_fKeepVersions;
        private bool m_fKeepDeleted;
        private int m_nMaxStorages;
        private string m_strName;
        private string m_strPath;

        /// <summary>
        /// Because KeepDeleted and KeepVersions are set through their setters, a newly constructed
        /// Filearea is already dirty, so its first Save writes the file.
        /// </summary>
        public Filearea() {
            m_Storages = new StorageCollection();
            m_FileItems = new FileItemCollection();

            KeepDeleted = true;
            KeepVersions = true;

            // Setting the Storages property later swaps the collection without
            // resetting its Filearea back-reference.
            m_Storages.Filearea = this;
            m_FileItems.Filearea = this;
        }

        [XmlElement]
        public string Name
        {
		    get { return m_strName; }
		    set {
			    m_strName = Utilities.SetString(value);
			    m_fIsDirty = true;
		    }
	    }
        [XmlElement]
        public int MaxStorages
        {
		    get { return m_nMaxStorages; }
		    set {
			    m_nMaxStorages = value;
			    m_fIsDirty = true;
		    }
	    }
        /// <summary>
        /// These two setters set the dirty flag, so changing only them is written by
        /// Save.
        /// </summary>
        [XmlElement]
        public bool KeepVersions
        {
            get { return m_fKeepVersions; }
            set { m_fKeepVersions = value; m_fIsDirty = true; }
        }

        [XmlElement]
        public bool KeepDeleted
        {
            get { return m_fKeepDeleted; }
            set { m_fKeepDeleted = value; m_fIsDirty = true; }
        }

        [XmlIgnore]
        public string Path
        {
		    get { return m_strPath; }
		    set {
			    m_strPath = Utilities.SetString(value);
			    m_fIsDirty = true;
		    }
	    }

        [XmlIgnore]
        public bool IsDirty
        {
		    get { return m_fIsDirty; }
		    set { m_fIsDirty = value; }
	    }
        [XmlArray(ElementName = "Storages"), XmlArrayItem(typeof(Storage), ElementName = "Storage")]
        public StorageCollection Storages
        {
            get { return m_Storages; }
            set {
                // A null value empties the current collection, which keeps its Filearea
                // back-reference; a non-null value replaces the collection outright.
                if(value == null)
                    m_Storages.Clear();
                else m_Storages = value;
            }
        }
        [XmlArray(ElementName = "Files"), XmlArrayItem(typeof(FileItem), ElementName = "File")]
        public FileItemCollection FileItems
        {
            get { return m_FileItems; }
            set {
                if (value == null)
                    m_FileItems.Clear();
                else
                {
                    m_FileItems = value;
                    // The back-reference is reset here so items in a replaced collection can still
                    // reach this filearea.
                    m_FileItems.Filearea = this;
                }
            }
        }
        [XmlIgnore]
        public Repository Repository { get; set; }


        /// <summary>
        /// Create a new fileitem
        /// </summary>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public FileItem NewFileItem(string name, string extension)
        {
            var f = new FileItem(name,extension) {Filearea = this};
            // Storage selection is left to the collection; a null result means no storage could be
            // found or made, and the item is not added.
            Storage st = m_Storages.GetOrCreateStorageForFile(f);
            if (st != null)
            {
                f.StorageName = st.Name;
                // The chosen storage's FileCount is raised before the item is added to
                // m_FileItems.
                ++st.FileCount;
                try
                {
                    // Any exception from Add is wrapped as a FileError with the original as inner
                    // exception.
                    m_FileItems.Add(f);
                }
                catch (Exception ex)
                {
                    throw new DocsException(DocsErrors.FileError, "Could not create this file.", "Filearea.NewFileItem", ex);
                }
                m_fIsDirty = true;
            }
            else
            {
                throw new DocsException(DocsErrors.StorageError, "Could not Get or create storage", "Filearea.NewFileItem", null);
            }
            return f;
        }

        public void Save() {
            if(m_fIsDirty || m_Storages.IsDirty || m_FileItems.IsDirty)
            {
                string fullName = FileUtil.JoinPath(m_strPath, m_strName + ".config");
                var cf = new ConfigFile<Filearea>(fullName);
                // When saving fails, the exception leaves all dirty flags set, so a later Save
                // tries the write again.
                if (!cf.SaveConfiguration(this))
                {
                  throw new DocsException(DocsErrors.SaveError,
                                               String.Format("Could not save ConfigFile object for Filearea:{0} : {1}", m_strName, cf.Error),
                                               "Filearea.Save", null);
                }
                //WE DID IT! last thing to do is to reset the dirty flags
                m_fIsDirty = false;
                m_Storages.IsDirty = false;
                m_FileItems.IsDirty = false;
            }
            m_fIsDirty = false;
        }
    }

    public class FileareaCollection : SmartCollection
    {
        private Repository m_Repository;
        public FileareaCollection() : base(typeof(Filearea), "Name", true, true)
        {
        }

        /// <summary>
        /// Back-reference to the owning repository; this class never sets it, so callers must
        /// assign it.
        /// </summary>
        public Repository Repository
        {
            get { return m_Repository; }
            set { m_Repository = value; }
        }
    }
}
