/*
 * Shows a question in a QuestionRenderer so it can be answered and scored without saving anything.
 * Every action rebuilds the renderer from one QuestionInstance. Submit stores the answer, scores
 * it and marks it final, so the rebuilt view is read-only and shows the explanation and the
 * comparison. Reset clears the answer and the final flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lorlaria.Data;
using Lorlaria.Viewer;

namespace Lorlaria.Creator
{
    public partial class QuestionPreviewWnd: Window
    {
        /// <summary>
        /// Keeps the answer, score and final flag across renderer rebuilds.
        /// </summary>
        readonly QuestionInstance Instance;
        QuestionRenderer Renderer;

        public QuestionPreviewWnd(QuestionBase question)
        {
            InitializeComponent();
			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, true, null, null, LogoImage);
			this.Instance = new QuestionInstance(question, null, 1f);

            InitializeRenderer();
        }

        void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        void OnSubmitButtonClick(object sender, RoutedEventArgs e)
        {
            Instance.UserAnswer = Renderer.CurrentAnswer;
            Instance.CalculateScore();
            Instance.Final = true;
            InitializeRenderer();
        }

        void InitializeRenderer()
        {
            Renderer = new QuestionRenderer() {
                Width = Double.NaN, Height = Double.NaN,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            // Properties are set between BeginUpdate and EndUpdate, with EndUpdate in finally so
            // it still runs if a setter throws.
            Renderer.BeginUpdate();
            try
            {
                Renderer.AllowRandomized = true;
                Renderer.DataContext = this.Instance.Question;
                Renderer.ReadOnly = this.Instance.Final;
                if (Instance.Final)
                {
                    Renderer.ShowExplanation = true;
                    Renderer.ShowComparison = true;
                }
                // Counted correct only when a score exists and is at least 1.0; a score of 0.5
                // shows as incorrect.
                Renderer.IsCorrect = Instance.Score != null && Instance.Score.Value >= 1.0;
            }
            finally
            {
                Renderer.EndUpdate();
            }
            // Set after EndUpdate, so a submitted answer reappears in the read-only view; after
            // Reset it is null.
            Renderer.CurrentAnswer = Instance.UserAnswer;
            ContentScroller.Content = Renderer;
        }

        void OnResetButtonClick(object sender, RoutedEventArgs e)
        {
            Instance.UserAnswer = null;
            Instance.Final = false;
            InitializeRenderer();
        }
	}
}
