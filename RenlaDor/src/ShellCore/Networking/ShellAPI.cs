using RenlaDor.Networking;

namespace ShellCore.Networking
{
    /// <summary>
    /// Entry point to the REST service for the handlers and the desktop app.
    /// </summary>
    public class ShellAPI : API
    {
        private static ShellAPI _instance;

        public static ShellAPI Instance()
        {
            if (_instance == null)
                _instance = new ShellAPI();
            return _instance;
        }

        public ShellRESTService GetShellRESTService()
        {
            return ShellRESTService.Instance();
        }

        public void AbortAllRequests()
        {
            GetShellRESTService().AbortAllRequests();
        }
    }
}
