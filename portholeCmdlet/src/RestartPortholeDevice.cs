/*
 * Requests a reboot of the named device. It writes each returned error, then a single boolean that
 * is true only when no errors came back.
 */
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsLifecycle.Restart, "PortholeDevice")]
    [OutputType(typeof(bool))]
    public class RestartPortholeDevice : Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Device { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var deviceHandler = CommandProcessor.Instance(this).DeviceHandler;

            var task = deviceHandler.rebootDevice(Device);
            task.Wait();

            foreach(var error in task.Result)
            {
                WriteError(error);
            }

            // Success means an empty error list. For example, one returned error writes that error
            // and then false.
            if (task.Result.Count > 0)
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
