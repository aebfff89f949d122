using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Lorlaria.Data;
using DalviLin.Printing;

namespace Lorlaria.Viewer
{
    public class QuestionsReport: PrintReportBase
    {
        internal int ProgressPercent;
        public int Progress { get { return ProgressPercent; } }
        internal int ContentWidth;
        internal bool ShowExplanations;
        public QuestionsReport()
            : base()
        {
        }

        public override void BuildReport(object reportData, string title, Hashtable options)
        {
            ProgressPercent = 0;
            base.BuildReport(reportData, title, options);

            //spacing between each report element
            Builder.Spacing = 10;

            //action to be executed after each question is printed
            ThreadStart progressChanged = (ThreadStart)options[global::T.U(20)];
            //if should render explantion and references after each question
            ShowExplanations = (bool)options[global::T.U(19)];

            //page printable width
            System.Drawing.Rectangle rect = Builder.Document.DefaultPageSettings.Bounds;
            ContentWidth = rect.Width - (Builder.Margins.Left + Builder.Margins.Right);

            ICollection<QuestionInstance> questions = (ICollection<QuestionInstance>)reportData;

            int questionNumber = 0;

            foreach (QuestionInstance instance in questions)
            {
                questionNumber++;

                //header above each question
                System.Windows.Controls.TextBlock header = new System.Windows.Controls.TextBlock()
                {
                    Text = (questions.Count <= 1) ?
                        string.Format(global::T.U(97), System.IO.Path.GetFileName(Lorlaria.Data.Exam.GetPathFromDB( instance.Question.Database)), instance.Question.Name) :
                        string.Format(global::T.U(98), questionNumber, questions.Count, System.IO.Path.GetFileName(Lorlaria.Data.Exam.GetPathFromDB(instance.Question.Database)), instance.Question.Name),
                    Width = double.NaN,
                    Height = double.NaN,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Padding = new Thickness(5, 0, 0, 0),
                    FontWeight = FontWeights.Bold
                };

                //render question
                QuestionRenderer questionRenderer = new QuestionRenderer()
                {
                    AllowRandomized = !Exam.Current.DebugMode,
                    ShowCorrectAnswer = ShowExplanations,
                    MinWidth = ContentWidth - 8,
                    MaxWidth = ContentWidth - 8,
                    MinHeight = 0,
                    MaxHeight = int.MaxValue,
                    DataContext = instance.Question
                };
                //render before measuring/arranging to fit at the printable page
                questionRenderer.UpdateViewerLayout(ContentWidth);


                //add report elements
                //1. header
                StackPanel container = new StackPanel();
                container.Children.Add(header);
                container.Children.Add(questionRenderer);
                AddElement(container, ContentWidth);

                //add explanation and references
                if (ShowExplanations)
                {
                    if (!Exam.IsEmptyFlowDocument(instance.Question.Explanation))
                        AddElement(ContentWidth, 0, global::T.U(90), instance.Question.Explanation);

                    //add objective description
                    if (instance.Question.ObjectiveId != Guid.Empty)
                    {
                        Objective objective = Exam.Current.Objectives
                            .LoadObjective(instance.Question.ObjectiveId);
                        if (objective != null)
                            AddElement(ContentWidth, 5, global::T.U(91), string.Format(global::T.U(92), objective.Description));
                    }

                    if (!Exam.Current.HideReferences && !Exam.IsEmptyFlowDocument(instance.Question.References))
                        AddElement(ContentWidth, 5, global::T.U(93), instance.Question.References, string.Format(global::T.U(94), System.IO.Path.GetFileName(Lorlaria.Data.Exam.GetPathFromDB(instance.Question.Database)), instance.Question.Name));
                }

                //a horizontal line
                if (questionNumber < questions.Count)
                {
                    //horizontal gray separator element
                    Border separator = new Border()
                    {
                        MinWidth = ContentWidth - 8,
                        MaxWidth = ContentWidth - 8,
                        Height = 2,
                        Background = new SolidColorBrush(Color.FromRgb(130, 130, 130))
                    };

                    AddElement(separator, ContentWidth);
                }

                //update progress
                ProgressPercent = Convert.ToInt32(
                    Convert.ToDouble(questionNumber) / Convert.ToDouble(questions.Count) * 100);
                if (progressChanged != null)
                    progressChanged();
            }

            ProgressPercent = 100;
            //if there are no question, progress is the same, so progressChanged will never been called
            if (progressChanged != null)
                progressChanged();
        }

        private void AddElement(int width, int topMargin, string title, string xml)
        {
            AddElement(width, topMargin, title, xml, null);
        }

        private void AddElement(int width, int topMargin, string title, string xml, string footer)
        {
            //parse xml
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);

