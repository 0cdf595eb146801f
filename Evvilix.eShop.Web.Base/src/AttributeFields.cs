/*
 * Numbers the fields of an attribute from 2100 upward, one per member in order, and exposes the
 * enum to COM.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region AttributeFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum AttributeFields
	{
		Name = 2100,
		Text,
		Value,
		Keyword,
		Mandatory,
		TextLength,
		InputLength,
		NoBreak,
		HeaderStyle,
		ContentStyle,
		AttributeType,
		ShowOnWeb,
		ModuleName,
		/// <summary>
		/// Kept although obsolete because it holds 2113, and removing it would shift every later
		/// member down by one; any use of it raises a compiler warning that points to FullName.
		/// </summary>
		[Obsolete("This attribute is deprecated Use FullName instead.")]
		HtmlName,
		HtmlTextLength,
		HtmlInputLength,
		HtmlContentStyle,
		HtmlHeaderStyle,
		HtmlMaxLength,
		FormatType,
		Decimals,
		DefaultValue,
		PlaceholderText,
		MinInputLength,
		MaxInputLength,
		HtmlText,
		FullName,
		Sortable,
		SortFields,
		WebAttribute,
		KeyAttribute,
	}
	#endregion
	#endregion
}
