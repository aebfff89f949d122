/*
 * Edits one rich-text question element: a RichTextBox whose FlowDocument is saved to and loaded
 * from XAML text, an optional image placed on one side of the text, and a formatting toolbar that
 * fades in while the editor has focus, the mouse is over the control or the dock popup is open.
 * Incoming XAML is parsed as XML and checked element by element before XamlReader builds the
 * document. GenerateElement and LoadElement copy the text, dock side and image path between the
 * control and a Lorlaria.Data.TextElement, with image paths kept relative to the folder of
 * Exam.Current.Filename. User changes raise Edited, and layout passes shift dockPanel down when
 * the control's top is scrolled above an enclosing ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Allador.Util;
using DalviLin.Controls;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Lorlaria.Data;
using ColorDialog = System.Windows.Forms.ColorDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for TextRegionCtl.xaml
	/// </summary>
	public partial class TextRegionCtl : UserControl, IQuestionElementEditor
	{
		/// <summary>
		/// Set while LoadElement checks the dock radio button, so the Checked handlers return early
		/// instead of treating the change as a user edit.
		/// </summary>
		bool isLoading;
		/// <summary>
		/// Re-entrancy guard, because changing dockPanel's margin inside
		/// QuestionEditorLayoutUpdated starts another layout pass, which raises LayoutUpdated
		/// again.
		/// </summary>
		bool isLayoutUpdating;
		/// <summary>
		/// Relative image path as stored. LoadElement may set it before the image can be shown, and
		/// control_LayoutUpdated applies it later.
		/// </summary>
		string imageFile;
		public event EventHandler Edited;
		System.Windows.Controls.Dock imageDock = System.Windows.Controls.Dock.Bottom;

		public TextRegionCtl()
		{
			InitializeComponent();

			this.toolbarPanel.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Re-evaluates all three conditions on every focus or mouse event rather than trusting the
		/// event kind, so leaving with the mouse while the editor keeps focus still keeps the
		/// toolbar shown.
		/// </summary>
		private void ShowToolbar()
		{
			if (this.editor.IsFocused || this.IsMouseOver || this.dockPopup.IsOpen)
			{
				((Storyboard)(this.Resources["fadeInStoryboard"])).Begin(this);
				this.toolbarPanel.Visibility = Visibility.Visible;
			}
			else
			{
				((Storyboard)(this.Resources["fadeOutStoryboard"])).Begin(this);
				this.toolbarPanel.Visibility = Visibility.Hidden;
			}

			// Toolbar visibility is one of the conditions for offsetting dockPanel, so the offset
			// is recomputed after every change.
			this.QuestionEditorLayoutUpdated();
		}

		public string Title
		{
			get { return this.titleText.Text; }
			set { this.titleText.Text = value; }
		}

		public string Text
		{
			get
			{
				// XamlWriter output is decoded as UTF-8, and only the first Length bytes are used
				// because GetBuffer can return a larger, zero-padded array.
				using (MemoryStream resultStream = new MemoryStream())
				{
					XamlWriter.Save(editor.Document, resultStream);

					UTF8Encoding toText = new UTF8Encoding();
					byte[] binary = resultStream.GetBuffer();
					string result = toText.GetString(binary, 0, (int)resultStream.Length);
					// Any &#x9; character reference in the writer's output is turned back into a
					// literal tab.
					result = result.Replace("&#x9;", "\t");
					return result;
				}
			}
			set
			{
				// Null or empty text gives a new, empty FlowDocument.
				if (!string.IsNullOrEmpty(value))
				{
					UTF8Encoding toBinary = new UTF8Encoding();
					byte[] binary = toBinary.GetBytes(value);
					using (MemoryStream resultStream = new MemoryStream(binary))
					{
						// The check reads the stream to its end, so Position is reset to 0 before
						// XamlReader reads the same bytes. A failed check throws
						// XamlParseException and leaves the current document in place.
						CheckDocumentMarkup(resultStream);
						resultStream.Position = 0;
						editor.Document = (FlowDocument)XamlReader.Load(resultStream);
					}
				}
				else
					editor.Document = new FlowDocument();
			}
		}

		/// <summary>
		/// Accepts markup only if it is well-formed XML with no DTD and no processing instructions,
		/// and only if every element type and every property-element or attached-property owner
		/// type resolves in the WPF schema context to a type from the assemblies of FlowDocument,
		/// Brush or DependencyObject. Attributes may use only the Name, Key and Uid directives, and
		/// the only markup extension allowed is x:Null. Every rejection is thrown as
		/// XamlParseException, the same type XamlReader.Load throws, so callers catch one type.
		/// </summary>
		private static void CheckDocumentMarkup(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				// With no resolver, no external resource named in the markup is fetched while
				// parsing.
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(stream, settings))
					doc.Load(reader);
			}
			catch (XmlException ex)
			{
				throw new XamlParseException(ex.Message, ex);
			}

			if (doc.SelectSingleNode("//processing-instruction()") != null)
				throw new XamlParseException("Processing instructions are not supported in document content.");

			System.Xaml.XamlSchemaContext context = XamlReader.GetWpfSchemaContext();
			foreach (XmlElement element in doc.SelectNodes("//*"))
			{
				string name = element.LocalName;
				int dot = name.IndexOf('.');
				// A dotted name such as Paragraph.Inlines is a property element. Only its owner
				// type Paragraph is checked, and that owner need not be a content element or a
				// Freezable.
				if (dot >= 0)
					CheckMarkupType(context, element.NamespaceURI, name.Substring(0, dot), false);
				else
					CheckMarkupType(context, element.NamespaceURI, name, true);

				foreach (XmlAttribute attribute in element.Attributes)
				{
					string attrNs = attribute.NamespaceURI;
					// Namespace declarations and xml: attributes such as xml:space are skipped.
					if (attrNs == "http://www.w3.org/2000/xmlns/" || attrNs == "http://www.w3.org/XML/1998/namespace")
						continue;

					if (attrNs == System.Xaml.XamlLanguage.Xaml2006Namespace)
					{
						if (attribute.LocalName != "Name" && attribute.LocalName != "Key" && attribute.LocalName != "Uid")
							throw new XamlParseException("The directive '" + attribute.Name + "' is not supported in document content.");
					}
					else
					{
						// A dotted attribute such as Grid.Row is an attached property. When it has
						// no prefix, its owner type is resolved in the element's default
						// namespace. Plain unprefixed attributes are ordinary properties and pass,
						// while prefixed ones that are not dotted are rejected.
						int attrDot = attribute.LocalName.IndexOf('.');
						if (attrDot >= 0)
							CheckMarkupType(context, attrNs.Length > 0 ? attrNs : element.GetNamespaceOfPrefix(string.Empty),
								attribute.LocalName.Substring(0, attrDot), false);
						else if (attrNs.Length > 0)
							throw new XamlParseException("The attribute '" + attribute.Name + "' is not supported in document content.");
					}

					string value = attribute.Value;
					// A value starting with { is a markup extension unless it starts with the {}
					// escape. The trims let "{x:Null}" and "{ x:Null }" through, while "{Binding
					// Path=X}" throws.
					if (value.StartsWith("{") && !value.StartsWith("{}") &&
						value.Substring(1).TrimEnd('}', ' ').Trim() != "x:Null")
						throw new XamlParseException("Markup extensions are not supported in document content.");
				}
			}
		}

		/// <summary>
		/// Element names that create objects (isObject true) must also derive from
		/// FrameworkContentElement or Freezable, or be the Image control. Owner types of properties
		/// only need the assembly test. A name that doesn't resolve gives no underlying type and is
		/// rejected.
		/// </summary>
		private static void CheckMarkupType(System.Xaml.XamlSchemaContext context, string ns, string name, bool isObject)
		{
			System.Xaml.XamlType xamlType = context.GetXamlType(new System.Xaml.Schema.XamlTypeName(ns ?? string.Empty, name));
			Type type = (xamlType != null ? xamlType.UnderlyingType : null);
			bool allowed = type != null &&
				(type.Assembly == typeof(FlowDocument).Assembly || type.Assembly == typeof(Brush).Assembly || type.Assembly == typeof(DependencyObject).Assembly) &&
				(!isObject || typeof(FrameworkContentElement).IsAssignableFrom(type) || typeof(Freezable).IsAssignableFrom(type) ||
				type == typeof(System.Windows.Controls.Image));
			if (!allowed)
				throw new XamlParseException("The type '" + name + "' is not supported in document content.");
		}

		private void control_GotFocus(object sender, RoutedEventArgs e)
		{
			ShowToolbar();
		}

		private void control_LostFocus(object sender, RoutedEventArgs e)
		{
			ShowToolbar();
		}

		private void control_MouseEnter(object sender, MouseEventArgs e)
		{
			ShowToolbar();
		}

		private void control_MouseLeave(object sender, MouseEventArgs e)
		{
			ShowToolbar();
		}

		/// <summary>
		/// Keeps focus in the editor, so ShowToolbar keeps the toolbar shown and the commands act
		/// on the editor's selection.
		/// </summary>
		private void toolbar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.editor.Focus();
		}

		private void boldButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			EditingCommands.ToggleBold.Execute(null, this.editor);
		}

		private void italicButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			EditingCommands.ToggleItalic.Execute(null, this.editor);
		}

		private void underlineButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			EditingCommands.ToggleUnderline.Execute(null, this.editor);
		}

		private void listBulletedButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			EditingCommands.ToggleBullets.Execute(null, this.editor);
		}

		private void colorButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			using (ColorDialog myColorDialog = new ColorDialog())
			{
				if (myColorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					this.editor.Selection.ApplyPropertyValue(
						System.Windows.Documents.TextElement.ForegroundProperty,
						new SolidColorBrush(Color.FromRgb(
							myColorDialog.Color.R,
							myColorDialog.Color.G,
							myColorDialog.Color.B)));
			}

			this.editor.Focus();
		}

		/// <summary>
		/// Grows the selection's font size by 2, but only from sizes below 34: 32 becomes 34, and
		/// 34 stays. A selection with mixed sizes returns a value that isn't a double, so the cast
		/// throws and 14 is used, giving 16.
		/// </summary>
		private void plusButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			double curSize;
			try
			{
				curSize = (double)this.editor.Selection.GetPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty);
			}
			catch { curSize = 14; }

			if (curSize < 34.0)
			{
				curSize += 2;
				this.editor.Selection.ApplyPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty, curSize);
			}
		}

		/// <summary>
		/// Shrinks only sizes above 10: 12 becomes 10, and 10 stays. Mixed sizes fall back to 12,
		/// giving 10.
		/// </summary>
		private void minusButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			double curSize;
			try
			{
				curSize = (double)this.editor.Selection.GetPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty);
			}
			catch { curSize = 12; }

			if (curSize > 10.0)
			{
				curSize -= 2;
				this.editor.Selection.ApplyPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty, curSize);
			}
		}

		private void alignLeftButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.editor.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
		}

		private void alignCenterButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.editor.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Center);
		}

		private void alignRightButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.editor.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Right);
		}

		private void alignJustifiedButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.editor.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Justify);
		}

		/// <summary>
		/// Builds a new data element from the current state. Reading Text serializes the document
		/// again on each call.
		/// </summary>
		public ElementBase GenerateElement()
		{
			Lorlaria.Data.TextElement element = new Lorlaria.Data.TextElement();
			element.Text = this.Text;
			element.ImageDock = this.ImageDock;
			element.ImageFilename = this.ImageFilename;
			return element;
		}

		/// <summary>
		/// Sets the document first, then the dock field directly, which skips relayout. The
		/// matching radio is checked with isLoading set, and only the image path is stored, because
		/// the image is loaded later by control_LayoutUpdated once contentPanel has a width. If the
		/// element is not a Lorlaria.Data.TextElement, the cast throws.
		/// </summary>
		public void LoadElement(ElementBase element)
		{
			this.Text = ((Lorlaria.Data.TextElement)element).Text;
			this.imageDock = ((Lorlaria.Data.TextElement)element).ImageDock;
			this.isLoading = true;
			try
			{
				switch (this.imageDock)
				{
					case System.Windows.Controls.Dock.Left:
						this.leftRadio.IsChecked = true;
						break;
					case System.Windows.Controls.Dock.Top:
						this.topRadio.IsChecked = true;
						break;
					case System.Windows.Controls.Dock.Right:
						this.rightRadio.IsChecked = true;
						break;
					case System.Windows.Controls.Dock.Bottom:
						this.bottomRadio.IsChecked = true;
						break;
				}
			}
			finally
			{
				this.isLoading = false;
			}
			this.imageFile = ((Lorlaria.Data.TextElement)element).ImageFilename;
		}

		/// <summary>
		/// Deferred image load: while the image is collapsed, a path is stored and contentPanel has
		/// a non-zero width, the setter runs so left and right docking can use half the panel
		/// width. If the file doesn't exist, the setter clears imageFile, which ends the retries.
		/// </summary>
		private void control_LayoutUpdated(object sender, EventArgs e)
		{
			QuestionEditorLayoutUpdated();
			if (image.Visibility == Visibility.Collapsed && !string.IsNullOrEmpty(this.imageFile) &&
				this.contentPanel.ActualWidth > 0.0)
				this.ImageFilename = this.imageFile;
		}

		/// <summary>
		/// When the toolbar shows and the control's top is above the top of the nearest
		/// ScrollViewer ancestor, dockPanel is pushed down by the hidden amount and the title is
		/// collapsed. The push is clamped between 0 and ActualHeight minus dockPanel's height minus
		/// 10. For example, with ActualHeight 200 and dockPanel 40, a 50 px overlap gives a margin
		/// of 50, while a 180 px overlap is clamped to 150.
		/// </summary>
		private void QuestionEditorLayoutUpdated()
		{
			if (this.isLayoutUpdating) return;
			if (this.IsVisible)
			{
				this.isLayoutUpdating = true;

				try
				{
					FrameworkElement parent = (FrameworkElement)this.Parent;
					while (parent != null && !(parent is ScrollViewer))
					{
						parent = (FrameworkElement)parent.Parent;
					}

					if (parent != null)
					{
						double thisPosition = this.PointToScreen(new Point(0.0, 0.0)).Y;
						double parentPosition = parent.PointToScreen(new Point(0.0, 0.0)).Y;

						double delta = thisPosition - parentPosition;
						if (delta < 0.0 && this.toolbarPanel.IsVisible)
						{
							double topMargin = Math.Abs(delta);
							if (topMargin > this.ActualHeight - this.dockPanel.ActualHeight - 10)
								topMargin = this.ActualHeight - this.dockPanel.ActualHeight - 10;
							if (topMargin < 0.0)
								topMargin = 0;

							// The margin is only assigned when it differs, so an unchanged offset
							// doesn't start another layout pass.
							if (this.dockPanel.Margin.Top != topMargin)
								this.dockPanel.Margin = new Thickness(0.0, topMargin, 0.0, 0.0);

							this.titleText.Visibility = Visibility.Collapsed;
						}
						else
						{
							if (this.dockPanel.Margin.Top != 0.0)
								this.dockPanel.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);

							this.titleText.Visibility = Visibility.Visible;
						}
					}
				}
				finally { this.isLayoutUpdating = false; }
			}
		}

		/// <summary>
		/// Converts the document to HTML with the HTML wrapper tags stripped for the edit window.
		/// On OK, the edited HTML is converted back and assigned through Text, so it goes through
		/// the markup check.
		/// </summary>
		private void htmlButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			HtmlEditWnd wnd = new HtmlEditWnd();
			string html = HTMLConverter.HtmlFromXamlConverter.ConvertXamlToHtml(this.Text);

			html = html.Replace("<HTML>", "");
			html = html.Replace("</HTML>", "");

			wnd.HTML = html;

			bool? result = wnd.ShowDialog();
			if (result.HasValue && result.Value)
				this.Text = HTMLConverter.HtmlToXamlConverter.ConvertHtmlToXaml(wnd.HTML, true);
		}

		private void imageNewButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Multiselect = false;

				dlg.Title = "Create Image...";
				dlg.Filter = "Image Files (*.jpg, *.jpeg, *.png, *.bmp, *.gif)|*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF";

				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					if (string.Compare(Path.GetExtension(dlg.FileName), ".jpg", true) != 0 &&
						string.Compare(Path.GetExtension(dlg.FileName), ".jpeg", true) != 0)
					{
						MessageBox.Show("This file type is not a valid image.", "Lorlaria", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

					// The file is stored relative to the exam file's folder. If
					// Paths.ExtractRelativePath returns a rooted path, the selection is refused.
					string relativePath = Paths.ExtractRelativePath(Path.GetDirectoryName(Exam.Current.Filename), dlg.FileName);
					if (Path.IsPathRooted(relativePath))
					{
						MessageBox.Show("You must select an image in the same directory or an ancestor directory of the test file.", "Lorlaria", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return;
					}

					this.ImageFilename = relativePath;

					if (this.Edited != null) this.Edited(this, new EventArgs());

					this.editor.Focus();
				}
			}
		}

		/// <summary>
		/// Takes a path relative to the folder of Exam.Current.Filename. If the combined file
		/// exists, it is loaded, placed by ImageDock and shown. Otherwise, including for null or
		/// empty input, the stored path becomes empty and the image is collapsed. The clear link is
		/// shown only while a path is stored.
		/// </summary>
		public string ImageFilename
		{
			get { return this.imageFile; }
			set
			{
				bool foundImage = !string.IsNullOrEmpty(value);
				string abImageFilename = String.Empty;
				if (foundImage)
				{
					abImageFilename = Path.Combine(Path.GetDirectoryName(Exam.Current.Filename), value);
					foundImage = File.Exists(abImageFilename);
				}

				if (foundImage)
				{
					this.imageFile = value;
					BitmapImage bi = new BitmapImage(new Uri("file:///" + abImageFilename));
					this.image.Source = bi;
					this.image.ToolTip = abImageFilename;

					// Placement runs after Source is set, because it reads the bitmap's PixelWidth
					// to set MaxWidth.
					this.OnImageDockChanged();

					this.image.Visibility = Visibility.Visible;
				}
				else
				{
					this.imageFile = string.Empty;
					this.image.Source = null;
					this.image.ToolTip = null;

					this.image.Visibility = Visibility.Collapsed;
				}

				this.clearImageLink.Visibility = (!string.IsNullOrEmpty(this.imageFile) ? Visibility.Visible : Visibility.Collapsed);
			}
		}

		public System.Windows.Controls.Dock ImageDock
		{
			get { return this.imageDock; }
			set
			{
				this.imageDock = value;
				this.OnImageDockChanged();
			}
		}

		/// <summary>
		/// Moves the image to the front or end of contentPanel, sets the orientation and leaves a 4
		/// px gap toward the text. Top and bottom limit the image to its pixel width. Left and
		/// right limit it to the smaller of its pixel width and half the panel width, and give the
		/// editor the remaining width minus the gap as MinWidth. For example, a 600 px panel and a
		/// 400 px image give MaxWidth 300 and an editor MinWidth of 296.
		/// </summary>
		private void OnImageDockChanged()
		{
			switch (ImageDock)
			{
				case System.Windows.Controls.Dock.Top:
					this.contentPanel.Orientation = Orientation.Vertical;
					// The image is removed before it is inserted, since a child can appear in
					// Children only once.
					this.contentPanel.Children.Remove(this.image);
					this.contentPanel.Children.Insert(0, this.image);

					this.image.Margin = new Thickness(0.0, 0.0, 0.0, 4.0);
					if (this.image.Source != null)
						this.image.MaxWidth = ((BitmapImage)this.image.Source).PixelWidth;
					break;
				case System.Windows.Controls.Dock.Bottom:
					this.contentPanel.Orientation = Orientation.Vertical;
					this.contentPanel.Children.Remove(this.image);
					this.contentPanel.Children.Add(this.image);

					this.image.Margin = new Thickness(0.0, 4.0, 0.0, 0.0);
					if (this.image.Source != null)
						this.image.MaxWidth = ((BitmapImage)this.image.Source).PixelWidth;
					break;
				case System.Windows.Controls.Dock.Left:
					this.contentPanel.Orientation = Orientation.Horizontal;
					this.contentPanel.Children.Remove(this.image);
					this.contentPanel.Children.Insert(0, this.image);

					this.image.Margin = new Thickness(0.0, 0.0, 4.0, 0.0);
					this.image.MaxWidth = (this.image.Source != null && ((BitmapImage)this.image.Source).PixelWidth < this.contentPanel.ActualWidth * 0.5 ?
						((BitmapImage)this.image.Source).PixelWidth : this.contentPanel.ActualWidth * 0.5);

					double minTextHeight = this.contentPanel.ActualWidth - this.image.MaxWidth - 4;
					if (minTextHeight < 0) minTextHeight = 0;
					this.editor.MinWidth = minTextHeight;
					break;
				case System.Windows.Controls.Dock.Right:
					this.contentPanel.Orientation = Orientation.Horizontal;
					this.contentPanel.Children.Remove(this.image);
					this.contentPanel.Children.Add(this.image);

					this.image.Margin = new Thickness(4.0, 0.0, 0.0, 0.0);
					this.image.MaxWidth = (this.image.Source != null && ((BitmapImage)this.image.Source).PixelWidth < this.contentPanel.ActualWidth * 0.5 ?
						((BitmapImage)this.image.Source).PixelWidth : this.contentPanel.ActualWidth * 0.5);
					
					double minTextHeightRight = this.contentPanel.ActualWidth - this.image.MaxWidth - 4;
					if (minTextHeightRight < 0) minTextHeightRight = 0;
					this.editor.MinWidth = minTextHeightRight;
					break;
			}
		}

		private void imageArrangeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// While the popup is open, ShowToolbar keeps the toolbar visible.
			this.dockPopup.IsOpen = true;
		}

		/// <summary>
		/// Shared by the four dock radio handlers and skipped during LoadElement. It applies the
		/// side, raises Edited, then closes the popup and returns focus to the editor.
		/// </summary>
		private void imageDock_Checked(System.Windows.Controls.Dock dock)
		{
			if (this.isLoading) return;
			this.ImageDock = dock;

			if (this.Edited != null) this.Edited(this, new EventArgs());
			if (this.dockPopup.IsOpen)
			{
				this.dockPopup.IsOpen = false;
				this.editor.Focus();
			}
		}

		private void imageDockTop_Checked(object sender, RoutedEventArgs e)
		{
			this.imageDock_Checked(System.Windows.Controls.Dock.Top);
		}

		private void imageDockBottom_Checked(object sender, RoutedEventArgs e)
		{
			this.imageDock_Checked(System.Windows.Controls.Dock.Bottom);
		}

		private void imageDockLeft_Checked(object sender, RoutedEventArgs e)
		{
			this.imageDock_Checked(System.Windows.Controls.Dock.Left);
		}

		private void imageDockRight_Checked(object sender, RoutedEventArgs e)
		{
			this.imageDock_Checked(System.Windows.Controls.Dock.Right);
		}

		private void imageRemoveButton_Click(object sender, EventArgs e)
		{
			// An empty path takes the setter's not-found branch, which clears and collapses the
			// image.
			this.ImageFilename = string.Empty;
			if (this.Edited != null) this.Edited(this, new EventArgs());
			if (this.dockPopup.IsOpen)
			{
				this.dockPopup.IsOpen = false;
				this.editor.Focus();
			}
		}

		public void DoFocus()
		{
			this.editor.Focus();
		}

		private void fontButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			FontFamily currFont = this.editor.Selection.GetPropertyValue(FlowDocument.FontFamilyProperty) as FontFamily;
			FontSelectWnd dialog = new FontSelectWnd();
			if (currFont != null)
				dialog.Font = currFont.Source;
			bool? result = dialog.ShowDialog();
			this.editor.Focus();
			if (result.HasValue && result.Value)
				editor.Selection.ApplyPropertyValue(FlowDocument.FontFamilyProperty, new FontFamily(dialog.Font));
		}

		private void textbox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.Edited != null) this.Edited(this, new EventArgs());
		}
	}
}
