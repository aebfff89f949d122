namespace Allador.Util
{
    public delegate void ActionHandler( object sender, ActionArgs e );

    /// <summary>
    /// A named action that item panels offer as a link for each item they show.
    /// </summary>
    public class Action
    {
        public readonly string Title;
        public readonly ActionHandler ActionHandler;

        public Action( string title, ActionHandler actionHandler )
        {
            Title = title;
            ActionHandler = actionHandler;
        }
    }

    /// <summary>
    /// The action that was picked and the item it was picked for.
    /// </summary>
    public class ActionArgs
    {
        public readonly Action Action;
        public readonly object DataContext;

        public ActionArgs( Action action, object dataContext )
        {
            Action = action;
            DataContext = dataContext;
        }
    }
}
