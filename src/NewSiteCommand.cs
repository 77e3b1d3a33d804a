/*
 * Declares an empty non-public class with no base type or members.
 */
namespace Community.SharePoint.Commands
{
    using System.Management.Automation;
    using Microsoft.SharePoint;

    class NewSiteCommand
    {
    }
}
