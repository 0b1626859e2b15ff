/*
 * Shows the logged-in user's profile. After the login check it waits on the account handler's
 * profile request, writes one OutputProfile and then any returned errors.
 */
using portholeCmdlet.Results;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Get, "PortholeProfile")]
    [OutputType(typeof(OutputProfile))]
    public class GetPortholeProfile:Cmdlet
    {
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var accountHandler = CommandProcessor.Instance(this).AccountHandler;
            var task = accountHandler.showProfile();
            task.Wait();

            // When ProfileResult is null, nothing goes to the output and only errors are reported.
            if(accountHandler.ProfileResult!=null)
            {
                var output = new OutputProfile(accountHandler.ProfileResult);
                WriteObject(output);
            }

            foreach(var error in task.Result)
            {
                WriteError(error);
            }
        }
    }
}
