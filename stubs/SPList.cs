// Stand-in for SharePoint's lists and list items (Microsoft.SharePoint.dll), read from the site's
// App_Data/site.xml: see SPSite.cs. GetItems filters the items with the CAML <Where> of a query or view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        readonly XElement element;
        internal readonly SPWeb Web;

        internal SPList(SPWeb web, XElement element)
        {
            Web = web;
            this.element = element;
        }

        public string Title => (string)element.Attribute("Title");
        public SPListTemplateType BaseTemplate => (SPListTemplateType)((int?)element.Attribute("Template") ?? 100);
        public string DefaultViewUrl => Web.Path + "/Lists/" + Title + "/AllItems.aspx";
        public SPNamedCollection<SPView> Views => new SPNamedCollection<SPView>(element.Elements("View").Select(v => new SPView(v)), v => v.Title);
        public SPFieldCollection Fields => new SPFieldCollection(element.Elements("Field").Select(f => new SPField(f)));
        public SPListItemCollection Items => GetItems(new SPQuery());

        /// <summary>
        /// Holds only the display form, whereas SharePoint's list forms also include the new and
        /// edit forms.
        /// </summary>
        public Dictionary<PAGETYPE, SPForm> Forms => new Dictionary<PAGETYPE, SPForm>
        {
            { PAGETYPE.PAGE_DISPLAYFORM, new SPForm { Url = "Lists/" + Title + "/DispForm.aspx" } }
        };

        /// <summary>Read="false" on the list takes the current user's right to read it away: its items are then not returned.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissions) => (bool?)element.Attribute("Read") ?? true;

        public SPListItemCollection GetItems(SPView view) => GetItems(new SPQuery { Query = view.Query });

        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only the Where element is used: an OrderBy, which SharePoint applies, is ignored
            // here, and items stay in file order.
            XElement where = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where");
            SPFieldCollection fields = Fields;
            return new SPListItemCollection(element.Elements("Item").Select(i => new SPListItem(this, fields, i))
                .Where(item => DoesUserHavePermissions(SPBasePermissions.ViewListItems) && (where == null || Matches(where.Elements().Single(), item))).ToList());
        }

        /// <summary>
        /// Only And, Or, Eq, Neq, Lt, Gt, Leq, Geq, Contains and BeginsWith are known. Other CAML
        /// elements that SharePoint accepts, such as IsNull or In, throw here.
        /// </summary>
        static bool Matches(XElement condition, SPListItem item)
        {
            switch (condition.Name.LocalName)
            {
                case "And": return condition.Elements().All(c => Matches(c, item));
                case "Or": return condition.Elements().Any(c => Matches(c, item));
            }
            object value = item[(string)condition.Element("FieldRef").Attribute("Name")];
            string text = (string)condition.Element("Value");
            string valueText = Convert.ToString(value, CultureInfo.InvariantCulture);
            int order = value is DateTime date ? date.CompareTo(DateTime.Parse(text, CultureInfo.InvariantCulture))
                : value is double number ? number.CompareTo(double.Parse(text, CultureInfo.InvariantCulture))
                : value is bool flag ? flag.CompareTo(text == "1" || text.ToLower() == "true")
                : string.Compare(valueText, text, StringComparison.OrdinalIgnoreCase);
            switch (condition.Name.LocalName)
            {
                case "Eq": return order == 0;
                case "Neq": return order != 0;
                case "Lt": return order < 0;
                case "Gt": return order > 0;
                case "Leq": return order <= 0;
                case "Geq": return order >= 0;
                case "Contains": return valueText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return valueText.StartsWith(text, StringComparison.OrdinalIgnoreCase);
            }
            throw new ArgumentException("Unsupported CAML element <" + condition.Name + ">.");
        }
    }

    public class SPListItem
    {
        readonly SPList list;
        readonly XElement element;

        internal SPListItem(SPList list, SPFieldCollection fields, XElement element)
        {
            this.list = list;
            Fields = fields;
            this.element = element;
        }

        public int ID => (int)element.Attribute("ID");
        public SPFieldCollection Fields { get; }

        public SPAttachmentCollection Attachments
        {
            get
            {
                string folder = "/Lists/" + list.Title + "/Attachments/" + ID + "/";
                return new SPAttachmentCollection(HttpContext.Current.Server.MapPath("~" + list.Web.Path + folder), list.Web.Url + folder);
            }
        }

        /// <summary>A field's value, by internal or display name, of the type SharePoint gives it.</summary>
        public object this[string name]
        {
            get
            {
                SPField field = Fields.GetField(name);
                if (field.Type == SPFieldType.Attachments)
                    return Attachments.Count > 0;
                string text = (string)element.Attribute(field.InternalName);
                if (text == null)
                    return null;
                switch (field.Type)
                {
                    case SPFieldType.DateTime: return DateTime.Parse(text, CultureInfo.InvariantCulture);
                    case SPFieldType.Number: return double.Parse(text, CultureInfo.InvariantCulture);
                    case SPFieldType.Boolean: return text == "1" || text.ToLower() == "true";
                    default: return text;
                }
            }
        }
    }
}
