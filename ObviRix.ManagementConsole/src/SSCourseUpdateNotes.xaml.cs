/*
 * A panel showing one course-outline update with its title, release date and description, plus an
 * effective-date picker limited to the given minimum and maximum dates. Changing the date shows an
 * instruction element whose visibility is itself the NeedApply flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace ObviRix.ManagementConsole
{
	public partial class CourseUpdatePanel : UserControl
	{
		readonly string internalOutlineFile;

		public CourseUpdatePanel(string outlineFile, string title, DateTime releaseDate, DateTime effectiveDate, DateTime minDate, DateTime maxDate, string description)
		{
			this.InitializeComponent();
			this.internalOutlineFile = outlineFile;
			this._title.Text = title;
			this._release.Text = releaseDate.ToString("d");
			this._effective.MinDate = minDate.Date;
			this._effective.MaxDate = maxDate.Date;
			this._effective.Value = effectiveDate.Date;
			this._description.Text = description;
			// Setting Value above can raise ValueChanged, so the flag is cleared last to start
			// unflagged.
			this.NeedApply = false;
		}

		public string OutlineFile
		{
			get
			{
				return this.internalOutlineFile;
			}
		}

		public System.Nullable<DateTime> EffectiveDate
		{
			get
			{
				return this._effective.Value;
			}
		}

		public void dpEffective_ValueChanged(object sender, RoutedEventArgs e)
		{
			NeedApply = true;
		}

		public bool NeedApply
		{
			get
			{
				return _instruct.Visibility == System.Windows.Visibility.Visible;
			}
			set
			{
				this._instruct.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}
		}

	}
}
