/*
 * Keeps a repository on disk as a directory holding a "<Name>.config" file plus one
 * "<name>.filearea" subdirectory per file area. The XML properties are written through ConfigFile,
 * and every property setter marks the repository dirty. Save writes the repository config only
 * when dirty and then saves each loaded file area. File areas are loaded lazily and cached in the
 * collection. Path is not serialized, so it must be set before Save, OpenFilearea or
 * CreateFilearea are used.
 */
namespace Evvilix.Sys.Lib.Docs
{
using System;
using System.IO;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Utils;

//DESCRIPTION: A Repository holds 1+ Filearea(s)
public class Repository 
{
	/// <summary>
	/// DateTime.MinValue stands for "not set"; CreatedAsStr then yields null instead of a date
	/// string.
	/// </summary>
	private DateTime m_dtCreated 			= DateTime.MinValue;
	private readonly FileareaCollection m_Fileareas 		= null;
	/// <summary>
	/// Set by every property setter except Fileareas. Adding areas does not touch it, which is why
	/// CreateFilearea sets it explicitly.
	/// </summary>
	private bool m_fIsDirty					= false;
	private int m_nMaxFileareas 			= 0;
	private string m_strCreatedBy 			= null;
	private string m_strDescription 		= null;
	private string m_strName 				= null;
	private string m_strPath 				= null;
	public Repository()
	{
		m_Fileareas					= new FileareaCollection();
		// Gives the collection a back-reference to its owning repository.
		m_Fileareas.Repository		= this;
	}
	//========================================================================================================================
	// P U B L I C    P R O P E R T I E S
	//========================================================================================================================
	[XmlElement]
	public string Name
	{
		get{ return m_strName;}
		set{ m_strName = Utilities.SetString(value) ;m_fIsDirty = true;}
	}
	[XmlElement]
	public int MaxFileareas
	{
		get{ return m_nMaxFileareas;}
		set{ m_nMaxFileareas = value ;m_fIsDirty = true;}
	}
	[XmlElement]
	public string Description
	{
		get{ return m_strDescription;}
		set{ m_strDescription = Utilities.SetString(value);m_fIsDirty = true;}
	}

	[XmlElement(ElementName = "Created")]
	public string CreatedAsStr
	{
		get{ 
			if (m_dtCreated == DateTime.MinValue) return null;
			return DocsContext.DateTimeAsShort(m_dtCreated);
		}
		// A null string resets the date to MinValue. Since deserialization also goes through this
		// setter, an object just read is left dirty until IsDirty is reset.
		set{ if(value != null) m_dtCreated = DocsContext.ToDateTimeFromShort(value); else m_dtCreated = DateTime.MinValue;m_fIsDirty = true;}
	}
	[XmlIgnore]
	public DateTime Created
	{
		get{ return m_dtCreated;}
		set{ m_dtCreated = value; m_fIsDirty = true;}
	}

	[XmlElement]
	public string CreatedBy
	{
		get{ return m_strCreatedBy;}
		set{ m_strCreatedBy = value;m_fIsDirty = true;}
	}

	[XmlIgnore]
	public FileareaCollection Fileareas
	{
		get{ return m_Fileareas;}
	}
	[XmlIgnore]
	public string Path
	{
		get{ return m_strPath;}
		set{ m_strPath = value ;m_fIsDirty = true;}
	}
	[XmlIgnore]
	public bool IsDirty
	{
		get{ return m_fIsDirty;}
		set{ m_fIsDirty = value;}
	}

