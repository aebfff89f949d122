/*
 * A WPF window for composing a message, prefilled by its constructors as a reply, a forward or
 * with default recipients. Every recipient goes through Add, which skips duplicates and hides the
 * selector, and Update keeps the Send and Remove buttons in step with the recipients, body and
 * selection. On send, ExploreGroup flattens NamedCollection groups into PortalObjects keyed by ID,
 * so a member reached twice is sent once; then Message.SendMessage is called and the window
 * closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

namespace ObviRix
{
    /// <summary>
    /// Interaction logic for SendMessage.xaml
    /// </summary>
    public partial class SendMessage : Window
    {
        public SendMessage()
        {
            this.InitializeComponent();
            DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 26, false, null, null, WindowIcon);
        }

        public enum Mode { Reply, Forward }

        /// <summary>
        /// Chains to this() so the controls exist before they are filled. The prefix test ignores
        /// case: "RE: Hi" stays as is, while "Hi" becomes "Re: Hi". Forward adds no recipient.
        /// </summary>
        public SendMessage(Message originalMessage, Mode mode)
            : this()
        {
            if (mode == Mode.Reply)
            {
                Add(originalMessage.FromUser);
                SubjectTextBox.Text = (originalMessage.Subject.ToLower().StartsWith("re: "))
                    ? originalMessage.Subject
                    : "Re: " + originalMessage.Subject;
            }
            else if (mode == Mode.Forward)
                SubjectTextBox.Text = (originalMessage.Subject.ToLower().StartsWith("fw: "))
                    ? originalMessage.Subject
                    : "Fw: " + originalMessage.Subject;

            // Two line breaks leave room above the quoted text. Send trims them off if nothing is
            // typed before the quote.
            BodyTextBox.Text = "\r\n\r\n" + originalMessage.Text;
            BodyTextBox.Focus();
        }

        public SendMessage(object defaultRecipient)
            : this()
        {
            Add(defaultRecipient);
        }

        public SendMessage(object[] defaultRecipients)
            : this()
        {
            foreach (object recipient in defaultRecipients)
                Add(recipient);
        }

        /// <summary>
        /// Admins get one user from a static method looked up by name through reflection, and
        /// nothing is added when it returns null. Other users get the recipient selector.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (User.Current.UserType == UserType.Admin)
            {
                // Resolves the type by name at runtime.
                Type gUserType = Type.GetType("DalviLin.Data.User, DalviLin.Data");
                MethodInfo miGetCurrentUser =
                    gUserType.GetMethod("GetCurrentUserNotfitication", BindingFlags.Public | BindingFlags.Static);
                User gUser = miGetCurrentUser.Invoke(null, null) as User;

                if (gUser != null)
                    Add(gUser);
            }
            else
                RecipientSelector.Visibility = Visibility.Visible;
        }

        private void selectRecipient_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The recipient list is locked while the selector is shown, and unlocked when Add
            // collapses it.
            this.RecipientPanel.IsEnabled = !(bool)e.NewValue;
        }

        private void Cancel_Click(object Sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void selectRecipient_RecipientSelected(object sender, RecipientSelectedArgs args)
        {
            Add(args.Recipient);
        }

        /// <summary>
        /// Duplicates are found with the items' own equality. The selector is collapsed even when
        /// the item was already present.
        /// </summary>
        private void Add(object item)
        {
            if (!this.RecipientsListBox.Items.Contains(item))
            {
                this.RecipientsListBox.Items.Add(item);
                Update();
            }

            this.RecipientSelector.Visibility = Visibility.Collapsed;
        }

        private void Remove_Click(object Sender, RoutedEventArgs e)
        {
            if (this.RecipientsListBox.SelectedItems.Count > 0)
            {
                // The selection is copied first, because removing items changes SelectedItems
                // while it is being enumerated.
                object[] selectedItems = new object[RecipientsListBox.SelectedItems.Count];
                this.RecipientsListBox.SelectedItems.CopyTo(selectedItems, 0);

                foreach (object selectedItem in selectedItems)
                    this.RecipientsListBox.Items.Remove(selectedItem);

                Update();
            }
        }

        private void Update()
        {
            // The body length is checked untrimmed, so text made only of whitespace still enables
            // Send.
            this.SendButton.IsEnabled = RecipientsListBox.Items.Count > 0 && BodyTextBox.Text.Length > 0;
            this.RemoveRecipientButton.IsEnabled = RecipientsListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Recurses through nested groups to any depth. Leaves are keyed by ID, so a second object
        /// with the same ID replaces the first.
        /// </summary>
        private static void ExploreGroup(Hashtable hash, object original)
        {
            if (original is NamedCollection)
                foreach (object item in ((NamedCollection)original).Collection)
                    ExploreGroup(hash, item);
            else
            {
                PortalObject item = PortalObjectConverter.ToPortalObject(original, null);
                hash[item.ID] = item;
            }
        }
        
        private void Send_Click(object Sender, RoutedEventArgs e)
        {
            Hashtable hash = new Hashtable();

            foreach (object recipient in RecipientsListBox.Items)
                ExploreGroup(hash, recipient);

            PortalObject[] recipients = new PortalObject[hash.Count];
            hash.Values.CopyTo(recipients, 0);

            // Subject and body are trimmed before sending. Recipients are the distinct IDs
            // gathered above.
            Message.SendMessage(SubjectTextBox.Text.Trim(), BodyTextBox.Text.Trim(), recipients);

            Close();
        }

        private void Recipients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Update();
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }
    }
}
