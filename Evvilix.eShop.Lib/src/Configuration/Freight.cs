/*
 * Describes one freight option: a weight bracket, prices with and without VAT, product number,
 * delivery and shipping method, a localized Title, the user groups it applies to and an enabled
 * flag. FreightCollection picks options through IsWeightMatch and IsAvailableForGroup and orders
 * them by SortOrder. Join overlays a custom option on a system one, Diff keeps a whole option only
 * when it differs from the system one, and Clone copies it along with its Guid. CompareTo orders
 * by name, then by user-group string.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
	[Serializable]
	public class Freight : IComparable, IGuidSupport
	{
		private double m_dPriceExVat;
		private double m_dPriceIncVat;
		private double m_dWeightFrom;
		private double m_dWeightTo;
		private string m_strDeliveryMethod;
		private string m_strName;
		private string m_strProductNo;
		private Text m_Title;
		private bool m_bEnabled = true;
		/// <summary>
		/// XmlIgnore keeps Guid out of XML, so a deserialized option gets a new value here.
		/// </summary>
		private string m_Guid = System.Guid.NewGuid().ToString();
		private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();

		public Freight()
		{
			// An unnamed option takes its Guid as its name.
			this.m_strName = this.m_Guid;
		}

		public Freight(string name)
		{
			this.Name = name;
		}

		public Freight(string name, string userGroup)
		{
			this.Name = name;
			m_UserGroups.Add(userGroup);
		}

		[XmlAttribute]
		public string Name {
			get {
				// A null name is replaced by a generated one on first read, so Name never returns
				// null and later reads return the same value.
				if ( this.m_strName == null ) {
					this.m_strName = System.Guid.NewGuid().ToString();
				}
				return this.m_strName;
			}
			set {
				this.m_strName = Utilities.SetString(value);
			}
		}

        /// <summary>
        /// O campo de sortOrder referente à ordenação personalizada do frete indica que fretes com o valor informado para esse campo devem aparecer primeiro
        /// que outros. Números maiores significam as opções de frete com prioridade mais alta.
        /// </summary>
        public int SortOrder { get; set; }

        [XmlAttribute]
        public string ProductNo {
			get {
				return this.m_strProductNo;
			}
			set {
				this.m_strProductNo = Utilities.SetString(value);
			}
		}

		[XmlElement]
		public double WeightFrom {
			get {
				return this.m_dWeightFrom;
			}
			set {
				this.m_dWeightFrom = value;
			}
		}

		[XmlElement]
		public double WeightTo {
			get {
				return this.m_dWeightTo;
			}
			set {
				this.m_dWeightTo = value;
			}
		}

		[XmlElement]
		public double PriceExVat {
			get {
				return this.m_dPriceExVat;
			}
			set {
				this.m_dPriceExVat = value;
			}
		}

		[XmlElement]
		public double PriceIncVat {
			get {
				return this.m_dPriceIncVat;
			}
			set {
				this.m_dPriceIncVat = value;
			}
		}

		[XmlAttribute]
		public string DeliveryMethod {
			get {
				return this.m_strDeliveryMethod;
			}
			set {
				this.m_strDeliveryMethod = Utilities.SetString(value);
			}
		}

		[XmlAttribute]
		public bool Enabled {
			get {
				return this.m_bEnabled;
			}
			set {
				this.m_bEnabled = value;
			}
		}

		[XmlElement]
		public Text Title {
			get {
				return this.m_Title;
			}
			set {
				this.m_Title = value;
			}
		}

		/// <summary>
		/// User groups go to XML as one separated-string attribute; the collection itself is
		/// XmlIgnore.
		/// </summary>
		[XmlAttribute(AttributeName = "UserGroups")]
		public string UserGroupsAsString {
			get {
				return this.m_UserGroups.SeparatedString;
			}
			set {
				this.m_UserGroups.SeparatedString = value;
			}
		}

		[XmlIgnore]
		public UserGroupNameCollection UserGroups {
			get {
				return this.m_UserGroups;
			}
			set {
				this.m_UserGroups = value;
			}
		}

		/// <summary>
		/// A null or non-Freight argument returns 1, which puts this option after it. Names compare
		/// ignoring case; when "Post" and "post" tie, the user-group strings decide.
		/// </summary>
		public int CompareTo(object obj)
		{
			Freight cf = (obj as Freight);
			if ( cf == null ) {
				return 1;
			}
			else {
				int iCompareName= string.Compare(this.Name, cf.Name, true, CultureInfo.InvariantCulture);
				if ( iCompareName == 0 ) {
					return string.Compare(this.UserGroupsAsString, cf.UserGroupsAsString, true, CultureInfo.InvariantCulture);
				}
				else {
					return iCompareName;
				}
			}
		}
		[XmlIgnore]
		public string Guid {
			get {
				return this.m_Guid;
			}
			set {
				this.m_Guid = value;
			}
		}

		public string ShippingMethod { get; set; }

		public bool IsEqualGroup(string userGroup)
		{
			if ( this.UserGroups.IsEqualGroup(userGroup) ) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// With no groups given, the result is just IsEqualGroup(null). Otherwise any listed group
		/// that matches returns true, and IsEqualGroup(null) is still tried as a last check, so an
		/// option that passes the null check is available whatever groups are passed.
		/// </summary>
		public bool IsAvailableForGroup(params string[] userGroups)
		{
			if ( userGroups == null || userGroups.Length == 0 ) {
				if ( this.IsEqualGroup(null) ) {
					return true;
				}
			}
			else {
				int iLength = userGroups.Length;
                for (int i = 0; i < iLength; i++)
                {
					if ( this.IsEqualGroup(userGroups[i]) ) {
						return true;
					}
				}
				if ( this.IsEqualGroup(null) ) {
					return true;
				}
			}
			return false;
		}

		public bool IsWeightMatch(double weight)
		{
			// The bracket is half-open. With WeightFrom 0 and WeightTo 5, a weight of 4.99 matches
			// and 5 does not, so brackets 0–5 and 5–10 never both match.
			if ( this.m_dWeightFrom <= weight && weight < this.m_dWeightTo ) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Overlays f onto this option. Non-null strings replace ours, while weights, prices and
		/// SortOrder replace ours only when above zero: a WeightTo of 0 in f keeps our 10, so a
		/// custom option cannot reset these to zero. Titles merge through Text.Join, user groups
		/// through their Join, and Enabled is always taken from f. Name and Guid are kept.
		/// </summary>
		public void Join(Freight f)
		{
			if ( f != null ) {
				this.m_strProductNo = f.ProductNo??m_strProductNo;
				if ( f.WeightFrom > 0 ) {
					this.m_dWeightFrom = f.WeightFrom;
				}
				if ( f.WeightTo > 0 ) {
					this.m_dWeightTo = f.WeightTo;
				}
				if ( f.PriceExVat > 0 ) {
					this.m_dPriceExVat = f.PriceExVat;
				}
				if ( f.PriceIncVat > 0 ) {
					this.m_dPriceIncVat = f.PriceIncVat;
				}
				if (f.ShippingMethod != null) {
					this.ShippingMethod = f.ShippingMethod;
                }
				if (f.SortOrder > 0) {
					this.SortOrder = f.SortOrder;
                }
				this.m_strDeliveryMethod = f.DeliveryMethod??m_strDeliveryMethod;
				m_UserGroups.Join(f.UserGroups);
				if ( f.Title != null ) {
					if ( this.m_Title != null ) {
						this.m_Title.Join(f.Title);
					}
					else {
						this.m_Title = f.Title;
					}
				}
				this.m_bEnabled = f.Enabled;
			}
		}

		/// <summary>
		/// Returns null when the two options are IsEqual, meaning no override is needed. Otherwise
		/// it returns a full clone whose Title and user groups are reduced to their Diff against
		/// sysobj. A null sysobj gives a full clone.
		/// </summary>
		public Freight Diff(Freight sysobj)
		{
			if ( sysobj != null ) {
				if (!this.IsEqual(sysobj)) {
					Freight mine = this.Clone();
					if ( this.Title != null ) {
						mine.Title = this.Title.Diff(sysobj.Title);
					}
					mine.UserGroups = this.UserGroups.Diff(sysobj.UserGroups);
					mine.Guid = this.Guid;
					return mine;
				}
				else {
					return null;
				}
			}
			else {
				return this.Clone();
			}
		}

		public bool IsEqual(object obj)
		{
			Freight to = (obj as Freight);
			// Name, user groups, product number and delivery method compare ignoring case;
			// ShippingMethod uses ordinal ==, and prices and weights use exact double equality.
			if ( 
				to != null && 
				
				string.Compare(this.Name, to.Name, true, CultureInfo.InvariantCulture) == 0 &&
				string.Compare(this.UserGroupsAsString, to.UserGroupsAsString, true, CultureInfo.InvariantCulture) == 0 &&
				string.Compare(this.ProductNo, to.ProductNo, true, CultureInfo.InvariantCulture) == 0 &&
				this.PriceExVat == to.PriceExVat &&
				this.PriceIncVat == to.PriceIncVat &&
                (this.Title == null ? to.Title == null : this.Title.IsEqual(to.Title)) &&
				this.WeightFrom == to.WeightFrom &&
				this.WeightTo == to.WeightTo &&
				string.Compare(this.DeliveryMethod, to.DeliveryMethod, true, CultureInfo.InvariantCulture) == 0 &&
				this.Enabled == to.Enabled &&
				this.ShippingMethod == to.ShippingMethod &&
				this.SortOrder == to.SortOrder
				) {
				return true;
			}
			else {
				return false;
			}
		}

		public override int GetHashCode()
		{
			string strUserGroups = this.UserGroupsAsString;
			// Combines the stored name's hash, which is case-sensitive, with the hash of the
			// user-group string.
			int hashName = (this.m_strName != null ? this.m_strName.GetHashCode() : 0);
			int hashUserGroups = (strUserGroups != null ? strUserGroups.GetHashCode() : 0);
			return hashName ^ hashUserGroups;
		}

		public override string ToString()
		{
			return string.Format("{0}[{1}]", this.m_strName, this.UserGroupsAsString);
		}
		public Freight Clone()
		{
			Freight cf = new Freight();
			// string.Copy gives the clone its own string instances; the Guid is copied too, so
			// lookups by Guid find the clone.
			cf.Name = string.Copy(this.m_strName);
			if ( this.m_strProductNo != null ) {
				cf.ProductNo = string.Copy(this.m_strProductNo);
			}
			cf.UserGroups = this.m_UserGroups.Clone();
			cf.WeightFrom = this.m_dWeightFrom;
			cf.WeightTo = this.m_dWeightTo;
			cf.PriceExVat = this.m_dPriceExVat;
			cf.PriceIncVat = this.m_dPriceIncVat;
			cf.DeliveryMethod = this.m_strDeliveryMethod;
			if ( this.m_Title != null ) {
				cf.Title = this.m_Title.Clone();
			}
			cf.Enabled = this.m_bEnabled;
			cf.Guid = this.Guid;
			cf.ShippingMethod = this.ShippingMethod;
			cf.SortOrder = this.SortOrder;
			return cf;
		}

		public object GetObjectByGuid(string guid)
		{
			// Checks this option, then Title, then user groups, and returns the first match or
			// null.
			if ( this.Guid == guid ) {
				return this;
			}
			else {
				if ( this.Title != null ) {
					object o = this.Title.GetObjectByGuid(guid);
					if ( o != null ) {
						return o;
					}
				}
				return this.m_UserGroups.GetObjectByGuid(guid);
			}
		}
	}
}
