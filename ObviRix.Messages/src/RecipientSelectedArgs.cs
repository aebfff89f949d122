/*
 * Holds the selected recipient as an untyped object, which callers read through Recipient.
 */
namespace ObviRix
{
    public class RecipientSelectedArgs
    {
        public RecipientSelectedArgs(object recipient)
        {
            this.RecipientValue = recipient;
        }

        public object Recipient { get { return this.RecipientValue; } }

        /// <summary>
        /// Code in this assembly can replace the value after construction.
        /// </summary>
        internal object RecipientValue;
    }
}
