namespace porthole
{
    class Program
    {
        /// <summary>
        /// Entry point; the handler ends the process with Environment.Exit on errors, otherwise it
        /// exits with 0.
        /// </summary>
        static void Main(string[] args)
        {
            porthole.Handlers.CommandHandler.Instance.HandleCommands(args);
        }
    }
}
