namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Gives the actions offered on an account that AccountLookup found; null hides the account.
    /// </summary>
    public delegate Allador.Util.Action[] GenerateActionsHandler(object dataContext);
}
