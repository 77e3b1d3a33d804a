// Stand-in for the SharePoint server object model (Microsoft.SharePoint.Administration), which cannot be had
// here: one farm held in memory, read once, at first use, from the text file that the environment variable
// SHAREPOINT_FARM names (unset: an empty farm). Only the members that the cmdlets call are here.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint;

    /// <summary>
    /// The farm's webs: one URL a line of the file. A URL whose parent (the URL less its last path segment)
    /// is listed too is a subweb of that web; any other URL is the root web of a site collection.
    /// </summary>
    public class SPFarm
    {
        private static readonly Lazy<SPFarm> _local = new Lazy<SPFarm>(() => new SPFarm(Environment.GetEnvironmentVariable("SHAREPOINT_FARM")));
        internal readonly List<SPWeb> _webs = new List<SPWeb>();

        private SPFarm(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
                {
                    this._webs.Add(new SPWeb(Normalize(line)));
                }
            }
        }

        public static SPFarm Local
        {
            get { return _local.Value; }
        }

        internal IEnumerable<SPWeb> RootWebs
        {
            get { return this._webs.Where(w => w.IsRootWeb); }
        }

        internal static string Normalize(string url)
        {
            return url.Trim().TrimEnd('/');
        }

        internal static string ParentUrl(string url)
        {
            return url.Substring(0, Math.Max(0, url.LastIndexOf('/')));
        }

        /// <summary>
        /// The web application of a URL: its scheme, host and port
        /// </summary>
        internal static string WebApplicationUrl(string url)
        {
            int index = url.IndexOf('/', url.IndexOf("//") + 2);
            return index < 0 ? url : url.Substring(0, index);
        }

        internal static bool SameUrl(string url, string other)
        {
            return Normalize(url).Equals(Normalize(other), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The deepest of the webs that the url starts with, on whole path segments
        /// </summary>
        internal static SPWeb Deepest(IEnumerable<SPWeb> webs, string url)
        {
            string target = Normalize(url);
            return webs.Where(w => target.Equals(w.Url, StringComparison.OrdinalIgnoreCase) || target.StartsWith(w.Url + "/", StringComparison.OrdinalIgnoreCase))
                       .OrderByDescending(w => w.Url.Length).FirstOrDefault();
        }

        internal SPWeb Find(string url)
        {
            return this._webs.FirstOrDefault(w => SameUrl(url, w.Url));
        }
    }

    public class SPWebServiceCollection : ReadOnlyCollection<SPWebService>
    {
        /// <summary>
        /// This stub gives one web service that holds every web application of the file.
        /// SharePoint's collection also lists the Central Administration service, whose webs
        /// GetAllWebs would then return as well.
        /// </summary>
        public SPWebServiceCollection(SPFarm farm) : base(new[] { new SPWebService(farm) })
        {
        }
    }

    public class SPWebService
    {
        private readonly SPFarm _farm;

        internal SPWebService(SPFarm farm)
        {
            this._farm = farm;
        }

        public SPWebApplicationCollection WebApplications
        {
            get
            {
                return new SPWebApplicationCollection(this._farm.RootWebs.Select(w => SPFarm.WebApplicationUrl(w.Url))
                    .Distinct(StringComparer.OrdinalIgnoreCase).Select(url => new SPWebApplication(this._farm, url)).ToList());
            }
        }
    }

    public class SPWebApplicationCollection : ReadOnlyCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IList<SPWebApplication> applications) : base(applications)
        {
        }
    }

    public class SPWebApplication
    {
        private readonly SPFarm _farm;
        private readonly string _url;

        internal SPWebApplication(SPFarm farm, string url)
        {
            this._farm = farm;
            this._url = url;
        }

        public SPSiteCollection Sites
        {
            get
            {
                return new SPSiteCollection(this._farm.RootWebs.Where(w => SPFarm.SameUrl(SPFarm.WebApplicationUrl(w.Url), this._url))
                    .Select(w => new SPSite(w.Url)).ToList());
            }
        }
    }

    public class SPSiteCollection : ReadOnlyCollection<SPSite>
    {
        internal SPSiteCollection(IList<SPSite> sites) : base(sites)
        {
        }
    }

    /// <summary>
    /// Adds webs to the site collection that holds the given url
    /// </summary>
    public class SPSiteAdministration : IDisposable
    {
        private readonly SPSite _site;

        public SPSiteAdministration(string url)
        {
            this._site = new SPSite(url);
        }

        public void AddWeb(string serverRelativeUrl, string title, string description, uint lcid, string template, bool uniquePermissions, bool convert)
        {
            SPFarm farm = SPFarm.Local;
            string url = SPFarm.Normalize(SPFarm.WebApplicationUrl(this._site.Url) + serverRelativeUrl);

            if (farm.Find(url) != null)
            {
                throw new InvalidOperationException("A web already stands at " + url);
            }

            if (farm.Find(SPFarm.ParentUrl(url)) == null)
            {
                throw new InvalidOperationException("There is no parent web for " + url);
            }

            farm._webs.Add(new SPWeb(url) { Title = title, Description = description, Language = lcid, WebTemplate = template, HasUniquePerm = uniquePermissions });
        }

        public void Dispose()
        {
        }
    }
}
