/*
 * Binds a panel of checkboxes to a report definition. Load copies each group and detail column's
 * Visible flag from a ReportXml into its box, and Apply writes the boxes back and sets fixed
 * priorities. Columns are looked up by keys from StringTable.GetString, and each checkbox uses the
 * same key in both methods, so Apply followed by Load reproduces the checked states. Validate
 * accepts every state. The same file also holds a lazily created resource manager for localized
 * strings and a single synchronized settings instance.
 */
using System.Windows;
using System.Windows.Controls;
using ObviRix.Reports;
using Allador.Util;
using DalviLin.Data;
using DalviLin.Runtime;
namespace ObviRix.Drarovik
{
	public partial class LabSimUserReportColumnsCtl : UserControl, IReportDefinitionCtl
	{
		public LabSimUserReportColumnsCtl()
		{
			InitializeComponent();
		}
		#region IReportDefinition
		public bool Validate()
		{
			// Always true: any combination of boxes, including none checked, is accepted.
			return true;
		}
        static bool IsChecked(CheckBox checkBox)
        {
        	// A null IsChecked, the indeterminate state of a three-state box, counts as unchecked,
        	// so such a box hides its column.
        	return checkBox.IsChecked.HasValue && checkBox.IsChecked.Value;
        }
		public void Apply(ReportXml rx)
		{
			// Visibility is written for all six group columns on every call, so a box left
			// unchecked hides its column rather than keeping the earlier value.
			rx.GroupColumns[StringTable.GetString(140)].Visible = IsChecked(GroupColumn1CheckBox);
			rx.GroupColumns[StringTable.GetString(141)].Visible = IsChecked(GroupColumn2CheckBox);
			rx.GroupColumns[StringTable.GetString(142)].Visible = IsChecked(GroupColumn3CheckBox);
			rx.GroupColumns[StringTable.GetString(143)].Visible = IsChecked(GroupColumn4CheckBox);
			rx.GroupColumns[StringTable.GetString(144)].Visible = IsChecked(GroupColumn5CheckBox);
			rx.GroupColumns[StringTable.GetString(145)].Visible = IsChecked(GroupColumn6CheckBox);
			// Group priorities 100 to 105 sit above the detail priorities 0 to 21 set below, so
			// the two ranges never overlap. These values are rewritten on every Apply, whatever
			// the boxes say.
			rx.GroupColumns[StringTable.GetString(140)].Priority = 100;
			rx.GroupColumns[StringTable.GetString(141)].Priority = 101;
			rx.GroupColumns[StringTable.GetString(142)].Priority = 102;
			rx.GroupColumns[StringTable.GetString(143)].Priority = 103;
			rx.GroupColumns[StringTable.GetString(144)].Priority = 104;
			rx.GroupColumns[StringTable.GetString(145)].Priority = 105;
			// Each detail checkbox maps to the key on its line, and the indices are not in numeric
			// order. This list, the priority list below and Load must be kept aligned when a
			// column is added or moved.
			rx.Columns[StringTable.GetString(146)].Visible = IsChecked(Column1CheckBox);
			rx.Columns[StringTable.GetString(147)].Visible = IsChecked(Column2CheckBox);
			rx.Columns[StringTable.GetString(148)].Visible = IsChecked(Column3CheckBox);
			rx.Columns[StringTable.GetString(138)].Visible = IsChecked(Column4CheckBox);
			rx.Columns[StringTable.GetString(90)].Visible = IsChecked(Column5CheckBox);
			rx.Columns[StringTable.GetString(149)].Visible = IsChecked(Column6CheckBox);
			rx.Columns[StringTable.GetString(59)].Visible = IsChecked(Column7CheckBox);
			rx.Columns[StringTable.GetString(58)].Visible = IsChecked(Column8CheckBox);
			rx.Columns[StringTable.GetString(150)].Visible = IsChecked(Column9CheckBox);
			rx.Columns[StringTable.GetString(151)].Visible = IsChecked(Column10CheckBox);			
			rx.Columns[StringTable.GetString(137)].Visible = IsChecked(Column11CheckBox);
			rx.Columns[StringTable.GetString(74)].Visible = IsChecked(Column12CheckBox);
			rx.Columns[StringTable.GetString(152)].Visible = IsChecked(Column13CheckBox);
			rx.Columns[StringTable.GetString(153)].Visible = IsChecked(Column14CheckBox);
			rx.Columns[StringTable.GetString(134)].Visible = IsChecked(Column15CheckBox);
			rx.Columns[StringTable.GetString(154)].Visible = IsChecked(Column16CheckBox);
			rx.Columns[StringTable.GetString(155)].Visible = IsChecked(Column17CheckBox);
			rx.Columns[StringTable.GetString(156)].Visible = IsChecked(Column18CheckBox);
			rx.Columns[StringTable.GetString(157)].Visible = IsChecked(Column19CheckBox);
			rx.Columns[StringTable.GetString(158)].Visible = IsChecked(Column20CheckBox);
			rx.Columns[StringTable.GetString(159)].Visible = IsChecked(Column21CheckBox);
            /** order columns **/
            rx.Columns[StringTable.GetString(146)].Priority = 0;
            rx.Columns[StringTable.GetString(147)].Priority = 1;
            rx.Columns[StringTable.GetString(148)].Priority = 2;
            rx.Columns[StringTable.GetString(138)].Priority = 3;
            rx.Columns[StringTable.GetString(90)].Priority = 4;
            rx.Columns[StringTable.GetString(149)].Priority = 5;
            rx.Columns[StringTable.GetString(59)].Priority = 6;
            rx.Columns[StringTable.GetString(58)].Priority = 7;
            rx.Columns[StringTable.GetString(150)].Priority = 8;
            rx.Columns[StringTable.GetString(151)].Priority = 9;
            rx.Columns[StringTable.GetString(137)].Priority = 10;
            // Index 160 gets priority 11 but has no checkbox, so its Visible flag is left as it
            // was. Columns 1 to 11 get their checkbox number minus one, while from Column12 (index
            // 74, priority 12) on, a column's priority equals its checkbox number.
            rx.Columns[StringTable.GetString(160)].Priority = 11;
			rx.Columns[StringTable.GetString(74)].Priority = 12;
			rx.Columns[StringTable.GetString(152)].Priority = 13;
			rx.Columns[StringTable.GetString(153)].Priority = 14;
			rx.Columns[StringTable.GetString(134)].Priority = 15;
			rx.Columns[StringTable.GetString(154)].Priority = 16;
			rx.Columns[StringTable.GetString(155)].Priority = 17;
			rx.Columns[StringTable.GetString(156)].Priority = 18;
			rx.Columns[StringTable.GetString(157)].Priority = 19;
			rx.Columns[StringTable.GetString(158)].Priority = 20;
			rx.Columns[StringTable.GetString(159)].Priority = 21;
		}
		public void Load(ReportXml rx)
		{
		    // Load only reads rx. Priorities and the column at index 160 are neither read nor
		    // shown here, and only these 27 keys are consulted.
		    GroupColumn1CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(140)].Visible;
		    GroupColumn2CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(141)].Visible;
		    GroupColumn3CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(142)].Visible;
		    GroupColumn4CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(143)].Visible;
		    GroupColumn5CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(144)].Visible;
		    GroupColumn6CheckBox.IsChecked = rx.GroupColumns[StringTable.GetString(145)].Visible;
		    // The first three detail boxes take the Visible value that was stored, like the rest.
		    Column1CheckBox.IsChecked = rx.Columns[StringTable.GetString(146)].Visible;
		    Column2CheckBox.IsChecked = rx.Columns[StringTable.GetString(147)].Visible;
		    Column3CheckBox.IsChecked = rx.Columns[StringTable.GetString(148)].Visible;
			Column4CheckBox.IsChecked = rx.Columns[StringTable.GetString(138)].Visible;
			Column5CheckBox.IsChecked = rx.Columns[StringTable.GetString(90)].Visible;
			Column6CheckBox.IsChecked = rx.Columns[StringTable.GetString(149)].Visible;
			Column7CheckBox.IsChecked = rx.Columns[StringTable.GetString(59)].Visible;
			Column8CheckBox.IsChecked = rx.Columns[StringTable.GetString(58)].Visible;
			Column9CheckBox.IsChecked = rx.Columns[StringTable.GetString(150)].Visible;
			Column10CheckBox.IsChecked = rx.Columns[StringTable.GetString(151)].Visible;
			Column11CheckBox.IsChecked = rx.Columns[StringTable.GetString(137)].Visible;
			Column12CheckBox.IsChecked = rx.Columns[StringTable.GetString(74)].Visible;
			Column13CheckBox.IsChecked = rx.Columns[StringTable.GetString(152)].Visible;
			Column14CheckBox.IsChecked = rx.Columns[StringTable.GetString(153)].Visible;
			Column15CheckBox.IsChecked = rx.Columns[StringTable.GetString(134)].Visible;
			Column16CheckBox.IsChecked = rx.Columns[StringTable.GetString(154)].Visible;
			Column17CheckBox.IsChecked = rx.Columns[StringTable.GetString(155)].Visible;
			Column18CheckBox.IsChecked = rx.Columns[StringTable.GetString(156)].Visible;
			Column19CheckBox.IsChecked = rx.Columns[StringTable.GetString(157)].Visible;
			Column20CheckBox.IsChecked = rx.Columns[StringTable.GetString(158)].Visible;
			Column21CheckBox.IsChecked = rx.Columns[StringTable.GetString(159)].Visible;
		}
		#endregion
	}
}
namespace ObviRix.Drarovik.Localization {
	/// <summary>
	/// The ResourceManager is built on first access with a base name from
	/// StringTable.GetString(230) and this class's assembly, then reused from
	/// CachedResourceManager. Culture is only held for callers, and nothing in this class reads it.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class StringResources {
		
		internal static global::System.Resources.ResourceManager CachedResourceManager;
		
		internal static global::System.Globalization.CultureInfo CachedCulture;

        internal StringResources()
        {
        }
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// The null check runs on every get, so a manager assigned to CachedResourceManager
				// beforehand is returned without building a new one.
				if (object.ReferenceEquals(CachedResourceManager, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringTable.GetString(230), typeof(StringResources).Assembly);
					CachedResourceManager = temp;
				}
				return CachedResourceManager;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return CachedCulture;
			}
			// A null culture is accepted and simply stored.
			set {
				CachedCulture = value;
			}
		}

	}
}
namespace ObviRix.Drarovik.Localization {
    
    
    /// <summary>
    /// The static initializer creates one AppSettings and wraps it with
    /// ApplicationSettingsBase.Synchronized, and Default hands out that same wrapper.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Instance is an assignable internal field, so Default returns whatever it holds at the
        /// time of the call.
        /// </summary>
        internal static AppSettings Instance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));

		public static AppSettings Default {
            get {
                return Instance;
            }
        }
    }
}
