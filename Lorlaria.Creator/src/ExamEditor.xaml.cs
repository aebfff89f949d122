/*
 * Editor screen for the exam held in Exam.Current. MakeVisible checks the exam password for
 * non-administrators, binds the exam, keeps the save link in step with its NeedSave flag and plays
 * the intro storyboard. MakeInvisible plays the exit storyboard and releases the exam. When that
 * storyboard completes, the control removes itself from its parent panel, clears the question and
 * objective editors, and schedules a garbage collection. Close asks about unsaved changes. The
 * test-run handlers save pending changes, hide the application while the exam runs and show it
 * again from the launcher's callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using System.ComponentModel;

using DalviLin;
using DalviLin.Data;
using DalviLin.Controls;
using DalviLin.Runtime;

using System.Threading;
using System.IO;

using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// ExamEditor.xaml 的交互逻辑
	/// </summary>
	public partial class ExamEditor : UserControl, IAvailableOffline, IClosableControl, IVisibilityTransition
	{
		public ExamEditor()
		{
			InitializeComponent();
			WindowUtils.LoadImage(logoImage, "data/orbiscreator/prod/publish.jpg");
			((Storyboard)this.Resources["stb_Out"]).Completed += new EventHandler(this_Completed);
		}

		/// <summary>
		/// Handles the end of the exit storyboard wired in the constructor, so the teardown runs
		/// only after the exit animation has finished.
		/// </summary>
		void this_Completed(object sender, EventArgs e)
		{
			if (this.Parent != null && this.Parent is Panel) ((Panel)this.Parent).Children.Remove(this);
			questionsEditor.Clear();
			objectivesEditor.Clear();
			// One-shot timer: the handler stops it on its first tick. Collect,
			// WaitForPendingFinalizers and Collect again, so objects whose finalizers ran in the
			// first pass are reclaimed in the second.
			DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };
			timer.Tick += delegate(object o, EventArgs e1)
			{
				DispatcherTimer t = (DispatcherTimer)o;
				t.Stop();
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
			};
			timer.Start();
		}

		#region IVisibilityTransition Members

		public void MakeVisible()
		{
			// The exam area stays hidden while the password dialog is open, and stays hidden if
			// access is refused.
			examBorder.Visibility = System.Windows.Visibility.Collapsed;
			tabControl.SelectedIndex = 0;
			objectivesTab.Visibility = DalviLin.Data.User.Current.UserType == UserType.Administrator ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			// Administrators skip the password check entirely.
			bool adminMode = DalviLin.Data.User.Current.UserType == UserType.Administrator;
			if (!adminMode)
			{
				if (!string.IsNullOrEmpty(Exam.Current.Password))
				{
					VerifyPasswordWnd win = new VerifyPasswordWnd(Exam.Current.Password);
					bool? ok = win.ShowDialog();
					// ShowDialog gives null or false when the dialog is dismissed without success.
					// The message appears only when the exam has no ImportPassword. In every
					// failure case the screen switches to ExamSelector and returns before binding
					// or animating.
					if (!ok.HasValue || !ok.Value)
					{
						if (string.IsNullOrEmpty(Exam.Current.ImportPassword)) System.Windows.Forms.MessageBox.Show("您没有输入正确的密码, 请按照正确的步骤来打开试题后再进行编辑.", "确认", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						ClientUI.SetContentControl(typeof(ExamSelector));
						return;
					}
				}
			}

			examBorder.Visibility = System.Windows.Visibility.Visible;
			examBorder.DataContext = Exam.Current;
			if (Exam.Current != null)
			{
				Exam.Current.PropertyChanged += new PropertyChangedEventHandler(Current_PropertyChanged);
				fileNameBlock.Text = "编辑 " + Exam.Current.Filename;
			}
			else fileNameBlock.Text = string.Empty;
			// Sets the save link's initial state, because the PropertyChanged handler reacts only
			// to later changes.
			Current_PropertyChanged();

			// 启动试题编辑动画
			((Storyboard)this.Resources["stb_In"]).Begin(this);
		}

		void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only NeedSave changes affect the save link; other property changes are ignored.
			if (e.PropertyName == "NeedSave") Current_PropertyChanged();
		}

		private void Current_PropertyChanged()
		{
			// Unsaved changes enable the link in gold with the normal icon. Otherwise it is
			// disabled in grey with the disabled icon.
			if (Exam.Current.NeedSave)
			{
				saveLink.IsEnabled = true;
				saveLink.TextColor = new SolidColorBrush(Color.FromRgb(255, 215, 0));
				saveLink.ImageSource = new BitmapImage(new Uri("images/common/save.png", UriKind.Relative));
			}
			else
			{
				saveLink.IsEnabled = false;
				saveLink.TextColor = new SolidColorBrush(Color.FromRgb(113, 113, 113));
				saveLink.ImageSource = new BitmapImage(new Uri("images/common/save_disable.png", UriKind.Relative));
			}
		}

		public void MakeInvisible()
		{
			// 启动试题编辑动画
			((Storyboard)this.Resources["stb_Out"]).Begin(this);
			// A non-null DataContext means MakeVisible bound an exam. It is unlocked, disposed and
			// unbound here, so a second call does nothing.
			if (examBorder.DataContext != null)
			{
				Exam exam = (Exam)examBorder.DataContext;
				Exam.UnlockAll();
				exam.Dispose();
				// A new delegate with the same target and method compares equal, so this removes
				// the subscription added in MakeVisible.
				Exam.Current.PropertyChanged -= new PropertyChangedEventHandler(Current_PropertyChanged);
				Exam.Current = null;
				examBorder.DataContext = null;
			}
		}

		#endregion

		private void _lblImportExam_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Captures the mouse on press, so the matching release is seen even if the pointer
			// moves off the image.
			logoImage.CaptureMouse();
		}

		private void _lblImportExam_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The action runs only when the release also happens directly over the image, which
			// lets the user cancel by dragging away.
			if (logoImage.IsMouseCaptured)
			{
				System.Windows.Input.Mouse.Capture(null);
				if (logoImage.IsMouseDirectlyOver) Workflow.StartActivity(Type.GetType("coltrl.pub.browse"));
			}
		}

		private void _lbTry_Click(object sender, EventArgs e)
		{
			// Continues when nothing is unsaved, or when the user confirms. Unsaved data is
			// flushed before the launch.
			if (!Exam.Current.NeedSave || System.Windows.Forms.MessageBox.Show("您的测试题目从最近一次保存以来已经经过了修改, 确认退出本题目进行测试吗?", "确认", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
			{
				if (Exam.Current.NeedSave) Exam.Current.Flush();

				ClientUI.HideApplication();
				// The callback goes through BeginInvoke, so ShowApplication runs on this control's
				// dispatcher thread whichever thread calls the callback.
				Lorlaria.Interop.ExamLauncher.Launch(DalviLin.Data.User.Current, Exam.Current, false, false, t =>
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
					{
						ClientUI.ShowApplication();
					}));
				});
			}
		}

		/// <summary>
		/// Saves the objectives editor, the first child of the objectives tab's grid, before
		/// flushing the exam.
		/// </summary>
		private void _btnSaveAll_Click(object sender, EventArgs e)
		{
			((ObjectivesEditorCtl)((Grid)objectivesTab.Content).Children[0]).Save();
			Exam.Current.Flush();
		}

		#region IClosableControl Members

		/// <summary>
		/// Returning false cancels the close. "No" clears NeedSave, so the changes are dropped
		/// without any later prompt.
		/// </summary>
		public bool Close()
		{
			if (Exam.Current != null && Exam.Current.NeedSave)
			{
				switch (System.Windows.Forms.MessageBox.Show("当前试题有未保存的数据, 是否需要保存？", "确认", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question))
				{
					case System.Windows.Forms.DialogResult.Cancel: return false; // 再次响应退出操作
					case System.Windows.Forms.DialogResult.Yes: Exam.Current.Flush(); break; // 存储所有数据后, 执行退出
					case System.Windows.Forms.DialogResult.No: Exam.Current.NeedSave = false; break; // 不存储任何数据, 直接退出
				}
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Same flow as _lbTry_Click, except the launcher's fourth flag is true.
		/// </summary>
		private void _lblTryNoObj_Click(object sender, EventArgs e)
		{
			if (!Exam.Current.NeedSave || System.Windows.Forms.MessageBox.Show("您的测试题目从最近一次保存以来已经经过了修改, 确认退出本题目进行测试吗?", "确认", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
			{
				if (Exam.Current.NeedSave) Exam.Current.Flush();

				ClientUI.HideApplication();
				Lorlaria.Interop.ExamLauncher.Launch(DalviLin.Data.User.Current, Exam.Current, false, true, t =>
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
					{
						ClientUI.ShowApplication();
					}));
				});
			}
		}

		/// <summary>
		/// Folder last used for exporting; it becomes the save dialog's starting folder.
		/// </summary>
		internal string exportDirectory;

		private void _lblExportExam_Click(object sender, EventArgs e)
		{
			// Falls back to the exam file's folder when no folder has been stored yet.
			exportDirectory = LocalDB.Current.GetSetting("inlr-");
			if (string.IsNullOrEmpty(exportDirectory)) exportDirectory = System.IO.Path.GetDirectoryName(Exam.Current.Filename);

			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog() { Filter = "数据|*.txt", InitialDirectory = exportDirectory };
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The chosen folder is stored only when the user confirms the dialog, ready for
				// the next export.
				exportDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
				LocalDB.Current.SetSetting("inlr-", exportDirectory);
				Exam.Current.ExportAsText(dlg.FileName);
			}
		}
	}
}
