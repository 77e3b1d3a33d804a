// Stand-in for the snap-in base class of Windows PowerShell, which neither PowerShell Standard nor
// PowerShell 7 has. It holds just the members that PSExtensionsForWSS3 overrides; PowerShell 7 does not
// register snap-ins, and loads the cmdlets with Import-Module of the built assembly instead.
namespace System.Management.Automation
{
    public abstract class PSSnapIn
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string Description { get; }

        public virtual string VendorResource
        {
            get { return null; }
        }

        public virtual string DescriptionResource
        {
            get { return null; }
        }
    }
}
