// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll): only the members the
// web part calls. A site's content is read from App_Data/site.xml of the web application, in place
// of SharePoint's content database: the root <Web>, its sub-webs (<Web Url="...">), their <List>s
// with <Field>s, <View>s (a CAML <Where>) and <Item>s (values by internal name). An item's
// attachments are the files the site serves under <web>/Lists/<list>/Attachments/<id>/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPBasePermissions { ViewListItems = 1 }
    public enum SPListTemplateType { GenericList = 100 }
    public enum PAGETYPE { PAGE_DISPLAYFORM = 4 }
    public enum SPFieldType { Text, Note, Choice, DateTime, Number, Boolean, Lookup, URL, Attachments }

    public class SPContext
    {
        /// <summary>Made on first use in each request, for the site of the web application.</summary>
        public static SPContext Current
        {
            get
            {
                if (HttpContext.Current.Items["SPContext"] == null)
                    HttpContext.Current.Items["SPContext"] = new SPContext();
                return (SPContext)HttpContext.Current.Items["SPContext"];
            }
        }

        public SPSite Site { get; } = new SPSite();
        /// <summary>
        /// Always the root web, whereas SharePoint gives the web of the current request.
        /// </summary>
        public SPWeb Web => Site.OpenWeb("");
    }

    public class SPSite
    {
        readonly XElement root = XElement.Load(HttpContext.Current.Server.MapPath("~/App_Data/site.xml"));

        public SPWeb OpenWeb(string url)
        {
            XElement web = root;
            string path = "";
            foreach (string name in url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                web = web.Elements("Web").FirstOrDefault(w => string.Equals((string)w.Attribute("Url"), name, StringComparison.OrdinalIgnoreCase));
                if (web == null)
                    throw new FileNotFoundException("There is no web named \"" + url + "\".");
                path += "/" + name;
            }
            return new SPWeb(web, path);
        }
    }

    public class SPWeb : IDisposable
    {
        readonly XElement element;
        internal readonly string Path;

        internal SPWeb(XElement element, string path)
        {
            this.element = element;
            Path = path;
            HttpRequest request = HttpContext.Current.Request;
            Url = request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/') + path;
        }

        public string Url { get; }
        public SPNamedCollection<SPList> Lists => new SPNamedCollection<SPList>(element.Elements("List").Select(l => new SPList(this, l)), l => l.Title);
        public SPRegionalSettings RegionalSettings { get; } = new SPRegionalSettings();
        /// <summary>
        /// Does nothing, whereas SharePoint's Dispose releases the web's resources.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Lists, views and fields by name; an unknown name throws, as in SharePoint.</summary>
    public class SPNamedCollection<T> : List<T> where T : class
    {
        readonly Func<T, string> nameOf;

        internal SPNamedCollection(IEnumerable<T> items, Func<T, string> nameOf) : base(items)
        {
            this.nameOf = nameOf;
        }

        public T this[string name] => Find(x => string.Equals(nameOf(x), name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("'" + name + "' does not exist.");
    }

    public class SPFieldCollection : SPNamedCollection<SPField>
    {
        internal SPFieldCollection(IEnumerable<SPField> fields) : base(fields, f => f.Title) { }

        public SPField GetField(string name) => Find(f => f.InternalName == name) ?? this[name];
    }

    public class SPRegionalSettings
    {
        public SPTimeZone TimeZone { get; } = new SPTimeZone();
    }

    public class SPTimeZone
    {
        /// <summary>
        /// Converts with the server's own time zone, not with the web's regional time zone as
        /// SharePoint does.
        /// </summary>
        public DateTime UTCToLocalTime(DateTime date) => DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
    }

    public class SPForm
    {
        public string Url { get; internal set; }
    }

    public class SPView
    {
        internal SPView(XElement element)
        {
            Title = (string)element.Attribute("Name");
            Query = string.Concat(element.Elements());
        }

        public string Title { get; }
        internal string Query { get; }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        internal SPListItemCollection(IEnumerable<SPListItem> items) : base(items) { }
    }

    public class SPAttachmentCollection : List<string>
    {
        internal SPAttachmentCollection(string folder, string urlPrefix)
        {
            UrlPrefix = urlPrefix;
            if (Directory.Exists(folder))
                AddRange(Directory.GetFiles(folder).Select(System.IO.Path.GetFileName).OrderBy(n => n));
        }

        public string UrlPrefix { get; }
    }

    public class SPField
    {
        internal SPField(XElement element)
        {
            InternalName = (string)element.Attribute("Name");
            Title = (string)element.Attribute("DisplayName") ?? InternalName;
            Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)element.Attribute("Type") ?? "Text");
        }

        public string Title { get; }
        public string InternalName { get; }
        public SPFieldType Type { get; }

        public System.Type FieldValueType
        {
            get
            {
                switch (Type)
                {
                    case SPFieldType.Text: case SPFieldType.Note: case SPFieldType.Choice: return typeof(string);
                    case SPFieldType.DateTime: return typeof(DateTime);
                    case SPFieldType.Number: return typeof(double);
                    case SPFieldType.Boolean: case SPFieldType.Attachments: return typeof(bool);
                    // Lookup and URL fields give null here, whereas SharePoint gives their value
                    // classes, SPFieldLookupValue and SPFieldUrlValue.
                    default: return null;
                }
            }
        }
    }
}
