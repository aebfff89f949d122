/*
 * Gives resource lookups and application settings to this assembly through static members. The
 * ResourceManager is created only when first needed and then reused. AppSettings shares one
 * synchronized instance.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace ObviRix.Messages.Resources2
{
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal class Strings
	{
		internal static ResourceManager ResourceMgr;

		internal static CultureInfo CurrentCulture;

		internal Strings()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				// The manager is created on first access and cached in ResourceMgr, so later reads
				// return the same object.
				if (object.ReferenceEquals(ResourceMgr, null))
				{
					// Lookups use the base name returned by this call and search the assembly that
					// defines Strings.
					ResourceMgr = new ResourceManager(global::T.U(22), typeof(Strings).Assembly);
				}
				return ResourceMgr;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				// This is null until a caller sets it.
				return CurrentCulture;
			}
			set
			{
				CurrentCulture = value;
			}
		}
	}
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
	internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// This is created once during type initialization. SettingsBase.Synchronized wraps it so
		/// property access through it is synchronized across threads.
		/// </summary>
		internal static AppSettings Instance = (AppSettings)global::System.Configuration.SettingsBase.Synchronized(new AppSettings());

		public static AppSettings Default
		{
			get
			{
				return Instance;
			}
		}
	}
}
