/*
 * Opens a terminal session to the named device through the device handler and waits for it,
 * writing nothing to the pipeline. When the task completes, its result carries the errors. When
 * waiting throws, the exception goes to debug output and the handler's Errors collection is
 * reported instead.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsLifecycle.Invoke, "PortholeDeviceTerminal")]
    [OutputType(typeof(void))]
    public class InvokePortholeDeviceTerminal:Cmdlet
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

            var deviceHandler = CommandProcessor.Instance(this).DeviceHandler;
            var task = deviceHandler.commandConnectToDevice(Device);
            try
            {
                // Wait rethrows a faulted task as an AggregateException, which lands in the catch
                // below.
                task.Wait();
                foreach (var error in task.Result)
                {
                    WriteError(error);
                }
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
                // A null or empty Errors collection means a thrown failure produces no error
                // record at all.
                if (deviceHandler.Errors != null && deviceHandler.Errors.Count > 0)
                {
                    foreach (var error in deviceHandler.Errors)
                    {
                        WriteError(error);
                    }
                }
            }

        }
    }
}
