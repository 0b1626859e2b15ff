using System;
using System.Diagnostics;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsLifecycle.Invoke, "PortholeDeviceTerminal")]
    [OutputType(typeof(void))]
    public class InvokePortholeDevice:Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Device { get; set; }

        /// <summary>
        /// Runs in ProcessRecord, where a Device bound from the pipeline is set; each piped
        /// object starts its own session.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var commandHandler = CommandProcessor.Instance(this).DeviceHandler;
            var task = commandHandler.commandConnectToDevice(Device);
            try
            {
                task.Wait();
                foreach (var error in task.Result)
                {
                    WriteError(error);
                }
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
                if (commandHandler.Errors != null && commandHandler.Errors.Count > 0)
                {
                    foreach (var error in commandHandler.Errors)
                    {
                        WriteError(error);
                    }
                }
            }

        }
    }
}
