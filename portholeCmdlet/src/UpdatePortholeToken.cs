/*
 * Stores a new auth token through the account handler without the login check. It then writes any
 * errors, followed by the profile the handler returns for that token.
 */
using portholeCmdlet.Results;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsData.Update, "PortholeToken")]
    [OutputType(typeof(OutputProfile))]
    public class UpdatePortholeToken:Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Token { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // A null or whitespace token is ignored: there is no handler call, no output and no
            // error.
            if (!string.IsNullOrWhiteSpace(Token))
            {
                var accountHandler = CommandProcessor.Instance(this).AccountHandler;
                var task = accountHandler.setToken(Token);
                task.Wait();
                // Errors are written before the profile, the reverse of the Get cmdlets.
                foreach (var error in task.Result)
                {
                    WriteError(error);
                }

                if (accountHandler.SetTokenResult != null)
                {
                    var output = new OutputProfile(accountHandler.SetTokenResult);
                    WriteObject(output);
                }
            }
        }
    }
}
