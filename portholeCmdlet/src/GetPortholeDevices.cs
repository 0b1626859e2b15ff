/*
 * Lists the devices known to the shared device handler as OutputDevice objects. After the user
 * check, it blocks on the handler's list request and translates the response the handler stores.
 * It writes each device to the pipeline, then the task's error records. Any exception in this
 * path, including one raised while waiting, becomes a single ConnectionError record.
 */
using porthole.Handlers;
using portholeCmdlet.Results;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Get, "PortholeDevices")]
    [OutputType(typeof(List<OutputDevice>))]
    public class GetPortholeDevices : Cmdlet
    {
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            try
            {
                var deviceHandler = CommandProcessor.Instance(this).DeviceHandler;
                var task = deviceHandler.displayDeviceList();
                task.Wait();

                // A null response skips output, but the task's errors below are still written.
                if (deviceHandler.DeviceListResponse != null)
                {
                    var output = OutputDevice.translate(deviceHandler.DeviceListResponse);
                    // With true, each device is enumerated into the pipeline as its own object
                    // instead of a single list.
                    WriteObject(output, true);
                }

                foreach(var error in task.Result)
                {
                    WriteError(error);
                }
            } catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
                // With a null target object, the record carries no input object.
                WriteError(new ErrorRecord(ex, "ConnectionError", ErrorCategory.ConnectionError, null));
            }
       
        }
    }
}
