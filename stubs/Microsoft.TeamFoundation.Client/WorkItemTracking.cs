// Stand-in for the TFS client object model: the work item store, computed from the collection's
// XML file (see CollectionData and README.md): <Project> elements with their <WorkItemType>s,
// store-wide <FieldDefinition>s and <WorkItem>s. Query evaluates the WIQL the tools send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Builds the whole store from the collection's XML when WorkItemStore is constructed, so
    /// projects, their work item types and the fields of each type are fixed from then on, while
    /// Query reads the file's WorkItem elements afresh on each call and wraps each in a new
    /// WorkItem. Field values are kept as strings in each WorkItem and are only written back into
    /// the XML elements, and then to disk, by BatchSave. Names of projects, types, fields and field
    /// values are matched ignoring case.
    /// </summary>
    public enum FieldType
    {
        String,
        Integer,
        DateTime,
        PlainText,
        Html,
        TreePath,
        History,
        Double,
        Guid,
        Boolean
    }

    /// <summary>
    /// Named items of the store (projects, types, field definitions), found by name ignoring case.
    /// </summary>
    public abstract class NamedCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items;
        private readonly Func<T, string> _nameOf;

        internal NamedCollection(IEnumerable<T> items, Func<T, string> nameOf)
        {
            _items = items.ToList();
            _nameOf = nameOf;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool Contains(string name)
        {
            return _items.Any(i => String.Equals(_nameOf(i), name, StringComparison.OrdinalIgnoreCase));
        }

        public T this[string name]
        {
            get
            {
                if (!Contains(name))
                {
                    throw new KeyNotFoundException(name + " does not exist.");
                }
                return _items.First(i => String.Equals(_nameOf(i), name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProjectCollection : NamedCollection<Project>
    {
        internal ProjectCollection(IEnumerable<Project> items) : base(items, p => p.Name)
        {
        }
    }

    public class WorkItemTypeCollection : NamedCollection<WorkItemType>
    {
        internal WorkItemTypeCollection(IEnumerable<WorkItemType> items) : base(items, t => t.Name)
        {
        }
    }

    public class FieldDefinitionCollection : NamedCollection<FieldDefinition>
    {
        internal FieldDefinitionCollection(IEnumerable<XElement> fields) : base(fields.Select(f => new FieldDefinition(f)), f => f.Name)
        {
        }
    }

    public class FieldDefinition
    {
        internal FieldDefinition(XElement element)
        {
            Name = CollectionData.Text(element, "name");
            FieldType = (FieldType)Enum.Parse(typeof(FieldType), CollectionData.Text(element, "type") ?? "String", true);
        }

        public string Name { get; private set; }

        public FieldType FieldType { get; private set; }
    }

    public class Project
    {
        internal Project(XElement element)
        {
            Name = CollectionData.Text(element, "name");
            Uri = new Uri("vstfs:///Classification/TeamProject/" + Uri.EscapeDataString(Name));
            WorkItemTypes = new WorkItemTypeCollection(element.Elements("WorkItemType").Select(t => new WorkItemType(t)));
        }

        public string Name { get; private set; }

        public Uri Uri { get; private set; }

        public WorkItemTypeCollection WorkItemTypes { get; private set; }
    }

    public class WorkItemType
    {
        internal WorkItemType(XElement element)
        {
            Name = CollectionData.Text(element, "name");
            FieldDefinitions = new FieldDefinitionCollection(element.Elements("Field"));
        }

        public string Name { get; private set; }

        public FieldDefinitionCollection FieldDefinitions { get; private set; }
    }

    public class WorkItemStore
    {
        private readonly CollectionData _data;

        internal WorkItemStore(CollectionData data)
        {
            _data = data;
            Projects = new ProjectCollection(data.Root.Elements("Project").Select(p => new Project(p)));
            FieldDefinitions = new FieldDefinitionCollection(data.Root.Elements("FieldDefinition"));
        }

        public ProjectCollection Projects { get; private set; }

        public FieldDefinitionCollection FieldDefinitions { get; private set; }

        public WorkItemCollection Query(string wiql)
        {
            return Query(wiql, new Dictionary<string, object>());
        }

        /// <summary>
        /// Evaluates SELECT ... FROM WorkItems [WHERE field op value AND ...], where op is =, &gt;
        /// or &gt;= and value a quoted string, a number, a date or an @parameter of the context.
        /// </summary>
        public WorkItemCollection Query(string wiql, IDictionary context)
        {
            // Only this subset of WIQL is understood: the real store also accepts OR, operators
            // such as < and <>, and ORDER BY, which here fail to match and throw
            // ArgumentException.
            var query = Regex.Match(wiql, @"^\s*SELECT\s+.+?\s+FROM\s+WorkItems\s*(?:WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
            {
                throw new ArgumentException("Invalid WIQL: " + wiql);
            }

            var conditions = new List<Func<WorkItem, bool>>();
            string where = query.Groups["where"].Value;
            var condition = new Regex(@"\G(?:^|\s+AND\s+)\[?(?<field>[\w.]+)\]?\s*(?<op>>=|=|>)\s*(?<value>""[^""]*""|'[^']*'|@\w+|\S+)", RegexOptions.IgnoreCase);
            for (int position = 0; position < where.Length; )
            {
                var match = condition.Match(where, position);
                if (!match.Success)
                {
                    throw new ArgumentException("Invalid WIQL: " + wiql);
                }
                string field = match.Groups["field"].Value;
                string op = match.Groups["op"].Value;
                object value = Literal(match.Groups["value"].Value, context);
                conditions.Add(w => Satisfies(Compare(w[field], value), op));
                position += match.Length;
            }

            return new WorkItemCollection(_data.Root.Elements("WorkItem")
                .Select(e => new WorkItem(this, e))
                .Where(w => conditions.All(c => c(w))));
        }

        public int QueryCount(string wiql)
        {
            return Query(wiql).Count;
        }

        /// <summary>
        /// Writes the items' field values back to the collection's file.
        /// </summary>
        public void BatchSave(WorkItem[] workItems)
        {
            foreach (var workItem in workItems)
            {
                workItem.WriteBack();
            }
            _data.Save();
        }

        internal FieldDefinitionCollection FieldsOf(string project, string type)
        {
            return Projects[project].WorkItemTypes[type].FieldDefinitions;
        }

        private static object Literal(string text, IDictionary context)
        {
            if (text.StartsWith("@"))
            {
                string name = text.Substring(1);
                if (!context.Contains(name))
                {
                    throw new ArgumentException("The query parameter @" + name + " has no value.");
                }
                return context[name];
            }
            if (text.StartsWith("\"") || text.StartsWith("'"))
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Compares as numbers when both are numbers, as dates when both are dates, else as text
        /// ignoring case.
        /// </summary>
        private static int Compare(object fieldValue, object literal)
        {
            string left = Convert.ToString(fieldValue, CultureInfo.InvariantCulture);
            string right = Convert.ToString(literal, CultureInfo.InvariantCulture);
            decimal leftNumber, rightNumber;
            DateTime leftDate, rightDate;
            if (Decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out leftNumber)
                && Decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out rightNumber))
            {
                return leftNumber.CompareTo(rightNumber);
            }
            if (DateTime.TryParse(left, CultureInfo.InvariantCulture, DateTimeStyles.None, out leftDate)
                && (DateTime.TryParse(right, CultureInfo.CurrentCulture, DateTimeStyles.None, out rightDate)
                    || DateTime.TryParse(right, CultureInfo.InvariantCulture, DateTimeStyles.None, out rightDate)))
            {
                return leftDate.CompareTo(rightDate);
            }
            return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Satisfies(int comparison, string op)
        {
            return op == "=" ? comparison == 0 : op == ">" ? comparison > 0 : comparison >= 0;
        }
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> _items;

        internal WorkItemCollection(IEnumerable<WorkItem> items)
        {
            _items = items.ToList();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator<WorkItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A work item; its field values are edited in memory and written back by BatchSave.
    /// </summary>
    public class WorkItem
    {
        private readonly WorkItemStore _store;
        private readonly XElement _element;
        private readonly Dictionary<string, string> _values;

        internal WorkItem(WorkItemStore store, XElement element)
        {
            _store = store;
            _element = element;
            _values = element.Elements("Field").ToDictionary(f => CollectionData.Text(f, "name"), f => f.Value, StringComparer.OrdinalIgnoreCase);
            _values["System.Id"] = CollectionData.Text(element, "id");
            _values["System.TeamProject"] = CollectionData.Text(element, "project");
            _values["System.WorkItemType"] = CollectionData.Text(element, "type");
        }

        public int Id
        {
            get { return Int32.Parse(_values["System.Id"], CultureInfo.InvariantCulture); }
        }

        public string ChangedBy
        {
            get { return (string)this["System.ChangedBy"]; }
        }

        public int AttachedFileCount
        {
            get
            {
                int count;
                return Int32.TryParse((string)this["System.AttachedFileCount"], out count) ? count : 0;
            }
        }

        /// <summary>
        /// A field's value; a field that was never set reads as null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                string value;
                // Values come back as the stored strings, so numbers and dates read as text and an
                // unknown field gives null, whereas the real WorkItem returns typed values and
                // throws for a field its type does not define.
                return _values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                _values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(_store.FieldsOf(_values["System.TeamProject"], _values["System.WorkItemType"])); }
        }

        /// <summary>
        /// Opens the item for editing; the stand-in keeps every item's values editable.
        /// </summary>
        public void PartialOpen()
        {
        }

        internal void WriteBack()
        {
            _element.Elements("Field").Remove();
            _element.Add(_values.Where(v => !v.Key.Equals("System.Id", StringComparison.OrdinalIgnoreCase)
                    && !v.Key.Equals("System.TeamProject", StringComparison.OrdinalIgnoreCase)
                    && !v.Key.Equals("System.WorkItemType", StringComparison.OrdinalIgnoreCase))
                .Select(v => new XElement("Field", new XAttribute("name", v.Key), v.Value)));
        }
    }

    public class FieldCollection
    {
        private readonly FieldDefinitionCollection _definitions;

        internal FieldCollection(FieldDefinitionCollection definitions)
        {
            _definitions = definitions;
        }

        public Field this[string name]
        {
            get { return new Field(_definitions[name]); }
        }
    }

    public class Field
    {
        internal Field(FieldDefinition definition)
        {
            FieldDefinition = definition;
        }

        public FieldDefinition FieldDefinition { get; private set; }
    }
}
