// Stand-in for SharePoint 2010's lists and items (Microsoft.SharePoint.dll), held in memory, with
// the part of CAML that the solution's queries use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Only the columns named in the content file and ID exist in this stub, and a value keeps the
    /// type it was set with; SharePoint lists also carry built-in columns such as Created, and
    /// SharePoint converts a value to its field's type.
    /// </summary>
    public class SPList
    {
        private readonly SPWeb web;
        internal readonly string[] fields;
        internal readonly SortedDictionary<int, Dictionary<string, object>> rows = new SortedDictionary<int, Dictionary<string, object>>();
        internal int lastId;

        internal SPList(SPWeb web, string fields)
        {
            this.web = web;
            this.fields = fields.Split(',');
        }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, rows.Values.Select(r => new SPListItem(this, r))); }
        }

        public SPListItem GetItemById(int id)
        {
            if (!rows.ContainsKey(id)) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, rows[id]);
        }

        /// <summary>
        /// Evaluates the query's &lt;Where&gt; (Eq and nested And) and its &lt;OrderBy&gt; on one field.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> items = Items;
            XElement where = caml.Element("Where");
            if (where != null) items = items.Where(i => Matches(i, where.Elements().Single()));
            XElement order = caml.Element("OrderBy");
            // This stub sorts by the first FieldRef only and always ascending, ignoring the
            // Ascending attribute, which SharePoint honours.
            if (order != null) items = items.OrderBy(i => i[(string)order.Element("FieldRef").Attribute("Name")], Comparer<object>.Create(CompareValues));
            return new SPListItemCollection(this, items);
        }

        public void Delete()
        {
            web.Lists.Remove(web.Lists.First(l => l.Value == this).Key);
        }

        private static bool Matches(SPListItem item, XElement condition)
        {
            // This stub reads any condition other than And as an Eq on its FieldRef and Value,
            // matched without regard to case; SharePoint's CAML also has Neq, Lt, Gt, Contains and
            // other operators.
            if (condition.Name == "And") return condition.Elements().All(c => Matches(item, c));
            XElement value = condition.Element("Value");
            string type = (string)value.Attribute("Type");
            return string.Equals(Comparable(item[(string)condition.Element("FieldRef").Attribute("Name")], type), Comparable(value.Value, type), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A lookup value "id;#text" compares by its text, a number by its value; Boolean is 1 or 0.
        /// </summary>
        private static string Comparable(object value, string type)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            double number;
            if (type == "Lookup" && text.Contains(";#")) return text.Substring(text.IndexOf(";#") + 2);
            if (type == "Number" && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number.ToString(CultureInfo.InvariantCulture);
            return text;
        }

        private static int CompareValues(object a, object b)
        {
            string x = Convert.ToString(a, CultureInfo.InvariantCulture), y = Convert.ToString(b, CultureInfo.InvariantCulture);
            double m, n;
            if (double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out m) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) return m.CompareTo(n);
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items) : base(items)
        {
            this.list = list;
        }

        /// <summary>A new item of the list, stored only when its Update runs.</summary>
        public SPListItem Add()
        {
            return new SPListItem(list, new Dictionary<string, object>());
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, Dictionary<string, object> row)
        {
            this.list = list;
            values = new Dictionary<string, object>(row);
            if (!values.ContainsKey("Attachments")) values["Attachments"] = new SPAttachmentCollection();
        }

        public SPAttachmentCollection Attachments { get { return (SPAttachmentCollection)values["Attachments"]; } }

        public object this[string field]
        {
            get
            {
                object value;
                values.TryGetValue(Column(field), out value);
                return value;
            }
            set { values[Column(field)] = value; }
        }

        /// <summary>Stores the item; a new item gets the list's next ID.</summary>
        public void Update()
        {
            if (!values.ContainsKey("ID")) values["ID"] = ++list.lastId;
            list.rows[(int)values["ID"]] = new Dictionary<string, object>(values);
        }

        public void Delete()
        {
            list.rows.Remove((int)values["ID"]);
        }

        private string Column(string field)
        {
            if (field != "ID" && !list.fields.Contains(field)) throw new ArgumentException("Column '" + field + "' does not exist. It may have been deleted by another user.");
            return field;
        }
    }

    /// <summary>An item's attachments, by file name, with their bytes.</summary>
    public class SPAttachmentCollection : Dictionary<string, byte[]>
    {
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }
}
