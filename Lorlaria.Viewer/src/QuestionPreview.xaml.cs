/*
 * Draws a question once into a frozen bitmap that serves as a static thumbnail. Render takes the
 * question from a QuestionReference or QuestionInstance data context and lays out an off-screen
 * QuestionRenderer at 400 pixels wide. It then draws that renderer into previewImage at 0.75
 * scale. A null data context clears the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Interaction logic for QuestionPreview.xaml
	/// </summary>
	public partial class QuestionPreview : UserControl
	{
		public QuestionPreview()
		{
			this.InitializeComponent();
		}

		public void Render()
		{
			if (this.DataContext != null)
			{
				// Once an image exists, later calls keep it even if the data context now holds
				// another question, until a call with a null data context clears it.
				if (previewImage.Source != null)
					return;
				QuestionBase question;
				if (this.DataContext is QuestionReference)
					question = ((QuestionReference)this.DataContext).Question;
				else if (this.DataContext is QuestionInstance)
					question = ((QuestionInstance)this.DataContext).Question;
				else
					return;

				// Only references show the correct answer; instances show the user's saved answer
				// instead.
				QuestionRenderer renderer = new QuestionRenderer { AllowRandomized = !Exam.Current.DebugMode, 
					ShowCorrectAnswer = this.DataContext is QuestionReference, 
					MinWidth = 400, MaxWidth = 400, MinHeight=0, MaxHeight= int.MaxValue,
					RenderTransform = new System.Windows.Media.ScaleTransform(0.75, 0.75), DataContext = question};
				if (this.DataContext is QuestionInstance)
					renderer.CurrentAnswer = ((QuestionInstance)this.DataContext).UserAnswer;

				// The renderer is never placed in a visual tree, so layout is run by hand before
				// drawing; measuring with unbounded height yields the full DesiredSize.Height.
				renderer.UpdateViewerLayout(400);
				renderer.Measure(new Size(400, int.MaxValue));
				renderer.Arrange(new Rect(0,0,400,int.MaxValue));

				// The 300-pixel width is 400 × 0.75, matching the scale transform; a desired
				// height of 600 gives 450 rows.
				RenderTargetBitmap bmp = new RenderTargetBitmap(300, (int)(renderer.DesiredSize.Height * 0.75), 96, 96, PixelFormats.Pbgra32);

				bmp.Render(renderer);
				bmp.Freeze();
				previewImage.Source = bmp;
			}
			else
				previewImage.Source = null;
		}
	}
}
