/*
 * Keeps DocumentGroup items that the base SmartCollection fetches by name through its indexer,
 * which returns null when no item has that name. Join and Diff pair the items of two collections
 * by name and pass each pair to the DocumentGroup method of the same name. Clone and
 * GetObjectByGuid walk every item. The collection has its own Guid, which Clone and Diff copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
	[System.Serializable]
	public class DocumentGroupCollection : SmartCollection, IGuidSupport
	{
		private string m_guid = System.Guid.NewGuid().ToString();

		public DocumentGroupCollection() : base(typeof(DocumentGroup), "Name", true, true)
		{
		}

		public DocumentGroupCollection(bool synchronization) : base(typeof(DocumentGroup), "Name", true, synchronization)
		{
		}

		[XmlIgnore]
		public string Guid {
			get { return m_guid; }
			set { m_guid = value; }
		}

        public IEnumerable<string> GetDocumentGroupNames(params string[] userGroups)
        {
            // Keeps the groups whose user groups are available for any of the given names and
            // yields their names lazily, so the filter runs again each time the result is
            // enumerated.
            return this.Cast<DocumentGroup>().Where(g => g.UserGroups.IsAvailableForGroup(userGroups)).Select(g => g.Name);
        }
        /// <summary>
        /// A group whose name already exists here is merged into the existing item; any other group
        /// is added. A null cc does nothing.
        /// </summary>
        public void Join(DocumentGroupCollection cc)
		{
			if ( cc != null ) {

				foreach ( DocumentGroup dg in cc ) {
					DocumentGroup dgExisting = (DocumentGroup)this[dg.Name];
					if ( dgExisting != null ) {
						dgExisting.Join(dg);
					}
					else {
						this.Add(dg);
					}
				}
			}
		}

		/// <summary>
		/// Matched groups contribute their DocumentGroup.Diff, groups absent from syscoll are
		/// cloned whole, and groups that exist only in syscoll are left out. A null syscoll gives a
		/// full Clone.
		/// </summary>
		public DocumentGroupCollection Diff(DocumentGroupCollection syscoll)
		{
			if ( syscoll != null ) {
				DocumentGroupCollection coll = new DocumentGroupCollection();
				IEnumerator enumerator = this.GetEnumerator();
				try {
					while ( enumerator.MoveNext() ) {
						DocumentGroup dg = (DocumentGroup)enumerator.Current;
						DocumentGroup sys = (DocumentGroup)syscoll[dg.Name];
						if ( sys != null ) {
							DocumentGroup diffdg = dg.Diff(sys);
							if ( diffdg != null ) {
								coll.Add(diffdg);
							}
						}
						else {
							coll.Add(dg.Clone());
						}
					}
				}
				finally {
					System.IDisposable disposable = enumerator as System.IDisposable;
					if ( disposable != null ) {
						disposable.Dispose();
					}
				}
				coll.Guid = this.Guid;
				return coll;
			}
			else {
				return this.Clone();
			}
		}

		public DocumentGroupCollection Clone()
		{
			DocumentGroupCollection coll = new DocumentGroupCollection();
			IEnumerator enumerator = this.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					DocumentGroup dg = (DocumentGroup)enumerator.Current;
					coll.Add(dg.Clone());
				}
			}
			finally {
				System.IDisposable disposable = enumerator as System.IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
			coll.Guid = this.Guid;
			return coll;
		}

		public bool IsEqual(object obj)
		{
			DocumentGroupCollection dgcollection = obj as DocumentGroupCollection;
			if ( dgcollection != null ) {
				// Needs equal counts and each of our groups to match the same-named group in the
				// other collection; a missing name yields null, which DocumentGroup.IsEqual
				// rejects.
				if ( this.Count == dgcollection.Count ) {
					IEnumerator enumerator = this.GetEnumerator();
					try {
						while ( enumerator.MoveNext() ) {
							DocumentGroup dg = (DocumentGroup)enumerator.Current;
							if ( !dg.IsEqual(dgcollection[dg.Name]) ) {
								return false;
							}
						}
					}
					finally {
						System.IDisposable disposable = enumerator as System.IDisposable;
						if ( disposable != null ) {
							disposable.Dispose();
						}
					}
					return true;
				}
				else {
					return false;
				}
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Checks the collection's own Guid first, then each group in order, and returns the first
		/// hit.
		/// </summary>
		public object GetObjectByGuid(string guid)
		{
			if ( this.Guid == guid ) {
				return this;
			}
			IEnumerator enumerator = this.GetEnumerator();
			try {
				while ( enumerator.MoveNext() ) {
					DocumentGroup t = (DocumentGroup)enumerator.Current;
					object o = t.GetObjectByGuid(guid);
					if ( o != null ) {
						return o;
					}
				}
			}
			finally {
				System.IDisposable disposable = enumerator as System.IDisposable;
				if ( disposable != null ) {
					disposable.Dispose();
				}
			}
			return null;
		}
	}
}
