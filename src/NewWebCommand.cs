/*
 * Creates one SharePoint subsite from a full URL and writes the new web to the pipeline.
 * ProcessRecord opens site administration on the full URL and converts that URL to a
 * server-relative path with GetServerRelUrlFromFullUrl. It then passes the path, title,
 * description, LCID, template and the two switch values to AddWeb. It then opens a new SPSite on
 * the same URL and writes the web it opens. The parameter properties only read and write the
 * internal fields that ProcessRecord uses.
 */
namespace Community.SharePoint.Commands
{
    using System;
    using System.Management.Automation;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Creates a new SPWeb instance
    /// </summary>
    [Cmdlet("New", "Web", SupportsShouldProcess = false)]
    public class NewWebCommand : Cmdlet
    {
        #region Properties
        internal string _url;
        internal string _title;
        internal string _description;
        /// <summary>
        /// Kept unsigned for AddWeb; if -LCID is not given it stays 0 and is passed as is.
        /// </summary>
        internal uint _LCID;
        internal string _webTemplate;
        internal bool _uniquePermissions;
        internal bool _convert;

        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [Parameter]
        public int LCID
        {
            get { return (int) _LCID; }
            set { _LCID = (uint) value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string Template
        {
            get { return _webTemplate; }
            set { _webTemplate = value; }
        }

        [Parameter]
        public SwitchParameter UniquePermissions
        {
            get { return _uniquePermissions; }
            set { _uniquePermissions = value; }
        }

        [Parameter]
        public SwitchParameter Convert
        {
            get { return _convert; }
            set { _convert = value; }
        }

        #endregion

        internal string GetServerRelUrlFromFullUrl(string strUrl)
        {

            int index = strUrl.IndexOf("//");

            if (index < 0 || index == strUrl.Length - 2)
            {
                throw new ArgumentException();
            }

            int index2 = strUrl.IndexOf('/', index + 2);

            if (index2 < 0)
            {
                return "/";
            }

            string url = strUrl.Substring(index2);
            // The length test keeps a lone "/" from being trimmed to an empty string.
            if (url.Length > 1 && url[url.Length - 1] == '/')
            {
                return url.Substring(0, url.Length - 1);
            }

            return url;
        }


        protected override void ProcessRecord()
        {

            // The using block disposes the administration object once AddWeb returns.
            using (SPSiteAdministration siteAdmin = new SPSiteAdministration(_url))
            {
                string serverRelUrl = GetServerRelUrlFromFullUrl(_url);

                WriteDebug(String.Format("Creating Web: {0}", _url));
                siteAdmin.AddWeb(serverRelUrl, _title, _description, _LCID, _webTemplate, _uniquePermissions, _convert);
            }

            // return the newly created web as the command result
            SPSite newSite = new SPSite(_url);
            // OpenWeb without arguments on a site built from the full URL returns the web at that
            // URL, which is the one just created.
            WriteObject(newSite.OpenWeb());


        }

    }


}
