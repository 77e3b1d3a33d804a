namespace Community.SharePoint.Commands
{
    using System.Management.Automation;
    using Microsoft.SharePoint;

    /// <summary>
    /// Writes the matching SPWeb instances to the pipeline
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "Web", DefaultParameterSetName ="ByUrl")]
    public class GetWebCommand : WebBaseCommand
    {
        protected override void ProcessRecord()
        {

            // Each matching web is written as soon as it is enumerated, in the order MatchingWebs
            // returns.
            foreach (SPWeb web in this.MatchingWebs())
            {
                this.WriteObject(web);
            }

        }
    }
}
