/*
 * Reports the online status of devices after the login check. It passes Device, which is null when
 * omitted, to the device handler's status check and waits for it. It then writes the translated
 * statuses, followed by any errors.
 */
using portholeCmdlet.Results;
using System.Collections.Generic;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Get, "PortholeDeviceStatus")]
    [OutputType(typeof(List<OutputDeviceStatus>))]
    public class GetPortholeDeviceStatus:Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true)]
        public string Device { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var devicesHandler = CommandProcessor.Instance(this).DeviceHandler;
            var task = devicesHandler.checkDeviceStatus(Device);
            // Blocks until the check finishes, because StatusResult and the error list are only
            // read afterwards.
            task.Wait();

            if (devicesHandler.StatusResult != null)
            {
                var output = OutputDeviceStatus.translate(devicesHandler.StatusResult);
                // true enumerates the list, so each OutputDeviceStatus becomes a separate pipeline
                // object.
                WriteObject(output, true);
            }

            // The task's result is the collection of error records, written after any output.
            foreach (var error in task.Result)
            {
                WriteError(error);
            }
        }

    }
}
