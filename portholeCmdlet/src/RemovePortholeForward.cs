/*
 * Deletes the forward on the given local port. It writes an OutputDeleteForward with the removed
 * count, or an ObjectNotFound error when no forward was removed.
 */
using portholeCmdlet.Results;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Remove, "PortholeForward")]
    [OutputType(typeof(OutputDeleteForward))]
    public class RemovePortholeForward:Cmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true)]
        public int LocalPort { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (!CommandProcessor.Instance(this).checkUser()) return;

            var forwardsHandler = CommandProcessor.Instance(this).ForwardHandler;
            // The port goes as its decimal string, e.g. 8080 becomes "8080". DeleteForwardResult
            // is read as soon as this call returns.
            forwardsHandler.deleteForward(LocalPort.ToString());

            // Zero and negative counts are both reported as not found.
            if (forwardsHandler.DeleteForwardResult > 0)
            {
                var output = new OutputDeleteForward();
                output.RemovedForwardsCount = forwardsHandler.DeleteForwardResult;
                WriteObject(output);
            }
            else
            {
                WriteError(new ErrorRecord(new System.ApplicationException("Forward to delete not found."), "NoSuchForwardError", ErrorCategory.ObjectNotFound, null));
            }
        }
    }
}
