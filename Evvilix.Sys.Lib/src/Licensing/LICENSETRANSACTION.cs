using System;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Licensing
{
	/// <summary>
	/// Light-weight condition for contrainst counting, like loans
	/// </summary>
	[Serializable]
	public class LicenseTransaction
	{
		#region Attributes
		private int _Limit;
		#endregion


		/// <summary>
		/// A count kept by the licence. Nothing shown here enforces it.
		/// </summary>
		[XmlElement("Limit")]
		public int Limit
		{
			get { return _Limit;}
			set {_Limit = value;}
		}
	}
}
