/*
 * Strongly typed accessor for the WebScada.StringResources resource file. Each static property
 * looks up the string whose key equals the property name, through one shared ResourceManager.
 * Lookups use the Culture property when it is set and otherwise the current UI culture. They
 * return null for a key found in no culture.
 */
using System;
using System.Globalization;
using System.Resources;

namespace WebScada
{


	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), 
	 global::System.Diagnostics.DebuggerNonUserCodeAttribute(), 
	 global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()
	]
	internal class StringResources
	{

		/// <summary>
		/// Created on the first access to ResourceManager and kept for the life of the process.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal StringResources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					// The base name must match the embedded resource name in this assembly;
					// otherwise every lookup throws MissingManifestResourceException.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WebScada.StringResources", typeof(StringResources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Null by default. Assigning a culture changes the language returned by every property
		/// below, for all threads at once.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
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

		/// <summary>
		/// Like every property here, this calls ResourceManager on each read and caches nothing
		/// itself.
		/// </summary>
		internal static string AllwayFalse
		{
			get
			{
				return ResourceManager.GetString("AllwayFalse", resourceCulture);
			}
		}

		internal static string AllwayTrue
		{
			get
			{
				return ResourceManager.GetString("AllwayTrue", resourceCulture);
			}
		}

		internal static string ArchiverTags
		{
			get
			{
				return ResourceManager.GetString("ArchiverTags", resourceCulture);
			}
		}

		internal static string Blink
		{
			get
			{
				return ResourceManager.GetString("Blink", resourceCulture);
			}
		}

		internal static string BlinkFast
		{
			get
			{
				return ResourceManager.GetString("BlinkFast", resourceCulture);
			}
		}

		internal static string BlinkSlow
		{
			get
			{
				return ResourceManager.GetString("BlinkSlow", resourceCulture);
			}
		}

		internal static string Date
		{
			get
			{
				return ResourceManager.GetString("Date", resourceCulture);
			}
		}

		internal static string DateTime
		{
			get
			{
				return ResourceManager.GetString("DateTime", resourceCulture);
			}
		}

		internal static string Day
		{
			get
			{
				return ResourceManager.GetString("Day", resourceCulture);
			}
		}

		/// <summary>
		/// Keys are case-sensitive and spelled exactly like the property names, so renaming a
		/// property without renaming its resource key makes it return null.
		/// </summary>
		internal static string Friday
		{
			get
			{
				return ResourceManager.GetString("Friday", resourceCulture);
			}
		}

		internal static string Hour
		{
			get
			{
				return ResourceManager.GetString("Hour", resourceCulture);
			}
		}

		internal static string Items
		{
			get
			{
				return ResourceManager.GetString("Items", resourceCulture);
			}
		}

		internal static string Millisecond
		{
			get
			{
				return ResourceManager.GetString("Millisecond", resourceCulture);
			}
		}

		internal static string Minute
		{
			get
			{
				return ResourceManager.GetString("Minute", resourceCulture);
			}
		}

		internal static string Monday
		{
			get
			{
				return ResourceManager.GetString("Monday", resourceCulture);
			}
		}

		internal static string Month
		{
			get
			{
				return ResourceManager.GetString("Month", resourceCulture);
			}
		}

		internal static string ReadOnly
		{
			get
			{
				return ResourceManager.GetString("ReadOnly", resourceCulture);
			}
		}

		internal static string ReadWrite
		{
			get
			{
				return ResourceManager.GetString("ReadWrite", resourceCulture);
			}
		}

		internal static string RecipeSet
		{
			get
			{
				return ResourceManager.GetString("RecipeSet", resourceCulture);
			}
		}

		internal static string Saturday
		{
			get
			{
				return ResourceManager.GetString("Saturday", resourceCulture);
			}
		}

		internal static string Second
		{
			get
			{
				return ResourceManager.GetString("Second", resourceCulture);
			}
		}

		internal static string Sunday
		{
			get
			{
				return ResourceManager.GetString("Sunday", resourceCulture);
			}
		}

		internal static string TagCount
		{
			get
			{
				return ResourceManager.GetString("TagCount", resourceCulture);
			}
		}

		internal static string Thursday
		{
			get
			{
				return ResourceManager.GetString("Thursday", resourceCulture);
			}
		}

		internal static string Time
		{
			get
			{
				return ResourceManager.GetString("Time", resourceCulture);
			}
		}

		internal static string TimeSchedule
		{
			get
			{
				return ResourceManager.GetString("TimeSchedule", resourceCulture);
			}
		}

		internal static string Tuesday
		{
			get
			{
				return ResourceManager.GetString("Tuesday", resourceCulture);
			}
		}

		/// <summary>
		/// The lower-case keys userlevel and username must keep that casing in the resource file
		/// for the lookup to find them.
		/// </summary>
		internal static string userlevel
		{
			get
			{
				return ResourceManager.GetString("userlevel", resourceCulture);
			}
		}

		internal static string username
		{
			get
			{
				return ResourceManager.GetString("username", resourceCulture);
			}
		}

		internal static string Wednesday
		{
			get
			{
				return ResourceManager.GetString("Wednesday", resourceCulture);
			}
		}

		internal static string Week
		{
			get
			{
				return ResourceManager.GetString("Week", resourceCulture);
			}
		}

		internal static string WriteOnly
		{
			get
			{
				return ResourceManager.GetString("WriteOnly", resourceCulture);
			}
		}

		/// <summary>
		/// A new string needs both a key in the resource file and a property here that follows the
		/// same pattern.
		/// </summary>
		internal static string Year
		{
			get
			{
				return ResourceManager.GetString("Year", resourceCulture);
			}
		}
	}
}
