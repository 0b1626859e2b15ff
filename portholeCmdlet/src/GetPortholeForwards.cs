/*
 * Lists the port forwards once per invocation by calling the forward handler and writing each
 * translated OutputForward.
 */
using porthole.Handlers;
using portholeCmdlet.Results;
using System.Collections.Generic;
using System.Management.Automation;

namespace portholeCmdlet
{
    [Cmdlet(VerbsCommon.Get, "PortholeForwards")]
    [OutputType(typeof(List<OutputForward>))]
    public class GetPortholeForwards:Cmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // This runs in BeginProcessing, so it runs once regardless of pipeline input, and
            // returning skips only this step.
            if (!CommandProcessor.Instance(this).checkUser()) return;

            var forwardsHandler = CommandProcessor.Instance(this).ForwardHandler;
            // displayForwardList is synchronous, so ForwardsResult is set when it returns.
            forwardsHandler.displayForwardList();
            if (forwardsHandler.ForwardsResult != null)
            {
                var output = OutputForward.translate(forwardsHandler.ForwardsResult);
                // true writes each forward as its own pipeline object, not the list as one item.
                WriteObject(output, true);
            }
        }
    }
}
