/*
 * Builds a printable exam results report from WPF elements created in code. Each element is laid
 * out at the printable width, rendered to a 300 DPI bitmap and added as an image element to the
 * base class's Builder. BuildReport emits, in order, the exam title, a header with date, time
 * spent, user name and time limit, a score graph against the passing score, a summary title,
 * per-objective scores grouped under their parent objectives, and a general score stored under
 * Guid.Empty. Every element goes through AddVisualElement, which relies on the element having been
 * measured and arranged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using DalviLin.Printing;
using System.Collections;
using Lorlaria.Data;
using Lorlaria.Viewer.T;
using DalviLin.Controls;

namespace Lorlaria.Viewer
{
	public class ExamReport : PrintReportBase
    {
        public ExamReport() {}

        /// <summary>
        /// Scales layout units to 300 DPI pixels; e.g. a 200-unit-wide element becomes a
        /// 625-pixel-wide bitmap.
        /// </summary>
        const float zoom = 3.125f; //300 DPI / 96 DPI

		/// <summary>
		/// reportData must be an ExamReportData, whose ObjectiveScoresHash maps objective IDs to
		/// Points.
		/// </summary>
		public override void BuildReport(object reportData, string title, Hashtable options)
        {
            base.BuildReport(reportData, title, options);
            Builder.Spacing = 0;
            ExamReportData data = (ExamReportData)reportData;
            System.Drawing.Rectangle marginBounds = Builder.Document.DefaultPageSettings.Bounds;

            // Printable width in page units; e.g. bounds 850 wide with 100 on each side gives 650.
            int width = marginBounds.Width - (Builder.Margins.Left + Builder.Margins.Right);

            // title
            TextBlock titleBlock = new TextBlock()
            {
				Text = Exam.Current.Title, Background = Brushes.White, Foreground = Brushes.Black, MinWidth = width, MaxWidth = width,
				TextAlignment = TextAlignment.Center, FontWeight = FontWeights.Bold, FontSize = 14, Margin = new System.Windows.Thickness(0, 0, 0, 10)
			};
            // Elements built in code are not in a visual tree, so Measure and Arrange must run
            // here to give them a DesiredSize and valid layout before rendering; the unbounded
            // height lets content take its natural height.
            titleBlock.Measure(new System.Windows.Size(width, int.MaxValue));
            titleBlock.Arrange(new Rect(0, 0, width, int.MaxValue));
            AddVisualElement(titleBlock);

            // header
            Grid headerElement = new Grid() {Background = Brushes.White, MinWidth = width, MaxWidth = width, Margin = new System.Windows.Thickness(0, 0, 0, 10)};
            // All four TextBlocks share the grid's single cell: alignment and the 16-unit top
            // margin place date top-left, time spent below it, user name top-right and time limit
            // below that.
            TextBlock tb = new TextBlock() { Text = ResourceText.ExamResultsPrintStudentDate + DateTime.Now.ToString(ResourceText.ExamResultsPrintDateFormat) };
            headerElement.Children.Add(tb);

            tb = new TextBlock() { Text = ResourceText.ExamResultsPrintStudentTime + Allador.Util.DataStrings.GetTimeSpanShortString(data.TimeSpent), Margin = new System.Windows.Thickness(0, 16, 0, 0) };
            headerElement.Children.Add(tb);

            tb = new TextBlock() { Text = ResourceText.ExamResultsPrintStudentName + DalviLin.Data.User.Current.DisplayName, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            headerElement.Children.Add(tb);

            tb = new TextBlock() { Text = ResourceText.ExamResultsPrintExamTimeLimit + data.TimeLimitString, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(0, 16, 0, 0) };
            headerElement.Children.Add(tb);

            headerElement.Measure(new System.Windows.Size(width, int.MaxValue));
            headerElement.Arrange(new Rect(0, 0, width, int.MaxValue));
            AddVisualElement(headerElement);

            // graph
            ExamScoreGraph scoreGraph = new ExamScoreGraph()
            {
                Background = Brushes.White,
                MinWidth = width,
                MaxWidth = width,
                MinHeight = 0,
                MaxHeight = int.MaxValue,
                PassingScore = Exam.Current.PassingScore, UserScore = data.UserScore,
				Margin = new System.Windows.Thickness(0, 0, 0, 10)
			};
            scoreGraph.Measure(new System.Windows.Size(width, int.MaxValue));
            scoreGraph.Arrange(new Rect(0, 0, width, int.MaxValue));
            // Called after Arrange, so the graph already has its final layout width when it is
            // rendered.
            scoreGraph.ResizeScoreBarsForPrinting();
            AddVisualElement(scoreGraph);

            // objective score header
            TextBlock objectiveScoreTitle = new TextBlock()
            {
				Text = ResourceText.ExamResultsPrintObjectiveScoreSummaryTitle, Background = Brushes.White, Foreground = Brushes.Black, MinWidth = width, MaxWidth = width,
				FontWeight = FontWeights.Bold, FontSize = 14, Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            objectiveScoreTitle.Measure(new System.Windows.Size(width, int.MaxValue));
            objectiveScoreTitle.Arrange(new Rect(0, 0, width, int.MaxValue));
            AddVisualElement(objectiveScoreTitle);

            // A parent objective is printed only if at least one child has possible points above
            // zero, so empty groups produce no header.
            foreach(Objective objective in Exam.Current.Objectives.Items)
            {
                bool hasScores = false;
                foreach (Objective child in objective.Items)
                {
                    // Hashtable returns null for a missing key, so children with no recorded score
                    // count as having none.
                    Points score = (Points)data.ObjectiveScoresHash[child.ID];
                    if (score != null && score.PossiblePoints > 0)
                    {
                        hasScores = true;
                        break;
                    }
                }

                if (hasScores)
                {
                    TextBlock objectiveHeader = new TextBlock() { Text = objective.Description, Background = Brushes.White };
                    objectiveHeader.Measure(new System.Windows.Size(width, int.MaxValue));
                    objectiveHeader.Arrange(new Rect(0, 0, width, int.MaxValue));
                    AddVisualElement(objectiveHeader);

                    foreach (Objective child in objective.Items)
                    {
                        Points score = (Points)data.ObjectiveScoresHash[child.ID];
                        // Same filter as the scan above: children without possible points are left
                        // out of the printout.
                        if (score == null || score.PossiblePoints == 0)
                            continue;

                        ObjectiveItemReport item = new ObjectiveItemReport() { Background = Brushes.White, MinWidth = width, MaxWidth = width, Objective = child.Description, Points = score.PointsEarned, PossiblePoints = score.PossiblePoints };
                        item.Measure(new System.Windows.Size(width, int.MaxValue));
                        item.Arrange(new Rect(0, 0, width, int.MaxValue));
                        AddVisualElement(item);
                    }
                }
            }

            // Points not tied to any objective are stored under Guid.Empty and printed last, with
            // extra vertical margin on the score text.
            Points generalScore = (Points)data.ObjectiveScoresHash[Guid.Empty];
            if (generalScore != null && generalScore.PossiblePoints > 0)
            {
                ObjectiveItemReport item = new ObjectiveItemReport() { 
					Background = Brushes.White, MinWidth = width, MaxWidth = width, 
					Objective = ResourceText.ExamResultsPrintObjectiveScoreGeneral,
					Points = generalScore.PointsEarned, 
					PossiblePoints = generalScore.PossiblePoints,
                    ScoreText = { Margin = new System.Windows.Thickness(0, 4, 0, 4) }
				};
                item.Measure(new System.Windows.Size(width, int.MaxValue));
                item.Arrange(new Rect(0, 0, width, int.MaxValue));
                AddVisualElement(item);
            }
        }

        /// <summary>
        /// Rasterises one laid-out element and appends it to Builder, keeping the page size in
        /// layout units while the bitmap carries the higher resolution.
        /// </summary>
        void AddVisualElement(UIElement element)
        {
            // Pixel size is DesiredSize times zoom, truncated; e.g. 200x50 units gives a 625x156
            // bitmap at 300 DPI.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)(element.DesiredSize.Width * zoom), (int)(element.DesiredSize.Height * zoom), 300.0, 300.0, PixelFormats.Pbgra32);
            rtb.Render(element);
            System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
            System.Drawing.Image image;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // The WPF bitmap is encoded as BMP into memory so System.Drawing can load it for
                // the print pipeline.
                encoder.Save(stream);
                stream.Position = 0;
                // Copying into a new Bitmap detaches the image from the stream, which an Image
                // loaded from a stream otherwise needs to keep open, so both can be disposed here.
                using (System.Drawing.Image source = System.Drawing.Image.FromStream(stream))
                    image = new System.Drawing.Bitmap(source);
            }

            // Passes the unscaled DesiredSize, so the 300 DPI bitmap prints at the element's
            // layout size.
            Builder.Elements.Add(new ImageElement(image, (int)element.DesiredSize.Width, (int)element.DesiredSize.Height));
        }
    }
}
