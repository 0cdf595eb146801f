/*
 * Holds Freight options that the base SmartCollection returns by name through its indexer, with
 * null for an unknown name. GetFreights selects the options that fit a weight and a set of user
 * groups. Join, Diff and Clone pair or copy items by name through the Freight methods of the same
 * names. The collection's own Guid is copied by Clone and Diff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
	[Serializable]
	public class FreightCollection : SmartCollection, IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();

		public FreightCollection() : base(typeof(Freight), "Name", true, true)
		{
		}

		public FreightCollection(bool synchronized) : base(typeof(Freight), "Name", true, synchronized)
		{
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

		public void Join(FreightCollection cc)
		{
			// cc must not be null, because its enumerator is taken without a check. An option with
			// a known name is merged into ours; any other option is added.
			IEnumerator enumerator = cc.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					Freight f = (Freight)enumerator.Current;
					Freight fExisting = (Freight)this[f.Name];
					if ( fExisting != null ) {
						fExisting.Join(f);
					}
					else {
						this.Add(f);
					}
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Matched options contribute Freight.Diff, which is null when nothing differs and is then
		/// skipped; options missing from syscoll are cloned whole. A null syscoll returns null, not
		/// a clone.
		/// </summary>
		public FreightCollection Diff(FreightCollection syscoll)
		{
			if ( syscoll != null ) {
				FreightCollection mine = new FreightCollection();
				IEnumerator enumerator = this.GetEnumerator();
				try {
					while ( enumerator.MoveNext() ) {
						Freight f = (Freight)enumerator.Current;
						Freight sysf = (Freight)syscoll[f.Name];
						if ( sysf != null ) {
							Freight ff = f.Diff(sysf);
							if ( ff != null ) {
								mine.Add(ff);
							}
						}
						else {
							mine.Add(f.Clone());
						}
					}
				}
				finally {
					IDisposable disposable = enumerator as IDisposable;
					if ( disposable != null ) {
						disposable.Dispose();
					}
				}
				mine.Guid = this.Guid;
				return mine;
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Keeps enabled options whose weight bracket holds weight and that IsAvailableForGroup
		/// allows. They are sorted by SortOrder, highest first; OrderByDescending is stable, so
		/// options with equal SortOrder keep their collection order. The result is an array
		/// snapshot.
		/// </summary>
		public ICollection GetFreights(double weight, params string[] userGroups)
		{
			List<Freight> l = new List<Freight>();

			IEnumerator enumerator = this.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					Freight f = (Freight)enumerator.Current;
					if ( f != null && f.Enabled && f.IsWeightMatch(weight) && f.IsAvailableForGroup(userGroups) ) {
						l.Add(f);
					}
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
			return l.OrderByDescending(x => x.SortOrder).ToArray();
		}

		public FreightCollection Clone()
		{
			FreightCollection cc = new FreightCollection();
			IEnumerator enumerator = this.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					Freight f = (Freight)enumerator.Current;
					cc.Add(f.Clone());
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
			cc.Guid = this.Guid;
			return cc;
		}

		public object GetObjectByGuid(string guid)
		{
			// Checks the collection's own Guid first, then each option in order.
			if ( this.Guid == guid ) {
				return this;
			}
			IEnumerator enumerator = this.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					Freight f = (Freight)enumerator.Current;
					object o = f.GetObjectByGuid(guid);
					if ( o != null ) {
						return o;
					}
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
			return null;
		}
	}
}
