/*
 * Adds a port forward from a local port to a remote port on a named device, once for each input
 * record. It first checks the user through the shared CommandProcessor. It then blocks on the
 * forward handler's task, emits the result the handler stores as an OutputForward, and after that
 * writes any error records the task returns.
 */
using portholeCmdlet.Results;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Add, "PortholeForward")]
    [OutputType(typeof(OutputForward))]
    public class AddPortholeForward:Cmdlet
    {
        /// <summary>
        /// Binds by position or from a piped object's LocalPort property, so each piped object gets
        /// its own ProcessRecord call and its own forward.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public int LocalPort { get; set; }

        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public string Device { get; set; }

        [Parameter(Position = 2, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public int RemotePort { get; set; }

        /// <summary>
        /// Defaults to true, so a forward stays local-only unless the caller passes false.
        /// </summary>
        [Parameter(Position = 3, ValueFromPipelineByPropertyName = true)]
        public bool IsLocalOnly { get; set; } = true;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // If the user check fails, nothing is added or written for this record.
            if (!CommandProcessor.Instance(this).checkUser()) return;

            var forwardsHandler = CommandProcessor.Instance(this).ForwardHandler;
            // Ports are sent as strings, so 8080 goes as "8080".
            var task = forwardsHandler.addForward(LocalPort.ToString(), Device, RemotePort.ToString(), IsLocalOnly);
            task.Wait();

            // The result comes from handler state set during the awaited call, not from the task,
            // so a null result writes no output while errors are still reported.
            if (forwardsHandler.AddForwardResult != null)
            {
                var output = new OutputForward(forwardsHandler.AddForwardResult);
                WriteObject(output);
            }

            foreach(var error in task.Result)
            {
                WriteError(error);
            }
        }
    }
}
