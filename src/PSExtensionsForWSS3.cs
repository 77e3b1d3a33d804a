/*
 * Makes this assembly a PowerShell snap-in that installation tools can register because of
 * RunInstaller. The overridden properties supply fixed strings. Name is the identifier used to add
 * the snap-in, and the resource properties pair a base name with a resource id, separated by a
 * comma.
 */
using System.ComponentModel;

using System.Management.Automation;


namespace CodePlex.SharePoint.Commands
{
    /// <summary>
    /// Registers all of the custom cmdlets as a single PSSnapIn
    /// </summary>
    [RunInstaller(true)]
    public class PSExtensionsForWSS3 : PSSnapIn
    {
        public override string Name
        {
            get { return "PSExtensionsForWSS3"; }
        }

        public override string Vendor
        {
            get { return "SharePoint Community"; }
        }

        public override string VendorResource
        {
            get { return "PSExtensionsForWSS3,SharePoint Community"; }
        }

        public override string Description
        {
            get { return "Registers custom Windows SharePoint Services 3.0 CmdLets in this assembly"; }
        }

        public override string DescriptionResource
        {
            get
            {
                return "PSExtensionsForWSS3," +
                        "Registers custom Windows SharePoint Services 3.0 CmdLets in this assembly";
            }
        }

    }

}
