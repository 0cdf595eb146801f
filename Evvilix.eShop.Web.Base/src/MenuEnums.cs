/*
 * Defines two enums: MenuFields numbers menu fields from 900 in member order, so ProductNo is 930,
 * and MenuType gives kinds of menu entry fixed values from 0 to 6.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region MenuFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum MenuFields
	{
		Number = 900,
		Name,
		ShowOnWeb,
		MenuType,
		ContentsOfMenu,
		/// <summary>
		/// ParentNumber (905) and ParentNo (929) are separate members with different values.
		/// </summary>
		ParentNumber,
		ParentName,
		IconImage,
		Position,
		DisplayNameTextId,
		Target,
		TextStyle,
		URL,
		ModuleNo,
		MenuGroupNo,
		ChildCount,
		SortOrder,
		Level,
		Guid,
		IsLastOnLevel,
		Description,
		MenuName,
		ContentType,
		ContentValue,
		CurrentNode,
		Image,
		ItemType,
		LinkType,
		LinkUri,
		ParentNo,
		ProductNo,
	}
	#endregion
	#region MenuType Enum
	[ComVisible(true)]
	public enum MenuType
	{
		MainMenu = 0,
		SubMenu = 1,
		DocumentList = 2,
		Url = 3,
		Document = 4,
		Module = 5,
		DocumentContent = 6,
	}
	#endregion
	#endregion
}
