using System;

namespace Evvilix.Sys.Lib.Docs
{
	/// <summary>
	/// Error codes are negative steps of ten, and OK is zero.
	/// </summary>
	internal enum DocsErrors
	{
		OK				=  0,
		LoadError		= -10,
		SaveError 		= -20,
		MissingPath		= -30,
		StorageError	= -40,
		FileError		= -50,
        ExistsError		= -60
	}

	[Flags]
	public enum AccessRightType
	{
        NoAccess = 0,
		Read   = 0x0001,
		Write  = 0x0002,
		/// <summary>
		/// Create has a bit of its own, so it is granted or denied apart from Read and Write.
		/// </summary>
		Create = 0x0008, 
		Delete = 0x0004
	}

	/// <summary>
	/// The unit is coded by offset: 1 and 2 are days, 13 and 14 months, 23 and 24 years;
	/// subtracting 12 or 22 gives the base kind back.
	/// </summary>
	public enum RetentionType
	{
        Undefined,
        DaysFromLastUpdate = 1,
        DaysFromCreate = 2,
        MonthsFromLastUpdate = 12 + DaysFromLastUpdate,
        MonthsFromCreate = 12 + DaysFromCreate,
        YearsFromLastUpdate = 22 + DaysFromLastUpdate,
        YearsFromCreate = 22 + DaysFromCreate
	}

    /// <summary>
    /// Kind of principal that a right or setting applies to.
    /// </summary>
    public enum PrincipalType
    {
        Undefined,
        Role,
        AccessUser,
        LogonUser,
        UserGroup,
        Custom
    }
}
