/*
 * Models numbered storage directories inside a file area, each holding files plus _Versions,
 * _Renditions and _Deleted subfolders. Storage counts and limits are XML attributes, while Path is
 * rebuilt by SetStoragePath after loading. StorageCollection, indexed by storage Name, assigns
 * each file item to the first storage with room. When none has room, it creates the next-numbered
 * storage. The Filearea property must be set before CreateStorage or SetStoragePath, because both
 * build paths from it.
 */
namespace Evvilix.Sys.Lib.Docs
{
using System.IO;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

public class Storage
{
	private string m_strName				= null;
	private int m_nFileCount				= 0;
	private string m_strPath				= null;
	private int m_nHighVersion				= 0;
	/// <summary>
	/// Each storage accepts 5000 files unless the serialized MaxFiles overrides this.
	/// </summary>
	private int m_nMaxFiles 				= 5000;

	public Storage()
	{
	}
	//========================================================================================================================
	// P U B L I C	  P R O P E R T I E S
	//========================================================================================================================
	[XmlAttribute]
	public string Name
	{
		get{ return m_strName;}
		set{ m_strName = Utilities.SetString(value);}
	}
	[XmlIgnore]
	public string Path
	{
		get{ return m_strPath;}
		set{ m_strPath = value;}
	}
	[XmlAttribute]
	public int FileCount
	{
		get{ return m_nFileCount;}
		set{ m_nFileCount = value ;}
	}
	[XmlAttribute]
	public int MaxFiles
	{
		get{ return m_nMaxFiles;}
		set{ m_nMaxFiles = value;}
	}
	[XmlAttribute]
	public int HighVersion
	{
		get{ return m_nHighVersion;}
		set{ m_nHighVersion = value;}
	}
	[XmlIgnore]
	public string VersionDir
	{
		// The three subfolder paths are derived from Path on each call, so they follow any change
		// to Path.
		get{ return  string.Format("{0}\\_Versions", m_strPath);}
	}
	[XmlIgnore]
	public string RenditionDir
	{
		get{ return  string.Format("{0}\\_Renditions", m_strPath);}
	}
	[XmlIgnore]
	public string DeletedDir
	{
		get{return  string.Format("{0}\\_Deleted", m_strPath);}
	}
	//========================================================================================================================
	// P U B L I C	  M E T H O D S
	//========================================================================================================================
	public bool IsVacantForFiles(int fileCount)
	{
		// With FileCount 4999 and MaxFiles 5000, adding 1 gives 5000 and returns true, while
		// adding 2 returns false. FileCount itself is not changed here.
		if(this.m_nFileCount + fileCount <= this.m_nMaxFiles)
			return true;
		else
			return false;
	}

	public void CreateDirectories()
	{
		Directory.CreateDirectory(this.Path);
		Directory.CreateDirectory(this.VersionDir);
		Directory.CreateDirectory(this.RenditionDir);
		Directory.CreateDirectory(this.DeletedDir);
	}
}

public class StorageCollection : SmartCollection
{
	private Filearea m_Filearea = null;
	public StorageCollection() : base(typeof(Storage), "Name", true, true)
	{
	}


	//========================================================================================================================
	// I N T E R N A L    P R O P E R T I E S
	//========================================================================================================================
	public Filearea Filearea
	{
		get{ return m_Filearea;}
		set{ m_Filearea = value;}
	}
	//========================================================================================================================
	// C O L L E C T I O N    M E T H O D S
	//========================================================================================================================
	internal Storage GetVacantStorage(int fileCount)
	{
		// First fit in collection order.
		for(int i=0; i<this.Count; i++)
		{
			Storage s = (Storage)this[i];
			if(s.IsVacantForFiles(fileCount)) return s;
		}

		return null;
	}
	internal Storage GetOrCreateStorageForFile(FileItem fileItem)
	{
		Storage s = null;

		// An item that already has a storage name is looked up by that name.
		if(fileItem.StorageName != null)
		{
			s = (Storage)this[fileItem.StorageName];
		}
		else
		{
			s = GetVacantStorage(1);
			if(s == null)
			{
				s = CreateStorage();
			}

			// Recording the name makes later calls for this item return the same storage.
			fileItem.StorageName = s.Name;
		}
		
		return s;
	}
	public Storage CreateStorage()
	{
		Storage storage 		= new Storage();

		int sc = this.Count;
		sc++;
		// Storages are numbered from 1 by count, so with 2 existing storages the new one is named
		// "3".
		storage.Name 			= sc.ToString();
		storage.Path 			= string.Format("{0}\\{1}", this.Filearea.Path, storage.Name);
		// The storage is added to the collection before its directories are created.
		this.Add(storage);
		Directory.CreateDirectory(storage.Path);
		Directory.CreateDirectory(storage.VersionDir);
 		Directory.CreateDirectory(storage.RenditionDir);
		Directory.CreateDirectory(storage.DeletedDir);

		return storage;
	}
	public void SetStoragePath()
	{
		foreach (Storage s in this)
		{
			// Needed after loading because Path is not serialized. For Filearea path
			// "C:\Repo\Docs.filearea" and storage "1" this gives "C:\Repo\Docs.filearea\1".
			s.Path = string.Format("{0}\\{1}", this.Filearea.Path, s.Name);
		}
	}
}

}
