namespace ObviRix.Setup
{
    /// <summary>
    /// The client's name as the setup screens' message boxes show it.
    /// </summary>
    public static class ClientApp
    {
        public const string Title = "Allador Client";
    }
}
