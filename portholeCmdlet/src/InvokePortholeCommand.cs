/*
 * Runs a command on a named device and returns its standard output. After the user check, it
 * blocks on the device handler's command task and writes the error records the task returns. An
 * exception while waiting goes only to debug output. Afterwards the handler's stored CommandOutput
 * is emitted if present; otherwise the handler's own Errors list is written.
 */
using portholeCmdlet.Results;
using System.Diagnostics;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsLifecycle.Invoke, "PortholeCommand")]
    [OutputType(typeof(OutputCommand))]
    public class InvokePortholeCommand:Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Device { get; set; }

        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Command { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var deviceHandler = CommandProcessor.Instance(this).DeviceHandler;

            var task = deviceHandler.issueCommand(Device, Command);
            // The task is started outside the try, so only exceptions from waiting or from reading
            // its result are caught here.
            try
            {
                task.Wait();
                foreach(var error in task.Result)
                {
                    WriteError(error);
                }
            }
            catch(System.Exception ex)
            {
                Debug.WriteLine(ex);
            }

            // This is reached even after a caught exception, so whatever the handler set before
            // failing decides what is written.
            if (deviceHandler.CommandOutput != null)
            {
                OutputCommand output = new OutputCommand();
                output.StandardOutput = deviceHandler.CommandOutput;
                WriteObject(output);
            } else if(deviceHandler.Errors!=null && deviceHandler.Errors.Count>0)
            {
                foreach(var error in deviceHandler.Errors)
                {
                    WriteError(error);
                }
            }
        }
    }
}
