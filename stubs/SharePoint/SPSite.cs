// Stand-in for the SharePoint server object model (Microsoft.SharePoint), which cannot be had here: site
// collections and webs of the in-memory farm that SPFarm.Local reads. Only the members that the cmdlets call
// are here. Once a site collection is disposed, it and the webs opened from it throw ObjectDisposedException.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// The site collection whose root web has the longest URL that the given url starts with
    /// </summary>
    public class SPSite : IDisposable
    {
        private readonly string _url;
        private readonly SPWeb _rootWeb;
        internal bool _disposed;

        public SPSite(string url)
        {
            this._url = url;
            this._rootWeb = SPFarm.Deepest(SPFarm.Local.RootWebs, url);

            if (this._rootWeb == null)
            {
                throw new FileNotFoundException("There is no site collection at " + url);
            }
        }

        public string Url
        {
            get { return this._rootWeb.OpenIn(this).Url; }
        }

        /// <summary>
        /// The root web and every web below it
        /// </summary>
        public SPWebCollection AllWebs
        {
            get
            {
                List<SPWeb> webs = new List<SPWeb> { this._rootWeb.OpenIn(this) };
                for (int i = 0; i < webs.Count; i++)
                {
                    webs.AddRange(webs[i].Webs);
                }

                return new SPWebCollection(webs);
            }
        }

        /// <summary>
        /// The deepest web that the url given to the constructor starts with
        /// </summary>
        public SPWeb OpenWeb()
        {
            return SPFarm.Deepest(SPFarm.Local._webs, this._url).OpenIn(this);
        }

        public void Dispose()
        {
            this._disposed = true;
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly string _url;
        private SPSite _site;

        internal SPWeb(string url)
        {
            this._url = url;
        }

        public string Url
        {
            get
            {
                if (this._site != null && this._site._disposed)
                {
                    throw new ObjectDisposedException("SPSite", "The site collection of " + this._url + " is disposed.");
                }

                return this._url;
            }
        }

        public string Title { get; internal set; }

        public string Description { get; internal set; }

        public uint Language { get; internal set; }

        public string WebTemplate { get; internal set; }

        public bool HasUniquePerm { get; internal set; }

        /// <summary>
        /// The direct subwebs
        /// </summary>
        public SPWebCollection Webs
        {
            get { return new SPWebCollection(SPFarm.Local._webs.Where(w => SPFarm.SameUrl(SPFarm.ParentUrl(w.Url), this.Url)).Select(w => w.OpenIn(this._site)).ToList()); }
        }

        public bool IsRootWeb
        {
            get { return SPFarm.Local.Find(SPFarm.ParentUrl(this.Url)) == null; }
        }

        public void Delete()
        {
            // Only this web leaves the farm, and its subwebs stay listed. SharePoint's
            // SPWeb.Delete instead throws for a web that still has subwebs.
            SPFarm.Local._webs.Remove(SPFarm.Local.Find(this.Url));
        }

        /// <summary>
        /// A copy of this web of the farm that lives as long as the given site collection
        /// </summary>
        internal SPWeb OpenIn(SPSite site)
        {
            SPWeb web = (SPWeb)this.MemberwiseClone();
            web._site = site;
            return web;
        }

        public void Dispose()
        {
        }
    }

    public class SPWebCollection : ReadOnlyCollection<SPWeb>
    {
        internal SPWebCollection(IList<SPWeb> webs) : base(webs)
        {
        }
    }
}
