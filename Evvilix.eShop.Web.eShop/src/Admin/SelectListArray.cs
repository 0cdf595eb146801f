/*
 * Helps with the string arrays behind selection lists. It splits a pipe-delimited string into
 * entries, sorted unless told otherwise. It also reads the value part of an entry and picks which
 * value should be selected, falling back to the first entry when the requested one is absent.
 */
using System;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// A utility class to handle multi-dimensional arrays used for our selection list controls.
	/// </summary>
	public class SelectListArray
	{
		/// <summary>
		/// Creates an array from a string.  It will parse and split the "|" (Pipe) character.
		/// </summary>
		/// <param name="inputstring">The string to be converted into a selection list array</param>
		public static string[] CreateArrayFromString(string inputstring) {
			// Sorting is on by default. Null or empty input yields null rather than an empty
			// array, and empty segments, as in "a||b", are kept as empty entries.
			return CreateArrayFromString(inputstring, true);
		}

		/// <summary>
		/// Creates an array from a string.  It will parse and split the "|" (Pipe) character.
		/// </summary>
		/// <param name="inputstring">The string to be converted into a selection list array</param>
		public static string[] CreateArrayFromString(string inputstring, bool sortList) {
			// Set up return array
			string[] array = null;

			// Process if data present
			if (inputstring != null && inputstring.Length > 0) {
				// Split input into an array
				array = inputstring.Split('|');

				// Sort the array
				if (sortList)
					Array.Sort(array);
			}

			// Return array
			return array;
		}

		/// <summary>
		/// Returns just the value from a list item
		/// </summary>
		public static string GetValueFromListItem(string item) {
			// Entries have the form "Text¤Value". For "Red¤7" this returns "7", and an entry
			// without the separator is returned whole. The item must not be null.
			char splitChar = '¤';
			if (item.IndexOf(splitChar) > -1)
				return item.Split(splitChar)[1];
			return item;
		}

		/// <summary>
		/// Returns the current selected item from an item list.  The function will first attempt to select the requested setting.  If it can not be found it will return
		/// the first item in the list.  If no item is present it will return an empty string.
		/// </summary>
		/// <param name="items">The item list to parse</param>
		/// <param name="item">The requested setting</param>
		public static string GetSelectedItem(string[] items, string item) {
			// Matching is exact and case-sensitive on the value part. With items {"Red¤7",
			// "Blue¤9"}, item "9" returns "9", while item "5", null or empty returns "7", the
			// first entry's value. A null or empty array returns "".
			string itemToSelect = "";
			if (items != null && items.Length > 0) {
				if (item != null && item.Length > 0) {
					foreach (string itemLine in items) {
						if (GetValueFromListItem(itemLine) == item) {
							itemToSelect = item;
							break;
						}
					}
					if (itemToSelect.Length == 0) { // Didn't find selected item in list.
						itemToSelect = GetValueFromListItem(items[0]);
					}
				} else {
					itemToSelect = GetValueFromListItem(items[0]);
				}
			}
			return itemToSelect;
		}
	}
}
