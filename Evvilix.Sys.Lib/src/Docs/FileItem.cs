using System;
using System.Web;
using System.Xml.Serialization;
using System.IO;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.Sys.Lib.Docs {

    public class FileItem {

        public FileItem() {}

        /// <summary>
        /// Constructor - creates a FileItem object to reference a file in a FileArea.
        /// </summary>
        /// <param name="name">The name of the file without extension</param>
        /// <param name="extension">The file name extension</param>
        internal FileItem (string name, string extension) {
            m_name = name;
            m_extension = extension;
        }

		internal FileItem (string name, string extension, string mimeType) {
			m_name = name;
			m_extension = extension;
			m_mimeType = mimeType;
		}

        internal FileItem(string filePath) {
            m_name = FileUtil.GetFileName(filePath);
            m_extension = FileUtil.GetFileExtension(filePath, false);
        }
		
        #region Xml Serializable Properties

        /// <summary>
        /// Name of the file in the FileArea, (without the file extension).
        /// </summary>
        [XmlAttribute]
        public string Name {
            get {return m_name;}
            set {
                m_name = Utilities.SetString(value);
                SetDirty();
            }
        }

        /// <summary>
        /// Access control list for the file.
        /// </summary>
        [XmlElement]
        public AccessRight Access {
            get {return m_access;}
            set {
                m_access = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The size of the file in bytes.
        /// </summary>
        [XmlAttribute]
        public long Size {
            get {return m_size;}
            set {
                m_size = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The extension of the file without the full stop.
        /// </summary>
        [XmlAttribute(AttributeName="Ext")]
        public string Extension {
            get {return m_extension;}
            set {
                m_extension = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute(AttributeName="Mime")]
        public string MimeTypeSerialized {
            get {return m_mimeType;}
            set {
                m_mimeType = Utilities.SetString(value);
            }
        }

		[XmlIgnore]
		public string MimeType {
			get {
				// When no MIME type is stored, one is derived from the extension at read time.
				// MimeTypeSerialized writes only the stored value, so derived types are not
				// persisted.
				if (m_mimeType == null && m_extension != null) {
					return FileUtil.GetMimeTypeForExtension(m_extension);
				} else {
					return m_mimeType;
				}
			}
			set {
				m_mimeType = Utilities.SetString(value);
				this.SetDirty();
			}
		}

		/// <summary>
        /// The pixel width of an image.
        /// </summary>
        [XmlAttribute]
        public long Width {
            get {return m_width;}
            set {
                m_width = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The pixel height of an image.
        /// </summary>
        [XmlAttribute]
        public long Height {
            get {return m_height;}
            set {
                m_height = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The version of the file in the file area.
        /// </summary>
        [XmlAttribute(AttributeName="Ver")]
        public int Version {
            get {return m_version;}
            set {
                m_version = value;
                SetDirty();
            }
        }

        /// <summary>
        /// This file's storage area.
        /// </summary>
        [XmlAttribute(AttributeName="Stg")]
        public string StorageName {
            get {return m_storage;}
            set {
                m_storage = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute(AttributeName="Retty")]
        public string RetentionTypeSerialized {
            // Undefined is left out of the XML. Unparsable or missing values read back as
            // Undefined rather than failing deserialization.
            get {
				if (m_retentionType == RetentionType.Undefined)
					return null;
				else
					return ((int)m_retentionType).ToString();
            }
            set {
				if (value == null) {
					m_retentionType = RetentionType.Undefined;
				} else {
					try {
						int num = Int32.Parse(value);
						m_retentionType = (RetentionType)num;
					}
					catch {
						m_retentionType = RetentionType.Undefined;
					}
				}
                SetDirty();
            }
        }

        /// <summary>
        /// The retention type for this document.
        /// </summary>
        [XmlIgnore]
        public RetentionType RetentionType {
            get {return m_retentionType;}
			set {
				m_retentionType = value;
				SetDirty();
			}
        }

        [XmlAttribute(AttributeName="Ret")]
        public string RetentionSerialized {
            // Zero means no retention and is omitted from the XML. Bad input reads back as 0.
            get {
				if (m_retentionValue == 0) 
					return null;
				return m_retentionValue.ToString();
            }
            set {
				if (value == null) {
					m_retentionValue = 0;
				} else {
					try {
						m_retentionValue = Int32.Parse(value);
					}
					catch {
						m_retentionValue = 0;
					}
				}
            }
        }
        /// <summary>
        /// The retention value for the document
        /// </summary>
        [XmlIgnore]
        public int Retention {
            get {return m_retentionValue;}
			set {
				m_retentionValue = value;
				SetDirty();
			}
        }

        [XmlAttribute(AttributeName="Cre")]
        public string CreatedAsStr {
            get {
                if (m_createdDate == DateTime.MinValue)
                    return null;
                return DocsContext.DateTimeAsShort(m_createdDate);
            }
            set {
                m_createdDate = (value != null) ? DocsContext.ToDateTimeFromShort(value) : DateTime.MinValue;
            }
        }

		/// <summary>
		///  The date and time the file was created.
		/// </summary>
		[XmlIgnore]
		public DateTime Created {
			get {return m_createdDate;}
		}

        [XmlAttribute(AttributeName="Creby")]
        public string CreatedBy {
            get {return m_createdBy;}
            set {
                m_createdBy = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute(AttributeName="Upd")]
        public string LastUpdateAsStr {
            get {
                if (m_lastUpdate == DateTime.MinValue || m_lastUpdate == m_createdDate)
                    return null;
                return DocsContext.DateTimeAsShort(m_lastUpdate);
            }
            set {
                // A missing update attribute means "same as created". This relies on Cre being
                // deserialized before Upd so that m_createdDate is already set.
                m_lastUpdate = (value != null) ? DocsContext.ToDateTimeFromShort(value) : m_createdDate;
            }
        }
		[XmlIgnore]
		public DateTime LastUpdate {
			get {return m_lastUpdate;}
		}

        [XmlAttribute(AttributeName="Updby")]
        public string LastUpdateBy {
            get {return m_lastUpdateBy;}
            set {
                m_lastUpdateBy = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute(AttributeName="Del")]
        public string DeletedAsStr {
            get {
                if (m_deletedDate == DateTime.MinValue)
                    return null;
                else
                    return DocsContext.DateTimeAsShort(m_deletedDate);
            }
            set {
                m_deletedDate = (value != null) ? DocsContext.ToDateTimeFromShort(value) : DateTime.MinValue;
            }
        }

		/// <summary>
		/// The date and time the file was deleted.
		/// </summary>
		[XmlIgnore]
		public DateTime Deleted {
			get {return m_deletedDate;}
			set {
				m_deletedDate = value;
				SetDirty();
			}
		}

        [XmlAttribute(AttributeName="Delby")]
        public string DeletedBy {
            get {return m_deletedBy;}
            set {
                m_deletedBy = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Title {
            get {return m_title;}
            set {
                m_title = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Subjects {
            get {return m_subjects;}
            set {
                m_subjects = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Doctype {
            get {return m_docType;}
            set {
                m_docType = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute(AttributeName="Docdate")]
        public string DocdateAsStr {
            get {
                if (m_documentDate == DateTime.MinValue)
                    return null;
                return DocsContext.DateTimeAsShort(m_documentDate);
            }
            set {
                m_documentDate = (value != null) ? DocsContext.ToDateTimeFromShort(value) : DateTime.MinValue;
            }
        }
        /// <summary>
        /// The date of the document
        /// </summary>
        [XmlIgnore]
        public DateTime Docdate {
            get {return m_documentDate;}
            set { 
                m_documentDate = value;
                this.SetDirty();
            }
        }

        [XmlAttribute]
        public string Docgroup {
            get {return m_docGroup;}
            set {
                m_docGroup = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlElement]
        public string Description {
            get {return m_description;}
            set {
                m_description = Utilities.SetString(value);
                SetDirty();
            }
        }

		[XmlElement]
		public string Abstract {
			get {return m_abstract;}
			set {
				m_abstract = Utilities.SetString(value);
				SetDirty();
			}
		}

        [XmlAttribute]
        public string Writer {
            get {return m_writer;}
            set {
                m_writer = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Author {
            get {return m_author;}
            set {
                m_author = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Cultures {
            get {return m_cultures;}
            set {
                m_cultures = Utilities.SetString(value);
                SetDirty();
            }
        }

        /// <summary>
        /// The status of the document.
        /// </summary>
        [XmlAttribute(AttributeName="Status")]
        public string StatusAsStr {
            // Zero is omitted from the XML, and unparsable text reads back as 0.
            get {
                if (m_status == 0)
                    return null;
                return m_status.ToString();
            }
            set {
                if (value == null) {
                    m_status = 0;
                } else {
                    try {
                        m_status = Int32.Parse(value);
                    } catch {
                        m_status = 0;
                    }
                }
                SetDirty();
            }
        }
        [XmlIgnore]
        public int Status {
            get {return m_status;}
            set {
                m_status = value;
                SetDirty();
            }
        }

        [XmlAttribute]
        public string User {
            get {return m_user;}
            set {
                m_user = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Customer {
            get {return m_customer;}
            set {
                m_customer = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string ContactPerson {
            get {return m_contactPerson;}
            set {
                m_contactPerson = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Receiver {
            get {return m_receiver;}
            set {
                m_receiver = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string Sender {
            get {return m_sender;}
            set {
                m_sender = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string SeeAlso {
            get {return m_seeAlso;}
            set {
                m_seeAlso = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string CaseRef {
            get {return m_caseRef;}
            set {
                m_caseRef = Utilities.SetString(value);
                SetDirty();
            }
        }

        [XmlAttribute]
        public string ImageRef {
            get {return m_imageRef;}
            set {
                m_imageRef = Utilities.SetString(value);
                SetDirty();
            }
        }
        #endregion

        /// <summary>
        /// File area object for this file.
        /// </summary>
        [XmlIgnore]
        public Filearea Filearea {
            get {return m_fileArea;}
            set {
                m_fileArea = value; 
            }
        }

        /// <summary>
        /// Absolute path to file.
        /// </summary>
        [XmlIgnore]
        public string Filepath {
            // The path is Filearea.Path\storage\name.extension. It requires Filearea to be set,
            // otherwise a NullReferenceException occurs.
            get {return String.Format("{0}\\{1}\\{2}.{3}", this.Filearea.Path, m_storage, m_name, m_extension);}
        }

        /// <summary>
        /// Writes the contents of the stream to the file. The file is saved to the
        /// storage area configured. If the file already exists in the FileArea a new
        /// version is created, otherwise a new file is created.
        /// </summary>
        /// <param name="stream"></param>
        public void Write(Stream stream) {
            if (stream == null)
                throw new ArgumentNullException("stream");

            DoWrite(stream, null);
        }

        /// <summary>
        /// Copies the file from the file path to the file area.
        /// </summary>
        /// <param name="filePath">The path to a file.</param>
        public void Write(string filePath) {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            DoWrite(null, filePath);
        }

        public void Write(byte[] bytes) {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            using (MemoryStream ms = new MemoryStream(bytes)) {
                this.Write(ms);
                ms.Flush();
            }
        }

        /// <summary>
        /// Deletes the file and all its versions. If the FileArea KeepDeleted property is true, the deleted 
        /// file is hidden away in a _Deleted subdirectory.
        /// </summary>
        public void Delete() {
            string fp = this.Filepath;

            // The deleted copy replaces any older copy at the same path in _Deleted. A config file
            // holding this item's metadata, with its deletion time set, is saved beside it so the
            // details survive removal from the collection.
            if (m_fileArea.KeepDeleted) {
                string dp = GetDeletedPath();
                string d = Path.GetDirectoryName(dp);
                if (!Directory.Exists(d)) {
                    Directory.CreateDirectory(d);
                } else {
                    try {
                        File.Delete(dp);
                    } catch (FileNotFoundException) {}
                }
                try {
                    // A missing source file is tolerated, and the deletion is still recorded.
                    File.Move(fp, dp);
                } catch (FileNotFoundException) {}

                this.Deleted = DateTime.Now;
                string dir = ((Storage)m_fileArea.Storages[m_storage]).DeletedDir;
                this.SaveConfiguration(dir);
            } else {
                try {
                    File.Delete(fp);
                } catch (FileNotFoundException) {}
            }

            // Removal from the collection happens whether or not a file existed. Any failure, such
            // as the key already being absent, is ignored.
            try {
                m_fileArea.FileItems.RemoveKey(m_name);
            } catch {}
			// Only versions 1 to Version-1 can exist in _Versions, because the current version is
			// the live file.
			this.DeleteVersions(this.Version);
            this.DeleteAllRenditions();
        }

		/// <summary>
		/// Gets a Stream object for the file being referenced by this FileItem.
		/// </summary>
		/// <returns>Open stream.</returns>
		public Stream GetFileStream() {
			return File.OpenRead(this.Filepath);
		}

        /// <summary>
        /// Copies the file to a given filepath.
        /// </summary>
        /// <param name="filepath">A path to a file.</param>
        public void CopyFileTo(string filepath) {
			if (string.IsNullOrEmpty(filepath)) {
				throw new ArgumentNullException("filepath");
			}
			WriteFile(null, this.Filepath, filepath);
        }

		public void CopyFileTo(byte[] buffer, int count) {
			if (buffer != null) {
				// The MemoryStream wraps the caller's buffer, so copied bytes land directly in it.
				// At most count bytes are copied. A count of 0 copies the whole file and throws if
				// the file exceeds the buffer.
				using (MemoryStream ms = new MemoryStream(buffer, 0, count == 0 ? buffer.Length : count)) {
					using (Stream fs = File.OpenRead(this.Filepath)) {
						MoveStream(fs, ms, count);
						ms.Flush();
					}
				}
			} else {
				throw new ArgumentNullException("buffer");
			}
		}

        /// <summary>
        /// Deletes the stored versions below the given version.
        /// </summary>
        public void DeleteVersions(int version) {
            // The loop stops before the given version, so that version's own archived copy is left
            // in place.
            for (int v = 1; v < version; v++) {
                string path = GetVersionPath(v);
                try {
                    File.Delete(path);
                } catch (FileNotFoundException) { }
            }
        }

        /// <summary>
        /// Returns a stream object for a requested version of the file.
        /// </summary>
        public Stream GetVersionStream(int version) {
            string path = GetVersionPath(version);
            return File.OpenRead(path);
        }

        /// <summary>
        /// Copies the requested version to the given filepath.
        /// </summary>
        /// <param name="version">The version number to copy.</param>
        /// <param name="filepath">The destination filepath.</param>
        public void CopyVersionTo(int version, string filepath) {
			if (string.IsNullOrEmpty(filepath)) {
				throw new ArgumentNullException("filepath");
			}
			WriteFile(null, GetVersionPath(version), filepath);
		}

		public void CopyVersionTo(int version, byte[] buffer, int count) {
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			using (MemoryStream ms = new MemoryStream(buffer, 0, count)) {
				using (Stream fs = File.OpenRead(GetVersionPath(version))) {
					MoveStream(fs, ms, count);
					ms.Flush();
				}
			}
		}

        /// <summary>
        /// Writes the stream to the file area as a rendition
        /// </summary>
        /// <param name="s">Stream to copy.</param>
        /// <param name="rendition">Rendition name and extension.</param>
        public void WriteRendition(Stream s, string rendition) {
            if (s == null)
                throw new ArgumentNullException("s");

            if (string.IsNullOrEmpty(rendition))
                throw new ArgumentException("rendition");
				
            // The rendition string supplies the name suffix and extension after the item name. For
            // example, item "a" with rendition "thumb.png" gives a\_Renditions file "a.thumb.png".
            string dest = GetRenditionPath(rendition);
			WriteFile(s, null, dest);
        }

        /// <summary>
        /// Writes the file specified by the filepath as a rendition.
        /// </summary>
        /// <param name="filepath">Path to file to copy</param>
        /// <param name="rendition">Rendition name and extension.</param>
        public void WriteRendition(string filepath, string rendition) {
            if (String.IsNullOrEmpty(filepath)) {
                throw new ArgumentException("Parameter is required", "filepath");
            }
            WriteFile(null, filepath, this.GetRenditionPath(rendition));
        }

		public void WriteRendition(byte[] bytes, string rendition) {
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (String.IsNullOrEmpty(rendition)) {
				throw new ArgumentException("Parameter is required", "rendition");
			}
			using (MemoryStream ms = new MemoryStream(bytes, false)) {
				// Create truncates an existing rendition, so no old tail bytes remain.
				using (FileStream fs = File.Open(GetRenditionPath(rendition), FileMode.Create, FileAccess.Write)) {
					MoveStream(ms, fs, 0);
					fs.Flush();
				}
			}
		}

        /// <summary>
        /// Deletes a rendition.
        /// </summary>
        /// <param name="rendition">Rendition name and extension.</param>
        public void DeleteRendition(string rendition) {
			if (String.IsNullOrEmpty(rendition)) {
				throw new ArgumentException("Parameter is required", "rendition");
			}
			string fp = GetRenditionPath(rendition);
			try {
				File.Delete(fp);
			} catch (FileNotFoundException) {}
        }

        /// <summary>
        /// Deletes all renditions for the file.
        /// </summary>
        public void DeleteAllRenditions() {
            string dir = ((Storage)m_fileArea.Storages[m_storage]).RenditionDir;
            if (Directory.Exists(dir)) {
				// Matches every file whose name begins with this item's name followed by a dot.
				// These are all the renditions, whatever their suffix.
				string[] files = Directory.GetFiles(dir, m_name + ".*");
				foreach (string f in files) {
					string fp = f;
					try {
						File.Delete(fp);
					} catch (FileNotFoundException) {}
				}
            }
        }

        public Stream GetRenditionStream(string rendition) {
			if (String.IsNullOrEmpty(rendition)) {
				throw new ArgumentException("Parameter is required", "rendition");
			}
			string fp = GetRenditionPath(rendition);
			// A missing rendition gives null instead of an exception. Other I/O errors still
			// propagate.
			if (fp != null) {
				try {
					return File.OpenRead(fp);
				} catch (FileNotFoundException) {}
			}
			return null;
        }

        public void CopyRenditionTo(string rendition, string filepath) {
			if (String.IsNullOrEmpty(rendition)) {
				throw new ArgumentException("Parameter is required", "rendition");
			}
			if (String.IsNullOrEmpty(filepath)) {
				throw new ArgumentException("Parameter is required", "filepath");
			}
			WriteFile(null, GetRenditionPath(rendition), filepath);
        }

		public void CopyRenditionTo(string rendition, byte[] buffer, int count) {
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			if (String.IsNullOrEmpty(rendition)) {
				throw new ArgumentException("Parameter is required", "rendition");
			}
			using (MemoryStream ms = new MemoryStream(buffer, 0, count)) {
				using (Stream fs = File.OpenRead(GetRenditionPath(rendition))) {
					MoveStream(fs, ms, count);
					ms.Flush();
				}
			}
		}

        /// <summary>
        /// Writes the contents of the stream to the file. The file is saved to the
        /// storage area configured. If the file already exists in the FileArea a new
        /// version is created, otherwise a new file is created.
        /// </summary>
        /// <param name="s">Source stream</param>
        /// <param name="sourcePath">Source file path</param>
        private void DoWrite(Stream s, string sourcePath) {
            if (s == null && sourcePath == null)
                throw new ArgumentNullException ("sourcePath", "Either the stream or the source path must be specified");

            String path = this.Filepath;
			FileInfo fileInfo;

            // A version of zero marks an item that has never been written, or one reset below when
            // its file went missing. The first write sets the version to 1 and makes the created
            // and last-update times equal. LastUpdateAsStr then omits the update attribute.
            if (this.m_version == 0) {
                /*
                The file is brand new, just copy it.
                This could be because the file previously did not exist or because the
                previous instance was deleted and replaced with a new one.
                */
                WriteFile(s, sourcePath, path);
				m_version = 1;
                m_createdDate = DateTime.Now;
                m_lastUpdate = this.Created;
				if (this.MimeType == null)
					this.MimeType = FileUtil.GetMimeTypeForExtension(this.Extension);
            } else {
				// When versions are kept, the current file moves to _Versions\<current version>\
				// before the new content is written. The version number is then incremented, so
				// the folder number is the version that the archived copy held.
				if (this.Filearea.KeepVersions) {
					Storage store = (Storage)m_fileArea.Storages[m_storage];
					if (m_version > store.HighVersion) 
						store.HighVersion = m_version;
					string version = GetVersionPath(this.Version);
					string d = Path.GetDirectoryName(version);
					if (!Directory.Exists(d)) {
						Directory.CreateDirectory(d);
					}
					FileInfo fi = new FileInfo(path);
					if (fi.Exists) {
						// Any failure to archive the old copy is swallowed, and the write below
						// then overwrites the current file anyway.
						try {
							if (File.Exists(version)) 
								File.Delete(version);
							File.Move(path, version);
						}catch (Exception) {}
					} else {
						store.HighVersion = 1;
						m_version = 0;
						Logging.LogWarning(path + " does not exist. Version reset to 0.");
					}
				}
				WriteFile(s, sourcePath, path);
                m_lastUpdate = DateTime.Now;
                m_version++;
            }

			fileInfo = new FileInfo(path);
			this.Size = (long)fileInfo.Length;
			// The check finds the extension inside a pipe-joined list. An empty extension gives an
			// IndexOf of 0, so extensionless files also reach the Bitmap load. Any load failure is
			// ignored, and the width and height keep their old values.
			if (".gif|.jpg|.jpeg|.png|.bmp".IndexOf(fileInfo.Extension) > -1) {
				try {
					using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(path)) {
						if (bmp != null) {
							m_width = bmp.Width;
							m_height = bmp.Height;
						}
					}
				} catch {}
			}
            this.Filearea.IsDirty = true;
            m_fileArea.FileItems.IsDirty = true;
        }

        /// <summary>
        /// Returns the absolute path to the rendition file.
        /// </summary>
        /// <param name="rendition">The rendition with a dot separator followed by an extension.</param>
        /// <returns></returns>
        private string GetRenditionPath(string rendition) {
            return String.Format(@"{0}\{1}\_Renditions\{2}.{3}", m_fileArea.Path, m_storage, this.Name, rendition);
        }

		private string GetDeletedPath() {
			return String.Format(@"{0}\{1}\_Deleted\{2}.{3}", m_fileArea.Path, m_storage, this.Name, this.Extension);
		}

        private string GetVersionPath(int version) {
            return String.Format(@"{0}\{1}\_Versions\{2}\{3}.{4}", this.Filearea.Path, m_storage, version, m_name, m_extension);
        }

        /// <summary>
        /// Copies either the stream or the source file to the destination. A non-null stream takes
        /// precedence and sourcePath is then ignored. The stream branch opens with Create,
        /// which truncates any existing destination. The path branch overwrites the destination
        /// outright.
        /// </summary>
        private static void WriteFile(Stream s, string sourcePath, string destinationPath) {
			if (s != null) {
				using (FileStream fs = File.Open(destinationPath, FileMode.Create, FileAccess.Write)) {
					MoveStream(s, fs, 0);
					fs.Flush();
				}
			} else {
				File.Copy(sourcePath, destinationPath, true);
			}
        }

		/// <summary>
		/// A count of zero means copy everything: the source is rewound to the start first, so src
		/// must be seekable. A positive count copies at most that many bytes in 64 KB blocks. For
		/// example, a count of 100000 writes one block of 65536 bytes, then 34464 bytes from the
		/// second block.
		/// </summary>
		private static void MoveStream(Stream src, Stream dst, int count) {
			if (count == 0) {
				src.Seek(0, SeekOrigin.Begin);
				src.CopyTo(dst);
				return;
			}
			int blockSize = 65536;
			byte[] buffer = new byte[blockSize];
			int read = src.Read(buffer, 0, blockSize);
			while (read > 0 && count > 0) {
				int acount = (count > 0 && count < read) ? count : read;
				dst.Write(buffer, 0, acount);
				count -= acount;
				if (count > 0) {
					read = src.Read(buffer, 0, blockSize);
				}
			}
		}

        /// <summary>
        /// Commits a configuration file for this file to disk. Some meta data for the file is stored
        /// if the file is moved. 
        /// </summary>
        /// <param name="directory">The directory where the configuration is saved.</param>
        private void SaveConfiguration(string directory) {
			string filename = FileUtil.JoinPath(directory, m_name + "._config_");
            ConfigFile<FileItem> fileConfig = new ConfigFile<FileItem>(filename);
            fileConfig.SaveConfiguration(this);
        }

        /// <summary>
        /// Marks only the owning collection as changed. Items not yet attached to an area record
        /// nothing.
        /// </summary>
        private void SetDirty() {
            if (m_fileArea != null) {
                m_fileArea.FileItems.IsDirty = true;
            }
        }
    
        #region Member Variables
        private AccessRight m_access;
        private Filearea m_fileArea;
        private RetentionType m_retentionType;
        private DateTime m_createdDate;
        private DateTime m_deletedDate;
        private DateTime m_documentDate;
        private DateTime m_lastUpdate;
        private long m_height;
        private int m_retentionValue;
        private long m_size;
        private int m_status;
        private int m_version;
        private long m_width;
        private string m_abstract;
		private string m_author;
        private string m_caseRef;
        private string m_contactPerson;
        private string m_createdBy;
        private string m_cultures;
        private string m_customer;
        private string m_deletedBy;
        private string m_description;
        private string m_docGroup;
        private string m_docType;
		private string m_extension;
        private string m_imageRef;
        private string m_lastUpdateBy;
        private string m_mimeType;
        private string m_name;
        private string m_receiver;
        private string m_seeAlso;
        private string m_sender;
        private string m_storage;
        private string m_subjects;
        private string m_title;
        private string m_user;
        private string m_writer;
        #endregion
    }
}
