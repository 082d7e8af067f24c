// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), which no registry
// serves. A server kept in memory: a site is found by its URL, a web holds lists by title, a list
// holds items with field values. Members are virtual and every class has a protected parameterless
// constructor, so the mocking engine's stand-in can fake them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        static readonly Dictionary<string, SPWeb> sites = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);
        readonly SPWeb rootWeb;

        protected SPSite() { }

        public SPSite(string requestUrl)
        {
            lock (sites)
            {
                if (!sites.TryGetValue(requestUrl.TrimEnd('/'), out rootWeb))
                    throw new FileNotFoundException("The site " + requestUrl + " could not be found.");
            }
        }

        /// <summary>Stand-in only: creates an empty site at the URL, as a farm administrator would.</summary>
        public static SPSite Provision(string url)
        {
            lock (sites)
            {
                if (!sites.ContainsKey(url.TrimEnd('/')))
                    sites[url.TrimEnd('/')] = new SPWeb(new SPListCollection());
            }
            return new SPSite(url);
        }

        public virtual SPWeb RootWeb { get { return rootWeb; } }

        /// <summary>
        /// Returns the site's one web each time, where SharePoint's OpenWeb gives a new SPWeb on
        /// every call.
        /// </summary>
        public virtual SPWeb OpenWeb() { return rootWeb; }

        /// <summary>
        /// Does nothing here, unlike SharePoint, whose Dispose frees the site's resources.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        readonly SPListCollection lists;

        protected SPWeb() { }

        internal SPWeb(SPListCollection lists) { this.lists = lists; }

        public virtual SPListCollection Lists { get { return lists; } }

        public virtual void Dispose() { }
    }

    public class SPListCollection
    {
        readonly Dictionary<string, SPList> lists = new Dictionary<string, SPList>(StringComparer.OrdinalIgnoreCase);

        protected internal SPListCollection() { }

        public virtual SPList this[string strListName]
        {
            get
            {
                SPList list;
                if (!lists.TryGetValue(strListName, out list))
                    throw new ArgumentException("List '" + strListName + "' does not exist at this site.");
                return list;
            }
        }

        public virtual Guid Add(string title, string description)
        {
            SPList list = new SPList(new SPListItemCollection());
            lists.Add(title, list);
            return list.ID;
        }
    }

    public class SPList
    {
        readonly SPListItemCollection items;
        readonly Guid id = Guid.NewGuid();

        protected SPList() { }

        internal SPList(SPListItemCollection items) { this.items = items; }

        public virtual Guid ID { get { return id; } }

        public virtual SPListItemCollection Items { get { return items; } }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly List<SPListItem> items = new List<SPListItem>();

        protected internal SPListItemCollection() { }

        public virtual SPListItem Add()
        {
            SPListItem item = new SPListItem();
            items.Add(item);
            return item;
        }

        public virtual IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListItem
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        protected internal SPListItem() { }

        public virtual object this[string fieldName]
        {
            // A field that was never set gives null in this stub, where SharePoint throws
            // ArgumentException.
            get { object value; return fields.TryGetValue(fieldName, out value) ? value : null; }
            set { fields[fieldName] = value; }
        }
    }
}
