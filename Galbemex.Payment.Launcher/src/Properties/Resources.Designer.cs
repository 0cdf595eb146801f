using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Galbemex.Payment.Launcher.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[DebuggerNonUserCode]
	[CompilerGenerated]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("Galbemex.Payment.Launcher.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string Caption_IIS_Express_not_found
		{
			get
			{
				return ResourceManager.GetString("Caption_IIS_Express_not_found", resourceCulture);
			}
		}

		internal static Bitmap Evvilix
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("Evvilix", resourceCulture);
			}
		}

		internal static string MainForm_StartIisExpress_Not_Found
		{
			get
			{
				return ResourceManager.GetString("MainForm_StartIisExpress_Not_Found", resourceCulture);
			}
		}
	}
}
