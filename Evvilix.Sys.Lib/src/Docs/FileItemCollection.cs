using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Docs {
	/// <summary>
	/// A collection object, within a FileArea, containing instances of FileItem.
	/// </summary>
    [XmlRoot(ElementName = "Files")]
	public class FileItemCollection : SmartCollection {
		public FileItemCollection() 
            : base (typeof(FileItem), "Name", true, true) {
			this.OnNewItem += new NewItemEventHandler (OnNewItemEvent);
		}
		
        /// <summary>
        /// Returns a string array of all that file names in the collection.
        /// </summary>
        public string[] Filenames { 
            get {
                string[] names = new string[Count];
                this.CopyKeysTo(names, 0);
                return names;
            }
        }

		/// <summary>
		/// Gets or sets the file area for the collection.
		/// </summary>
		public Filearea Filearea {
			get { return m_Filearea; }
			// Propagates the area to every item held, so later adds of already-contained items
			// compare equal.
			set {
                m_Filearea = value;
                foreach (FileItem fileItem in this) {
                    fileItem.Filearea = m_Filearea;
                }
            }
		}
		
		private Filearea m_Filearea;
		/// <exception cref="DocsException">If the item is a file that does not belong to the FileArea.</exception>
		public bool OnNewItemEvent (SmartCollection sender, object item) {
			FileItem fileItem = item as FileItem;
			if (fileItem != null) {
                if (fileItem.Filearea == m_Filearea) {
					// Same FileArea
                    return true;
                } else if (fileItem.Filearea == null) {
					// Not set, set it now
					fileItem.Filearea = this.Filearea;
                    return true;
                } else {
					// from different FileArea, throw an exception
					throw new DocsException(DocsErrors.FileError, "FileItem cannot be added to this FileArea, FileArea mismatch", "OnNewItem");
				}
            }
			return false;
        }
	}
}
