/*
 * Matching modes for the base commands; ALL, the default zero value, is handled like ByURL.
 */
using System.Management.Automation;

namespace Community.SharePoint.Commands
{
    enum MatchMode { ALL, ByURL, ByInput }
}
