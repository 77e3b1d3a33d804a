/*
 * Handles parameters and web selection for the web cmdlets. Url, LiteralUrl or InputObject set the
 * match mode. MatchingWebs clears its list, fills it from piped webs or from URLs, and reverses it
 * when Reverse is set, which a subclass must do before calling. Wildcard URLs are matched against
 * every web of every site collection in the local farm, which is gathered once into AllWebs. An
 * exact URL opens the web at that URL. With -Recurse, the descendants of each exact or piped web
 * are appended after it, level by level.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Community.SharePoint.Commands
{
    /// <summary>
    /// Defines the basic cmdlet structure for accessing SPWeb instances
    /// </summary>
    public abstract class WebBaseCommand : Cmdlet
    {
        #region Properties
        /// <summary>
        /// Created once by the constructor and reused; MatchingWebs clears it on each call.
        /// </summary>
        private List<SPWeb> _matchingWebs;
        private List<SPWeb> _allWebs;
        private SPWeb[] _input;
        internal string[] _url;
        internal bool _disableWildCardReplacement;
        internal MatchMode _Mode;
        /// <summary>
        /// Recurse is applied only to exact URLs and piped webs, not to wildcard matches or to the
        /// no-URL case.
        /// </summary>
        internal bool _recurse;
        /// <summary>
        /// Set by subclasses through Reverse, never by a parameter, before they call MatchingWebs.
        /// </summary>
        internal bool _reverse;
        internal bool _force;

        [Parameter(Position = 0, ParameterSetName = "ByUrl", Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "URL parameter accepts one or more comma-separated urls. Supports wildcards")]
        public string[] Url
        {
            get { return _url; }
            set { _Mode = MatchMode.ByURL; _url = value; }
        }

        [Parameter( ParameterSetName = "InputObject", Mandatory = true, ValueFromPipeline = true)]
        public SPWeb[] InputObject
        {
            get { return _input; }
            set { _Mode = MatchMode.ByInput; _input = value; }
        }

        [Parameter(Mandatory = false, ParameterSetName = "LiteralName", ValueFromPipeline = false, ValueFromPipelineByPropertyName = false)]
        public string[] LiteralUrl
        {
            get { return _url; }
            // Shares _url with Url; the flag forces every entry onto the exact-URL path.
            set { _Mode = MatchMode.ByURL; _disableWildCardReplacement = true; _url = value; }
        }

        [Parameter]
        public SwitchParameter Recurse
        {
            get { return _recurse; }
            set { _recurse = value; }
        }

        internal bool Reverse
        {
            get { return _reverse; }
            set { _reverse = value; }
        }

        /// <summary>
        /// The first wildcard pattern triggers the farm walk, and later patterns in the same
        /// instance reuse the result.
        /// </summary>
        internal List<SPWeb> AllWebs
        {
            get
            {
                 if (_allWebs == null) { _allWebs = GetAllWebs(); }
                   return _allWebs;
            }
        }
        #endregion

        #region Constructors
        protected WebBaseCommand()
        {
            _matchingWebs = new List<SPWeb>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// For each site collection in the local farm, AllWebs yields every web it contains, the
        /// root and all subwebs. Each call builds and returns a new list.
        /// </summary>
        internal List<SPWeb> GetAllWebs()
        {
            List<SPWeb> _matchingWebs = new List<SPWeb>();
            SPFarm _curFarm = SPFarm.Local;
            SPWebServiceCollection _webServices = new SPWebServiceCollection(_curFarm);
            foreach (SPWebService _service in _webServices)
            {
                SPWebApplicationCollection _webApplications = _service.WebApplications;
                foreach (SPWebApplication _application in _webApplications )
                {
                    SPSiteCollection _sites = _application.Sites;
                    foreach ( SPSite _site in _sites)
                    {
                        foreach( SPWeb _web in _site.AllWebs )
                        {
                            _matchingWebs.Add(_web);
                        }
                    }
                }
            }

            return _matchingWebs;

        }
        
        /// <summary>
        /// Retrieves all webs matching the pattern in the -Url parameter
        /// </summary>
        internal List<SPWeb> MatchingWebs()
        {
            // Clear the matching webs to support multiple calls to this method per instance of the cmdlet
            _matchingWebs.Clear();

            switch (_Mode)
            {
                case MatchMode.ByInput:
                    RetrieveMatchingWebsByInput();
                    break;
                default:
                    RetrieveMatchingWebsByURL();
                    break;
            }

            // Reversal happens after the list is complete, for example root, child, grandchild
            // becomes grandchild, child, root.
            if (_reverse)
            {
                _matchingWebs.Reverse();
            }
            return _matchingWebs;
        }

        private void RetrieveMatchingWebsByURL()
        {
            // With no URL the field is replaced by a fresh full-farm list; Recurse is not applied
            // because every web is already present.
            if (_url == null)
            {
                _matchingWebs = GetAllWebs();
                return;
            }

           foreach (string URL in _url)
            {
                if (!_disableWildCardReplacement && WildcardPattern.ContainsWildcardCharacters(URL))
                {
                    WildcardPattern _pattern = new WildcardPattern(URL, WildcardOptions.IgnoreCase);

                    // Each pattern scans all webs, so a web matched by two patterns is listed
                    // twice.
                    foreach (SPWeb web in AllWebs)
                    {
                        if (_pattern.IsMatch(web.Url))
                        {
                            _matchingWebs.Add(web);
                        }
                    }

                }
                else
                {
                    SPSite _curSite = new SPSite(URL);
                    // OpenWeb with no arguments on a site built from the URL returns the web that
                    // the URL points to.
                    SPWeb _curWeb = _curSite.OpenWeb();
                    _matchingWebs.Add(_curWeb);

                    if (_recurse)
                    {
                        // The loop starts at the web just added and re-reads Count on each pass,
                        // so children appended inside it extend the loop until no new webs are
                        // added. For example, if A has children B and C and B has child D, the
                        // visits to A, B, C and D leave the order A, B, C, D.
                        for (int i = _matchingWebs.Count - 1; i < _matchingWebs.Count; i++)
                        {
                            foreach (SPWeb web in _matchingWebs[i].Webs)
                            {
                                _matchingWebs.Add(web);
                            }
                        }
                    }
                }

            }
        }

        private void RetrieveMatchingWebsByInput()
        {
            if (_input == null)  
            { 
                // Reached only in ByInput mode when no web was bound; it throws a terminating
                // exception.
                throw new Exception("Add Error handler here");
            }

            foreach (SPWeb item in _input)
            {
                _matchingWebs.Add(item);

                if (_recurse)
                {
                    // The same level-by-level expansion runs for each piped web, so its
                    // descendants follow it before the next piped web is added.
                    for (int i = _matchingWebs.Count - 1; i < _matchingWebs.Count; i++)
                    {
                        foreach (SPWeb web in _matchingWebs[i].Webs)
                        {
                            _matchingWebs.Add(web);
                        }
                    }
                }
            }

        }

        #endregion
    }
}
