/*
 * Assembly-level marker for a licensed plugin; without ModuleId, the license check uses the
 * assembly's Guid instead.
 */
using System;
using System.Reflection;

namespace Evvilix.eShop.Web.Base.Plugins
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public class LicenseRequiredAttribute : Attribute
	{
		public LicenseRequiredAttribute()
		{
		}

		public LicenseRequiredAttribute(string moduleId)
		{
			ModuleId = moduleId;
		}

		public string ModuleId { get; }
	}
}
