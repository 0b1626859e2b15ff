/*
 * Cmdlet that runs the account handler's logout, waits for it, writes each error that logout
 * returns as a PowerShell error, then outputs true only when that list is empty.
 */
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsLifecycle.Unregister, "Porthole")]
    [OutputType(typeof(bool))]
    public class UnregisterPorthole:Cmdlet
    {
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // When checkUser fails, the cmdlet returns without writing any object, not even false.
            if (!CommandProcessor.Instance(this).checkUser()) return;

            var task = CommandProcessor.Instance(this).AccountHandler.logout();
            // Wait blocks the pipeline thread until logout completes; a faulted task throws an
            // AggregateException here.
            task.Wait();
            foreach (var error in task.Result)
            {
                WriteError(error);
            }

            // Any error from logout is reported as false, even when the session may already have
            // ended.
            if(task.Result.Count>0)
            {
                WriteObject(false);
            }
            else
            {
                WriteObject(true);
            }
        }
    }
}
