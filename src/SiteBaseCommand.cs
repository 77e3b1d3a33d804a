/*
 * Handles parameters and target selection for the site-collection cmdlets, and includes Get-Site,
 * which writes each selected SPSite. Setting Url, LiteralUrl or InputObject records the match
 * mode. MatchingSites then either copies the piped sites or resolves each URL. An exact URL opens
 * a new SPSite. A wildcard pattern is matched case-insensitively against every site collection in
 * the local farm, which is enumerated once and cached in AllSites. With no URL at all, every site
 * collection in the farm is returned.
 */
namespace Community.SharePoint.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Management.Automation;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    public abstract class SiteBaseCommand : Cmdlet
    {
        #region Properties
        /// <summary>
        /// Filled on first use through AllSites, so the farm is walked at most once per cmdlet
        /// instance for wildcard matching.
        /// </summary>
        internal List<SPSite> _allSites;
        /// <summary>
        /// Created once by the constructor and reused; MatchingSites clears it on each call.
        /// </summary>
        internal List<SPSite> _matchingSites;
        internal SPSite[] _input;
        internal string[] _url;
        internal bool _disableWildCardReplacement;
        /// <summary>
        /// Stays ALL when no URL or input parameter is bound, and ALL takes the URL path, which
        /// with no URL returns every site.
        /// </summary>
        internal MatchMode _Mode;

        [Parameter(Position = 0, ParameterSetName = "ByUrl", Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "URL parameter accepts one or more comma-separated urls. Supports wildcards")]
        public string[] Url
        {
            get { return _url; }
            set { _Mode = MatchMode.ByURL; _url = value; }
        }

        [Parameter(ParameterSetName = "InputObject", Mandatory = true, ValueFromPipeline = true)]
        public SPSite[] InputObject
        {
            get { return _input; }
            set { _Mode = MatchMode.ByInput; _input = value; }
        }

        [Parameter(Mandatory = false, ParameterSetName = "LiteralName", ValueFromPipeline = false, ValueFromPipelineByPropertyName = false)]
        public string[] LiteralUrl
        {
            get { return _url; }
            // Shares _url with Url. The flag makes each entry be opened as an exact URL even if it
            // contains '*' or '?'.
            set { _Mode = MatchMode.ByURL; _disableWildCardReplacement = true; _url = value; }
        }


        internal List<SPSite> AllSites
        {
            get
            {

                if (_allSites == null)
                {
                    _allSites = this.GetAllSites();
                }

                return _allSites;
            }
        }
        #endregion

        #region Constructors
        protected SiteBaseCommand()
        {
            _matchingSites = new List<SPSite>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Walks the local farm's web services, then each web application, then each site
        /// collection. It returns a new list on every call, not the cached one. The local list
        /// shadows the field of the same name.
        /// </summary>
        private List<SPSite> GetAllSites()
        {
            List<SPSite> _matchingSites = new List<SPSite>();
            SPFarm _curFarm = SPFarm.Local;
            SPWebServiceCollection _webServices = new SPWebServiceCollection(_curFarm);
            foreach (SPWebService _service in _webServices)
            {
                SPWebApplicationCollection _webApplications = _service.WebApplications;
                foreach (SPWebApplication _application in _webApplications )
                {
                    SPSiteCollection sites = _application.Sites;
                    foreach ( SPSite site in sites)
                    {
                        _matchingSites.Add(site);
                    }
                    
                }
            }

            return _matchingSites;

        }
        
        /// <summary>
        /// Retrieves all sites matching the pattern in the -Url parameter
        /// </summary>
        internal List<SPSite> MatchingSites()
        {
            // Clear the matching sites to support multiple calls to this method per instance of the cmdlet
            _matchingSites.Clear();

            // ALL and ByURL both fall through to the URL path.
            switch (_Mode)
            {
                case MatchMode.ByInput:
                    RetrieveMatchingSitesByInput();
                    break;
                default:
                    RetrieveMatchingSitesByURL();
                    break;
            }

            return _matchingSites;
        }

        private void RetrieveMatchingSitesByURL()
        {
            // With no URL the field is pointed at a fresh full-farm list, so the next
            // MatchingSites call clears that list instead of the one made by the constructor.
            if (_url == null)
            {
                _matchingSites = this.GetAllSites();
                return;
            }

           foreach (string URL in _url)
            {
                if ( _disableWildCardReplacement || !WildcardPattern.ContainsWildcardCharacters(URL))
                {
                    SPSite _curSite = new SPSite(URL);
                    _matchingSites.Add(_curSite);

                }
                else
                {
                    WildcardPattern _pattern = new WildcardPattern(URL, WildcardOptions.IgnoreCase);

                    foreach (SPSite site in this.AllSites)
                    {
                        // Patterns are tested against each site's Url, so a site that matches two
                        // patterns in -Url is added twice.
                        if (_pattern.IsMatch(site.Url))
                        {
                            _matchingSites.Add(site);
                        }
                    }

                }
            }
        }

        private void RetrieveMatchingSitesByInput()
        {
            // Reached only in ByInput mode when no site was bound; it throws a terminating
            // exception.
            if (_input == null)  
            { 
                throw new Exception("Add Error handler here");
            }

            foreach (SPSite item in _input)
            {
                _matchingSites.Add(item);
            }

        }

        #endregion
    }

    /// <summary>
    /// Because ByUrl is the default set, Get-Site with no arguments writes every site collection in
    /// the local farm.
    /// </summary>
    [Cmdlet("Get", "Site", SupportsShouldProcess = false, DefaultParameterSetName = "ByUrl")]
    public class GetSiteCommand : SiteBaseCommand
    {
        protected override void ProcessRecord()
        {
            foreach (SPSite site in this.MatchingSites())
            {
                this.WriteObject(site);
            }
        }
    }



}
