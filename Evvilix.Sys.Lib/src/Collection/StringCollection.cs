using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evvilix.Sys.Lib.Collection
{
    /// <summary>
    /// Simple collection of strings.
    /// You can create case insensitive/case sensitive collection.
    /// For inserting individual elements see Add method and for Adding Range use either LINQ AddRange or Merge methods.
    /// Collection also implements IEnumerable interface via List interface implementation.
    /// </summary>
    [System.Serializable()]
    public class StringCollection : IList<string>
    {
        private List<string> _list;
        /// <summary>
        /// Chosen once in the constructor. Every duplicate check, search, removal, merge and diff
        /// uses it, so the case rule cannot change later.
        /// </summary>
        private readonly IEqualityComparer<string> _comparer;

        /// <summary>
        /// Constructor of StringCollection.
        /// </summary>
        /// <param name="caseInsensitive"></param>
        public StringCollection(bool caseInsensitive)
        {
            _list = new List<string>();

            _comparer = caseInsensitive ? System.StringComparer.OrdinalIgnoreCase : System.StringComparer.Ordinal;
        }

        #region IList<string> implementation

        /// <summary>
        /// Implementation method of the IList interface.
        /// Returns whether the collection is read only.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Gets or sets a string at the given index.
        /// </summary>
        /// <param name="index">Integer value of index point.</param>
        /// <returns>Returns string value at the index point. Throws expcetions if string or collection not valid.</returns>
        /// <exception cref="System.ArgumentException">If ath the given index point is incorrect and no items found for the collection or if index given as a parameter is bigger than the number of items at the collection or if the string value is bad or does not match with the given index point.</exception>
        public string this[int index]
        {
            get => _list[index];
            set
            {
                string currentItem = _list[index];
                // Setting a value equal to the current one under the comparer is a no-op. This
                // lets a slot be rewritten with a different casing only when the comparer treats
                // the casing as different.
                if (!_comparer.Equals(currentItem, value))
                {
                    // check against for duplicates
                    if (Contains(value))
                        throw new System.ArgumentException(string.Format("An item with value [{0}] already exists in the collection.", value), nameof(value));

                    _list[index] = value;

                }
            }
        }

        /// <summary>
        /// Gets the index of given string value from the StringCollection.
        /// </summary>
        /// <param name="item">String value for which the collection is checked.</param>
        /// <returns>Integer index of the string value.</returns>
        public int IndexOf(string item)
        {
            // Returns -1 when absent. A null item matches a stored null under both ordinal
            // comparers.
            return _list.FindIndex(e => _comparer.Equals(item, e));
        }

        /// <summary>
        /// Insert a string value at the given index point of the collection.
        /// Case insensitive of sensitive comparison is decided at the control, while constructure of the collection.
        /// </summary>
        /// <param name="index">Integer value of index point.</param>
        /// <param name="item">String value for which the collection is checked.</param>
        /// <exception cref="System.ArgumentException">If string value given as parameter exist in the collection. the method does not add values to the collection which already exists (no duplicates allowed).</exception>
        public void Insert(int index, string item)
        {
            // check against for duplicates
            if (Contains(item))
                throw new System.ArgumentException(string.Format("An item with value [{0}] already exists in the collection.", item), nameof(item));

            _list.Insert(index, item);
        }

        /// <summary>
        /// Removes a value from the collection at the point given as parameter.
        /// </summary>
        /// <param name="index">Integer value of index point.</param>
        public void RemoveAt(int index) => _list.RemoveAt(index);
        #endregion

        #region ICollection<string> functions

        /// <summary>
        /// Adds a new string value to the collection. The value is placed at the end of the collection.
        /// The method does not allow duplicate values. Collection is case insnsitive or sensitive, all commparisons are taken from the information given at the construction of the collectio, so at this level it is unknown.
        /// </summary>
        /// <param name="item">String value to be added to the collection.</param>
        /// <exception cref="System.ArgumentException">If string item is not valid or if the collection already holds a same string value.</exception>
        public void Add(string item)
        {
            // check against for duplicates
            if (Contains(item))
                throw new System.ArgumentException(string.Format("An item with value [{0}] already exists in the collection.", item), nameof(item));

            _list.Add(item);
        }

        /// <summary>
        /// Clears the collection of all string values held inside the collection/
        /// </summary>
        public void Clear() => _list.Clear();

        /// <summary>
        /// Method check if the collection already holds the same string value.
        /// </summary>
        /// <param name="item">String value which can be found in the collection or not.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(string item)
        {
            return _list.Contains(item, _comparer);
        }
        
        /// <summary>
        /// Method copies the exising items to the array given as a parameter, together with the point to start.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(string[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
           
        
        /// <summary>
        /// Method removes all string values equal the value given as a parameter from the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(string item)
        {
            // RemoveAll removes every match. With uniqueness kept this is at most one, but Merge
            // and the indexer can allow otherwise only through _list.
            int removed = _list.RemoveAll(e => _comparer.Equals(item, e));
            return removed > 0;
        }

        /// <summary>
        /// Property to get hold of the number of items held by the collection.
        /// </summary>
        public int Count => _list.Count;


        /// <summary>
        /// Implementation of the IEnumerator class through the _list object.
        /// </summary>
        /// <returns></returns>
        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }


        /// <summary>
        /// Implementation of the IEnumerator interface, through _list object.
        /// </summary>
        /// <returns></returns>
        /// <inheritdoc/>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Adds the string values from given IEnumerated object.
        /// </summary>
        /// <param name="collection"></param>
        /// <exception cref="System.ArgumentException">If string value given as parameter exist in the collection. the method does not add values to the collection which already exists (no duplicates allowed).</exception>
        public void AddRange(IEnumerable<string> collection)
        {
            if (collection != null)
            {
                foreach (string value in collection)
                    Add(value);
            }
        }
        #endregion

        #region other helper methods

        /// <summary>
        /// Property to get all items in the collection as a one separated string of values (each value is separated by comma).
        /// </summary>
        public virtual string SeparatedString
        {
            get
            {
                if (_list.Count <= 0)
                    return null;

                // An empty collection gives null, not an empty string. The setter treats null and
                // empty text alike, so the round trip is preserved.
                return string.Join(",", _list);
            }
            set
            {
                // The list is cleared before parsing, so a duplicate in the text throws from Add
                // with only the earlier items loaded. For example, "a,b,a" leaves a and b, then
                // throws.
                _list.Clear();
                if(value != null)
                {
                    // Both ';' and ',' are accepted as separators on input, but the getter writes
                    // only ','. For example, "a; b" reads back as "a,b".
                    string[] items = value.Split(new[] { ';', ',' });

                    // remove empty and white space values:
                    foreach (var trimmed in items.Select(item => item.Trim()).Where(trimmed => trimmed.Length > 0))
                    {
                        Add(trimmed);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the single string values from a joinCollection to the present items in the collection.
        /// </summary>
        /// <param name="joinCollection">Collection of string values to be merged with existing values in the StringCollection.</param>
        public void Merge(IEnumerable<string> joinCollection)
        {
            // Union keeps the current order, then appends new values and drops duplicates under
            // the comparer, so merging never throws for duplicates. A null joinCollection throws
            // ArgumentNullException.
            _list = _list.Union(joinCollection, _comparer).ToList();
        }

        /// <summary>
        /// Method to find values that differ from the current values existing in the collection and the new values given as a parameters.
        /// </summary>
        /// <param name="diffCollection">String values to be compared with the present list of values at the collection.</param>
        /// <returns>The result as an enumerable collection.</returns>
        public IEnumerable<string> Diff(IEnumerable<string> diffCollection)
        {
            // Except is lazy and runs when enumerated. Later changes to the list can show up in
            // the result, and Except also removes duplicates from it.
            return _list.Except(diffCollection, _comparer);
        }
        #endregion
    }
}
