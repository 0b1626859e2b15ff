namespace porthole
{
    class Program
    {
        /// <summary>
        /// Entry point; the handler ends the process with Environment.Exit on errors, otherwise it
        /// exits with 0 once the service update that the command started has finished.
        /// </summary>
        static void Main(string[] args)
        {
            porthole.Handlers.CommandHandler.Instance.HandleCommands(args);
            // The continuation ends however the update ended, so a failed update does not throw.
            DalmeTor.Controllers.ServiceHandler.Instance.LastUpdate?.ContinueWith(update => { }).Wait();
        }
    }
}
