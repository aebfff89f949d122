/*
 * A window that shows one outline node as a resource button, with two note boxes: one keyed by the
 * outline file and one keyed by the node's href. When the server is reachable, each note is
 * requested with a queued low-priority GETNOTE command, and a callback fills its box later.
 * Otherwise the note is read from local storage straight away. The code enables each box only once
 * its load has finished. When the window closes, each enabled box is saved or deleted, both
 * locally and through queued commands.
 */
using System;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.Viewers;

namespace DalviLin.Courses
{
	public partial class NotesWindow: Window
	{

		private readonly string PageHref;
		private readonly string LinkHref;
		private readonly XmlNode CurrentNode;

		public NotesWindow(string outlineFile, XmlNode currentNode)
		{
			InitializeComponent();

			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);

			PageHref=outlineFile;
			CurrentNode=currentNode;
			var href=currentNode.Attributes["href"];
			// A node without an href attribute gives an empty LinkHref. LoadQuizNotes then skips
			// loading, so this code never enables LinkNoteBox, and the close handler leaves that
			// note alone.
			LinkHref=(href!=null)?href.Value:"";
			CurrentNode=currentNode;
			BuildResourceButtonContainer();
			LoadMyNotes();
			LoadQuizNotes();
		}

		private void BuildResourceButtonContainer()
		{
			ResourcePanel.Children.Clear();
			ResourceItemButton=new ResourceButton(CurrentNode);
			ResourceItemButton.HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch;
			ResourceItemButton.Margin=new System.Windows.Thickness(0,0,0,0);
			ResourceItemButton.VerticalAlignment=System.Windows.VerticalAlignment.Top;
			// NaN width and height let WPF size the button automatically within the panel.
			ResourceItemButton.Width=Double.NaN;
			ResourceItemButton.Height=Double.NaN;
			ResourceItemButton.Clickable=false;
			ResourcePanel.Children.Add(ResourceItemButton);
		}

		private void LoadMyNotes()
		{
			if(OrbisServer.Current.OrbisServerIsAccessible)
			{
				var loadCommand=new Command();
				loadCommand.CommandType=CommandType.GETNOTE;
				loadCommand.SetParamByName("userGuid",User.Current.ID.ToString());
				loadCommand.SetParamByName("href",PageHref);
				loadCommand.Priority=CommandPriority.LOW;

				// The queue calls CommandMyNotesUpdate with this command later; the box is enabled
				// there and not here.
				DataClientQueue.Add(loadCommand,CommandMyNotesUpdate);
			}
			else
			{
				var noteToLoad=Note.Load(User.Current,PageHref);
				if(noteToLoad!=null)
					PageNoteBox.Text=noteToLoad.NoteText;
				// The box is enabled even when no stored note exists, so a new note can be typed
				// and saved on close.
				PageNoteBox.IsEnabled=true;
			}
		}

		private void LoadQuizNotes()
		{
			if(LinkHref.Length>0)
			{
				if(OrbisServer.Current.OrbisServerIsAccessible)
				{
					var loadCommand=new Command();
					loadCommand.CommandType=CommandType.GETNOTE;
					loadCommand.SetParamByName("userGuid",User.Current.ID.ToString());
					loadCommand.SetParamByName("href",LinkHref);
					loadCommand.Priority=CommandPriority.LOW;

					DataClientQueue.Add(loadCommand,CommandQuizeNotesUpdate);
				}
				else
				{
					var noteToLoad=Note.Load(User.Current,LinkHref);
					if(noteToLoad!=null)
						LinkNoteBox.Text=noteToLoad.NoteText;
					LinkNoteBox.IsEnabled=true;
				}
			}
		}

