/*
 * Looks up an activation code on the portal server, shows the answer, and then lets an eligible
 * user assign the serial that was looked up. Search copies the trimmed text into serial and runs
 * SendToServer through an asynchronous delegate call. SendToServer writes response, and
 * RetrieveResponse posts back to the dispatcher. There it loads the response as XAML into the
 * result area, stores a cleaned copy for the clipboard and re-enables the buttons. Assigning
 * queues a Command, and its completion handler shows the returned message and runs the same lookup
 * again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Input;
using DalviLin.WCF.PortalService;
using DalviLin.WCF;
using System.Windows.Controls.Primitives;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Markup;
using System.Xml;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for ActivationCodeLookup.xaml
	/// </summary>
	public partial class ActivationCodeLookup : UserControl, IVisibilityTransition
	{
		/// <summary>
		/// serial is set by Search before the background call and is read by SendToServer and
		/// linkLabelAssign_Click. response is written on the worker thread and read on the
		/// dispatcher. copyResponse holds the cleaned text that the copy link puts on the
		/// clipboard.
		/// </summary>
		string serial, response, copyResponse;

		public ActivationCodeLookup()
		{
			InitializeComponent();

			this.label_Entertitle.Text = User.Current.UserType == UserType.None ? T.U(111) : T.U(110);
		}


		public void MakeVisible()
		{
			(this.Resources[T.U(112)] as Storyboard).Begin(this);
		}


		public void MakeInvisible()
		{
			(this.Resources[T.U(113)] as Storyboard).Begin(this);
		}


		void addButton_Click(object sender, RoutedEventArgs e)
		{
			// Hides the copy link so that it stays hidden until RetrieveResponse receives a new
			// result.
			this.linkLabel_CopyActivationInfo.Visibility = Visibility.Collapsed;
			Search();
		}

		void Search()
		{
			// Input containing the T.U(114) text is answered with a message only for users whose
			// type is not None; None-type users fall through to the lookup.
			if (this.entercodeTextBox.Text.Contains(T.U(114)) && (User.Current.UserType != UserType.None))
			{
				this.label_Result.Text = T.U(115) + this.entercodeTextBox.Text.Trim() + T.U(116);
			}
			else
			{
				// Whitespace-only input does nothing; otherwise both action controls stay disabled
				// until RetrieveResponse or CommandComplete re-enables them.
				if (this.entercodeTextBox.Text.Trim().Length > 0)
				{
					this.addButton.IsEnabled = false;
					this.linkLabelAssign.IsEnabled = false;

					this.label_Result.Text = T.U(117);
					this.serial = this.entercodeTextBox.Text.Trim();
					
					ThreadStart startPoint = new ThreadStart(SendToServer);
					// The delegate is passed as its own async state so that RetrieveResponse can
					// call EndInvoke on it.
					startPoint.BeginInvoke(new AsyncCallback(RetrieveResponse), startPoint);
				}
			}
		}


		void SendToServer()
		{
			// If the server is missing, not accessible or has no portal service, response keeps
			// whatever value it held before.
			if (OrbisServer.Current != null && OrbisServer.Current.OrbisServerIsAccessible && OrbisServer.Current.PortalService != null)
			{
				// Locking on the shared PortalService instance keeps calls through it from
				// overlapping with other code that locks the same object.
				lock (OrbisServer.Current.PortalService)
				{
					this.response = OrbisServer.Current.PortalService.ActivationCodeLookup(OrbisServer.Current.ServiceId, this.serial);
				}
			}
		}

		/// <summary>
		/// Applies five case-insensitive, single-line regex replacements in order: the first four
		/// delete their matches, the fifth substitutes T.U(122), and the result is trimmed.
		/// </summary>
		private static string CleanRegistrationText(string input)
		{
			var cleanText = Regex.Replace(input, T.U(118), "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			cleanText = Regex.Replace(cleanText, T.U(108), "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			cleanText = Regex.Replace(cleanText, T.U(119), "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			cleanText = Regex.Replace(cleanText, T.U(120), "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			cleanText = Regex.Replace(cleanText, T.U(121), T.U(122), RegexOptions.Singleline | RegexOptions.IgnoreCase);

			return cleanText.Trim();
		}


		private void RetrieveResponse(IAsyncResult aResult)
		{
			if (aResult.IsCompleted)
			{

				// The callback runs off the UI thread, so all control updates are posted to the
				// dispatcher.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				{
					// The response is wrapped between two fixed strings and loaded as XAML; the
					// resulting TextBlock replaces label_Result and becomes the scroll viewer's
					// content.
					string theText = T.U(107) + this.response + T.U(108);
					StringReader stringReader = new StringReader(theText);

					XmlTextReader xmlReader = new XmlTextReader(stringReader);
					this.label_Result = XamlReader.Load(xmlReader) as TextBlock;

					// The wrapped text, not the parsed element, is what gets cleaned for copying.
					this.copyResponse = CleanRegistrationText(theText);

					this.linkLabel_CopyActivationInfo.Visibility = Visibility.Visible;
					this.scrollViewer_Result.Content = this.label_Result;

					this.addButton.IsEnabled = true;
					this.linkLabelAssign.IsEnabled = true;

					this.ShowAssignmentActionLink();

					// EndInvoke completes the asynchronous call, and any exception it rethrows
					// from SendToServer is swallowed.
					try
					{
						((ThreadStart)aResult.AsyncState).EndInvoke(aResult);
					}
					catch
					{
			
					}
					
				}));
			}

		}

		void ShowAssignmentActionLink()
		{
			// The assign link appears only for None-type users, when the response contains neither
			// T.U(123) nor T.U(124) and the text box lacks T.U(114); every other case collapses
			// it.
			if (User.Current.UserType == UserType.None)
			{
				if (!this.response.Contains(T.U(123)) && !this.response.Contains(T.U(124)))
				{
					if (!this.entercodeTextBox.Text.Contains(T.U(114)))
					{
						this.linkLabelAssign.Visibility = Visibility.Visible;
					}
					else
						this.linkLabelAssign.Visibility = Visibility.Collapsed;
				}
				else
					this.linkLabelAssign.Visibility = Visibility.Collapsed;
			}
			else
				this.linkLabelAssign.Visibility = Visibility.Collapsed;
		}

		void entercodeTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return ||
					e.Key == Key.Return)
				Search();
		}

		void linkLabelAssign_Click(object sender, RoutedEventArgs e)
		{
			this.linkLabel_CopyActivationInfo.Visibility = Visibility.Collapsed;
			// Acts on serial from the last search rather than the current text box, so nothing
			// happens if no search has run yet.
			if (!string.IsNullOrEmpty(this.serial))
			{
				if (this.serial.Contains(T.U(114)))
				{
					System.Windows.Forms.MessageBox.Show(T.U(125),
					T.U(24),
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Information);
				}
				else
				{
					// The confirmation defaults to its second button, so pressing Enter answers
					// No.
					if (System.Windows.Forms.MessageBox.Show(T.U(126) + this.serial + T.U(127),
					T.U(24),
					System.Windows.Forms.MessageBoxButtons.YesNo,
					System.Windows.Forms.MessageBoxIcon.Question,
					System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
					{
						this.addButton.IsEnabled = false;
						this.linkLabelAssign.IsEnabled = false;
						AssignSerial();
					}
				}
			}
		}

		void AssignSerial()
		{
			Command c = new Command();
			c.CommandType = CommandType.AssignSerial;
			c.Priority = CommandPriority.CriticalActionByUser;
			c.Critical = true;
			// The parameter is read again from the text box, trimmed, not from serial.
			c.SetParamByName(T.U(128), this.entercodeTextBox.Text.Trim());
			DataClientQueue.Add(c, new CommandHandler(CommandComplete));

		}

		void CommandComplete(Command c)
		{
			// Only a Complete status posts work to the dispatcher; any other status leaves the
			// action controls as they are.
			if (c.Status == CommandStatus.Complete)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				{
					System.Windows.Forms.MessageBox.Show(c.GetParamByName(T.U(109)),
									T.U(24));
					this.addButton.IsEnabled = true;
					this.linkLabelAssign.IsEnabled = true;
					// Reruns the lookup for the same serial so that the displayed result reflects
					// the assignment.
					ThreadStart startPoint = new ThreadStart(SendToServer);
					startPoint.BeginInvoke(new AsyncCallback(RetrieveResponse), startPoint);
				}));
			}
		}

		private void linkLabel_CopyActivationInfo_Click(object sender, EventArgs e)
		{
			// Nothing is copied until a first result has been received.
			if ( !string.IsNullOrEmpty(this.copyResponse) )
				Clipboard.SetText(this.copyResponse);
		}
	}
}
