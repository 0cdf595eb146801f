using System;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Licensing
{
	/// <summary>
	/// License module
	/// </summary>
	[Serializable]
	public class LicenseModule
	{
		private string		_Name;
		private string		_ModuleId;
		private DateTime	_ExpireDate;
		private int			_ExpireDays;
		private bool		_Available;

		public	LicenseModule()
		{
			// Modules that don't set ExpireDays default to 70 days of grace past ExpireDate.
			this._ExpireDays = 70;
		}

		/// <summary>
		/// Module identifier
		/// </summary>
		[XmlAttribute("ModuleID")]
		public string ModuleId
		{
			get { return _ModuleId;	}
			set { _ModuleId = value; }
		}

		/// <summary>
		/// Module's name
		/// </summary>
		[XmlElement("ModuleName")]
		public string Name
		{
			get	{ return _Name;	}
			set	{ _Name = value; }
		}

		/// <summary>
		/// Module's expiration date <see cref="RealExpireDate" />
		/// </summary>
		[XmlElement("ExpireDate")]
		public DateTime ExpireDate
		{
			get	{ return _ExpireDate; }
			set	{ _ExpireDate = value; }
		}

		/// <summary>
		/// Number of days for module expiration. The actual expiration date
		/// is determine from RealExpireDate <see cref="RealExpireDate"/>
		/// </summary>
		[XmlElement("ExpireDays")]
		public int ExpireDays
		{
			get	{ return _ExpireDays; }
			set	{ _ExpireDays = value; }
		}

		/// <summary>
		/// Real expiration date. It is a sum of mudule expiration date and
		/// number of days for module expiration <see cref="ExpireDate"/>,
		/// <see cref="ExpireDays"/>
		/// </summary>
		[XmlIgnore]
		public DateTime RealExpireDate
		{
			// For example, ExpireDate of the 1st with ExpireDays 70 expires 70 days later. A
			// negative value shortens it.
			get { return _ExpireDate.AddDays(_ExpireDays); }
		}

		/// <summary>
		/// Module enabling switcher
		/// </summary>
		[XmlElement("Available")]
		public bool Available
		{
			get { return _Available; } 
			set { _Available = value; }
		}
	}
}