		private void CommandMyNotesUpdate(Command cmd)
		{
			// For any other status the box is not enabled, so the close handler will neither save
			// nor delete this note.
			if(cmd.Status==CommandStatus.COMPLETE||cmd.Status==CommandStatus.COMPLETE_W_ERRORS)
			{
				// The callback may run on another thread, so the box is changed through the
				// window's Dispatcher, which runs the delegate on the UI thread.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				( ThreadStart )delegate
				{
					// Only the first returned object is used. An empty result still enables the
					// box, leaving it blank for a new note.
					if(cmd.Objects.Length>0)
					{
						var loadedMyNote=PortalObjectConverter.ToNote(cmd.Objects[0]);
						PageNoteBox.Text=loadedMyNote.NoteText;
					}

					PageNoteBox.IsEnabled=true;
				} );
			}
		}

		private void CommandQuizeNotesUpdate(Command cmd)
		{
			if(cmd.Status==CommandStatus.COMPLETE||cmd.Status==CommandStatus.COMPLETE_W_ERRORS)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				( ThreadStart )delegate
				{
					if(cmd.Objects.Length>0)
					{
						var loadedQuizNote=PortalObjectConverter.ToNote(cmd.Objects[0]);
						LinkNoteBox.Text=loadedQuizNote.NoteText;
					}

					LinkNoteBox.IsEnabled=true;
				} );
			}
		}

		private void btnClose_Click(object sender,System.Windows.RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog, which raises Closed and
			// runs the saving in Window_Closed.
			DialogResult=true;
		}

		private void lblClearMyNote_Click(object sender,EventArgs e)
		{
			// Only the box is emptied here; the stored note is deleted when the window closes.
			PageNoteBox.Text=string.Empty;
		}

		private void lblClearQuizNote_Click(object sender,EventArgs e)
		{
			LinkNoteBox.Text=string.Empty;
		}

		private void Window_Closed(object sender,EventArgs e)
		{
			Command myNote=new Command();
			myNote.Priority=CommandPriority.LOW;
			myNote.Critical=true;
			// A box that never loaded (still disabled) leaves its note as it is. Otherwise blank
			// or whitespace-only text deletes the note both locally and on the server, rather than
			// storing an empty note.
			if(!PageNoteBox.IsEnabled)
				myNote=null;
			else if(PageNoteBox.Text.Trim().Length==0)
			{
				myNote.CommandType=CommandType.DELETENOTE;
				myNote.SetParamByName("userGuid",User.Current.ID.ToString());
				myNote.SetParamByName("href",PageHref);
				// The local copy is removed at once, while the server delete waits in the queue.
				Note.Delete(User.Current,PageHref);
			}
			else
			{
				myNote.CommandType=CommandType.UPDATENOTE;
				var note=new Note();
				note.UserGuid=User.Current.ID;
				note.HRef=PageHref;
				// Surrounding whitespace is trimmed, so it is never stored locally or sent to the
				// server.
				note.NoteText=PageNoteBox.Text.Trim();
				note.Save();
				myNote.AddObject(PortalObjectConverter.ToPortalObject(note,new[] { "NoteText" }));
			}

			Command quizeNote=new Command();
			quizeNote.Priority=CommandPriority.LOW;
			quizeNote.Critical=true;
			if(!LinkNoteBox.IsEnabled)
				quizeNote=null;
			else if(LinkNoteBox.Text.Trim().Length==0)
			{
				quizeNote.CommandType=CommandType.DELETENOTE;
				quizeNote.SetParamByName("userGuid",User.Current.ID.ToString());
				quizeNote.SetParamByName("href",LinkHref);
				Note.Delete(User.Current,LinkHref);
			}
			else
			{
				quizeNote.CommandType=CommandType.UPDATENOTE;
				var note=new Note();
				note.UserGuid=User.Current.ID;
				note.HRef=LinkHref;
				note.NoteText=LinkNoteBox.Text.Trim();
				note.Save();
				quizeNote.AddObject(PortalObjectConverter.ToPortalObject(note,new[] { "NoteText" }));
			}

			// The commands left are queued in one call, whether each is an update or a delete.
			DataClientQueue.Add(Array.FindAll(new[] { myNote,quizeNote },c => c!=null));
		}
	}
}