	//========================================================================================================================
	// P U B L I C    M E T H O D S
	//========================================================================================================================
	public void Save()
	{
		if(m_strPath != null)
		{
			if(this.IsDirty)
			{
				// With Path "C:\Repo" and Name "Main" this gives "C:\Repo\Main.config".
				string strConfigPath = string.Format("{0}\\{1}.config", m_strPath, m_strName);
				ConfigFile<Repository> config = new ConfigFile<Repository>(strConfigPath);
	            //Save the configration
	            bool ok = config.SaveConfiguration(this);
	            if(!ok)
				{
					throw new DocsException(DocsErrors.SaveError, string.Format("Error saving Reporitory: {0} : {1}", m_strName, config.Error), "Repository.Save", null);
				}
			}
			// Areas are saved even when the repository itself is clean; each Filearea's Save
			// handles its own state.
			foreach (Filearea fa in this.Fileareas)
			{
				fa.Save();
			}

			// Reached only if every save succeeded, so an exception leaves the repository dirty.
			m_fIsDirty = false;
		}
		else
		{
			throw new DocsException(DocsErrors.MissingPath, string.Format("Path is missing in Repository: {0}",m_strName), "Repository.Save", null);
		}
	}
	/// <summary>Open a Filearea</summary>
	/// <param name="name">The name of the filearea</param>
	public Filearea OpenFilearea(string name)
	{
		if(!string.IsNullOrEmpty(name))
		{
			//If the Filearea is in memory, just return it...
			Filearea fa = m_Fileareas[name] as Filearea;
			if(fa == null)
			{
				// For name "Docs" the config is read from "<Path>\Docs.filearea\Docs.config".
				string strAreaDirectory = string.Format("{0}\\{1}.filearea", m_strPath, name);
				string strConfigPath = string.Format("{0}\\{1}.config", strAreaDirectory, name);

				ConfigFile<Filearea> config = new ConfigFile<Filearea>(strConfigPath);
			    try
				{
					fa = config.LoadConfiguration();
					if(fa != null)
					{
						// Restore the runtime state the XML does not carry, then clear the dirty
						// flags that the setters raised while loading.
						fa.Repository 				= this;		//...set the Repository
						fa.Path						= strAreaDirectory;	// ...patch 'of the path
						fa.IsDirty					= false;	//...set Dirty state
						fa.FileItems.IsDirty		= false;
						fa.Storages.IsDirty			= false;
						fa.Storages.Filearea 		= fa;
						// Storage paths are rebuilt from the area path just assigned, so
						// Storages.Filearea must be set first.
						fa.Storages.SetStoragePath();

						// Guards against adding the same area twice.
						if(m_Fileareas[name] == null) m_Fileareas.Add(fa);
						
						return fa;
					}
					else
					{
						throw new DocsException(DocsErrors.LoadError, string.Format("Error loading Filearea:{0} : {1}", name, config.Error), "LoadFilearea", null);
					}
				}
				catch(Exception e)
				{
					// This also catches the DocsException thrown above, so that error becomes the
					// inner exception.
					throw new DocsException(DocsErrors.LoadError, string.Format("Error loading Filearea:{0} ", name), "LoadFilearea", e);
				}
			}
			return (fa);
		}
		else
		{
			throw new ArgumentNullException("Missing arguments in Repository.OpenFilearea");
		}
	}
	public bool ExistsFilearea(string name)
	{
		// Checks only that the directory exists; the area need not be loaded.
		return Directory.Exists(string.Format("{0}\\{1}.filearea", this.Path, name));
	}

	public void OpenFileareas()
	{
		// Each "X.filearea" directory yields the name "X" via GetFileNameWithoutExtension. Areas
		// already in memory come back from the cache.
		string[] dirs = Directory.GetDirectories(m_strPath, "*.filearea");
		//Get the isDirty flag so that theisDirty flag is the same afterwards...
		bool isD = m_Fileareas.IsDirty;
		foreach (string s in dirs)
		{
			OpenFilearea(System.IO.Path.GetFileNameWithoutExtension(s));
		}
		// Loading from disk changes nothing that needs saving, so the collection's flag is put
		// back as it was.
		m_Fileareas.IsDirty = isD;
	}
	public Filearea CreateFilearea(string name, bool keepVersions, bool keepDeleted)
	{
		if(name != null && name.Length>0)
		{
			if(m_Fileareas[name] == null)
			{
				Filearea fa			= new Filearea();

				fa.Name				= name;
				fa.Repository		= this;
				fa.KeepDeleted		= keepDeleted;
				fa.KeepVersions		= keepVersions;
				fa.Path				= string.Format("{0}\\{1}.filearea", this.Path, name);
				// The directory must exist before fa.Save, because the area's config is written
				// inside it.
				Directory.CreateDirectory(fa.Path);
				
				//Add new FA to collection
				this.Fileareas.Add(fa);
				//Save the new area - which will generate the config file..
				fa.Save();

				// Forcing dirty makes Save write the repository config as well as saving the
				// areas.
				this.IsDirty 		= true;
				this.Save();

				return fa;
			}
			else
			{
				throw new DocsException(DocsErrors.ExistsError, string.Format("The Filearea [{0}] already exists - could not be created", name), "CreateFilearea", null);
			}
		}
		else
		{
			throw new ArgumentNullException("Null parameter in CreateFilearea");
		}
		
	}

	public void Delete()
	{
		// Removes the whole tree recursively; the in-memory collection is left as is.
		Directory.Delete(this.Path, true);
	}
	public void DeleteFilearea(string name)
	{
		if(name == null || name.Length == 0)
		{
			throw new ArgumentNullException("The filearea name cannot be null or empty");
		}
		else
		{
			string strAreaDirectory = string.Format("{0}\\{1}.filearea", Path, name);
			
			// Directory.Delete throws if the directory is missing, so the cache is then left
			// unchanged.
			Directory.Delete(strAreaDirectory, true);

			if(this.m_Fileareas.ContainsKey(name)) m_Fileareas.RemoveKey(name);
		}
		
	}
}

}
