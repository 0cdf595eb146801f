/*
 * Document fields numbered from 1700 in member order, so Preamble is 1727; inserting a member
 * shifts every later value.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region DocumentFields Enum
	[Serializable]
	public enum DocumentFields
	{
		Name = 1700,
		Size,
		Search,
		Extension,
		MimeType,
		Title,
		Subject,
		DocumentType,
		DocumentGroup,
		Description,
		Abstract,
		Status,
		SeeAlso,
		Created,
		LastUpdate,
		Cultures,
		Version,
		Author,
		ImageRef,
		ImageRefFileArea,
		ImageRefName,
		FileName,
		Comment,
		Contents,
		DocumentArea,
		NotificationText,
		OriginalFileName,
		Preamble,
	}
	#endregion
	#endregion
}