            //create rich textboxes individually to prevent exception 
            //when a long sub-element doesn't fit to printable area
            foreach (XmlNode sub in document.DocumentElement.ChildNodes)
            {
                if (sub.Name == global::T.U(99))
                {
                    int paragraph = 0;
                    foreach (XmlNode node in sub.ChildNodes)
                    {
                        //include paragraph number in the beginning of a paragraph
                        if (sub.Attributes[global::T.U(100)] != null && sub.Attributes[global::T.U(100)].Value == global::T.U(101))
                        {
                            paragraph++;

                            string text = node.InnerXml;
                            int startingTagPos = text.IndexOf(global::T.U(102));
                            text = text.Insert(startingTagPos + 1, paragraph + global::T.U(103));

                            //recreate the paragraph again
                            AddElement(title, width, topMargin, text, footer);
                        }
                        else
                        {
                            //recursivaley called so that the paragraph is recreated anyway, 
                            //since it may contain other paragraphs. the reason for this is that
                            //numerios paragraphs cannot be part of a sigle node of paragraphs
                            string xmlToInclude = string.Format(global::T.U(104),
                                (sub.Attributes[global::T.U(100)] != null) ? sub.Attributes[global::T.U(100)].Value : global::T.U(105), node.OuterXml);

                            AddElement(title, width, topMargin, xmlToInclude, footer);
                        }
                        title = null;
                        footer = null;
                    }
                }
                else
                {
                    AddElement(title, width, topMargin, sub.OuterXml, footer);
                }
                title = null;
                footer = null;
            }
        }


        private void AddElement(string title, int width, int topMargin, string xml, string footer)
        {
            //creates a title above rich text element. its title equal to null or empty, it doesn'r create the title element
            System.Windows.Controls.TextBlock titleElement = null;
            if (!string.IsNullOrEmpty(title))
            {
                titleElement = new System.Windows.Controls.TextBlock()
                {
                    Text = title,
                    FontSize = 16,
                    MinWidth = width - (8),
                    MaxWidth = width - (8),
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, topMargin, 0, 5)
                };
            }

            //creates rich text element with xml
            FlowDocument document;
            RichTextBox rtb = new RichTextBox()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                MinWidth = width - (8),
                MaxWidth = width - (8),
                Height = double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                IsReadOnly = true,
                Style = (Style)System.Windows.Application.Current.Resources["DocumentBoxStyle"]
            };

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(
                global::T.U(106) + xml +
                global::T.U(107));
            using (MemoryStream stream = new MemoryStream(bytes))
                document = (FlowDocument)XamlReader.Load(stream);
            rtb.Document = document;

            //creates a footer below rich text element. its footer equal to null or empty, it doesn'r create the title element
            System.Windows.Controls.TextBlock footerElement = null;
            if (!string.IsNullOrEmpty(footer))
            {
                footerElement = new System.Windows.Controls.TextBlock()
                {
                    Text = footer,
                    Foreground = Brushes.DarkGray,
                    Padding = new Thickness(8, 10, 0, 0)
                };
            }

            //composes a single element to include title, rich text and footer, and adds it to the report 
            if (titleElement != null || footerElement != null)
            {
                StackPanel composition = new StackPanel();
                if (titleElement != null) composition.Children.Add(titleElement);
                composition.Children.Add(rtb);
                if (footerElement != null) composition.Children.Add(footerElement);

                AddElement(composition, width);
            } //or just add rich text element as a single element to the report
            else
            {
                AddElement(rtb, width);
            }
        }

        private void AddElement(UIElement el, double width)
        {
            //convert the element to image brush before adding it to the report, 
            //it prevents element such as button, etc to offer problems
            ImageElement ie = ConvertToImage(el, width);
            base.Builder.Elements.Add(ie);
        }

        private static ImageElement ConvertToImage(UIElement el, double width)
        {
            if (!(el is Border))
            {
                el = new Border()
                {
                    Background = Brushes.White,
                    MinWidth = width,
                    MaxWidth = width,
                    Child = el
                };
            }

            //renders a high resolution image
            el.Measure(new Size(width, int.MaxValue));
            el.Arrange(new Rect(0, 0, width, int.MaxValue));

            //renders the element
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                (int)(el.DesiredSize.Width * 3.125), (int)(el.DesiredSize.Height * 3.125),
                300, 300,
                PixelFormats.Pbgra32);
            renderBitmap.Render(el);

            //optimazes and compresses the image before including it, 
            //it prevents too big images that increases 
            //print time and decreases print quality 
            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            System.Drawing.Image img;
            //the stream stays open for the lifetime of the image created from it
            MemoryStream memoryStream = new MemoryStream();
            {
                jpgEncoder.Save(memoryStream);
                memoryStream.Position = 0;
                img = System.Drawing.Image.FromStream(memoryStream);
            }

            return new ImageElement(img, (int)el.DesiredSize.Width, (int)el.DesiredSize.Height);
        }
    }
}
