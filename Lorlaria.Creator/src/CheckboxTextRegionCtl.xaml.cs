/*
 * Edits one choice of a question as a checkbox paired with a text-region editor. Title and Text
 * pass straight through to the inner text region, checking the box or editing the region raises
 * Edited, and the remove button raises Delete. GenerateElement and LoadElement convert between the
 * control and a TextChoiceElement, with the checkbox holding Selected and the region holding Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for CheckboxTextRegionCtl.xaml
    /// </summary>
    public partial class CheckboxTextRegionCtl : UserControl, IQuestionElementEditor
    {
        public CheckboxTextRegionCtl()
        {
            this.InitializeComponent();

        }

        public event EventHandler Edited;

        public event EventHandler Delete;

        public string Title
        {
            get
            {
                return TextRegion.Title;
            }
            set
            {
                TextRegion.Title = value;
            }
        }

        public bool Checked
        {
            get
            {
                // An indeterminate checkbox, where IsChecked is null, reads as unchecked.
                return ChoiceBox.IsChecked.HasValue && ChoiceBox.IsChecked.Value;
            }
            set
            {
                ChoiceBox.IsChecked = value;
            }
        }

        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            if (Edited != null)
                Edited(this, new EventArgs());
        }

        private void tRegion_Edited(object sender, EventArgs e)
        {
            if (Edited != null)
                Edited(this, new EventArgs());
        }

        private void btnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Delete != null)
                Delete(this, new EventArgs());
        }

        public Lorlaria.Data.ElementBase GenerateElement()
        {
            TextChoiceElement element = new TextChoiceElement();
            element.Selected = Checked;
            // The inner region must produce a TextElement or this cast throws, and only its Text
            // is copied onto the choice.
            element.Text = ((Data.TextElement)TextRegion.GenerateElement()).Text;

            return element;
        }

        public void LoadElement(Data.ElementBase element)
        {
            // The element must be a TextChoiceElement or this cast throws, and the same element is
            // then handed unchanged to the inner region.
            Checked = ((TextChoiceElement)element).Selected;

            TextRegion.LoadElement(element);
        }

        public string Text
        {
            get
            {
                return TextRegion.Text;
            }
            set
            {
                TextRegion.Text = value;
            }
        }
    }
}
