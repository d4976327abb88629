// Stands in for SharePoint's object model, which can't be had here: only the members that the web
// part calls. The web application's site collections and their subsites are read from sites.xml
// in the folder of the running ASP.NET application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        readonly XElement element;

        /// <summary>Opens the site collection whose Url is the longest leading part of url.</summary>
        public SPSite(string url)
        {
            element = Load()
                .Where(s => url == (string)s.Attribute("url") || url.StartsWith((string)s.Attribute("url") + "/"))
                .OrderByDescending(s => ((string)s.Attribute("url")).Length)
                .FirstOrDefault();
            if (element == null)
                throw new FileNotFoundException("No site collection holds " + url);
        }

        internal SPSite(XElement element)
        {
            this.element = element;
        }

        internal static IEnumerable<XElement> Load()
        {
            return XDocument.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "sites.xml")).Root.Elements("site");
        }

        public string Url
        {
            get { return (string)element.Attribute("url"); }
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(element, Url);
        }

        /// <summary>Opens the web at a path below the collection, such as "news/2026", or at a
        /// server-relative path when it starts with a slash, such as "/sites/hr/jobs".</summary>
        public SPWeb OpenWeb(string path)
        {
            if (path.StartsWith("/"))
            {
                string root = new Uri(Url).AbsolutePath.TrimEnd('/') + "/";
                if (!(path + "/").StartsWith(root))
                    throw new ArgumentException(path + " is not in the site collection " + Url);
                path = path.Substring(root.Length - 1);
            }
            SPWeb web = OpenWeb();
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                web = web.Webs.Cast<SPWeb>().Single(w => w.Url == web.Url + "/" + name);
            return web;
        }

        /// <summary>The stand-in holds no resources: there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        readonly XElement element;

        internal SPWeb(XElement element, string url)
        {
            this.element = element;
            Url = url;
        }

        public string Url { get; private set; }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(element.Elements("web").Select(w => new SPWeb(w, Url + "/" + (string)w.Attribute("name"))).ToList()); }
        }

        /// <summary>The stand-in holds no resources: there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class SPWebCollection : IEnumerable
    {
        readonly List<SPWeb> webs;

        internal SPWebCollection(List<SPWeb> webs)
        {
            this.webs = webs;
        }

        public int Count
        {
            get { return webs.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return webs.GetEnumerator();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(); }
        }
    }

    public class SPSiteCollection : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return SPSite.Load().Select(s => new SPSite(s)).GetEnumerator();
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        /// <summary>The stand-in has one web application: the sites of sites.xml.</summary>
        public static SPWebApplication GetContextWebApplication(HttpContext context)
        {
            return new SPWebApplication();
        }
    }

    public class SPTreeView : TreeView
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    // Imported by the web part, which uses nothing in it.
    class Placeholder
    {
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    // Imported by the web part, which uses nothing in it. As in SharePoint, it holds a web part
    // class under the same name as ASP.NET's.
    public class WebPart
    {
    }
}
