// Stand-in for the TFS client object model: the server's content of one collection is the XML
// file $TFS_STANDIN_DATA/<collection name>.xml (the collection's name is the last segment of its
// URL). Queries are computed from it; saves and deletes write it back.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.Client
{
    internal class CollectionData
    {
        private readonly string _path;

        private CollectionData(string path)
        {
            _path = path;
            Root = XDocument.Load(path).Root;
        }

        public XElement Root { get; private set; }

        public static string DataFolder
        {
            get { return Environment.GetEnvironmentVariable("TFS_STANDIN_DATA") ?? "."; }
        }

        public static string NameOf(Uri url)
        {
            return Uri.UnescapeDataString(url.AbsolutePath.TrimEnd('/').Split('/').Last());
        }

        /// <summary>
        /// Loads the collection at the URL; a missing file fails like an unreachable server.
        /// </summary>
        public static CollectionData Load(Uri url)
        {
            string path = Path.Combine(DataFolder, NameOf(url) + ".xml");
            if (!File.Exists(path))
            {
                throw new WebException("Unable to connect to the remote server " + url, WebExceptionStatus.ConnectFailure);
            }
            return new CollectionData(path);
        }

        public void Save()
        {
            // Carriage returns in item content are written as &#xD;, so that the next load keeps them.
            using (XmlWriter writer = XmlWriter.Create(_path, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
            {
                Root.Document.Save(writer);
            }
        }

        public static string Text(XElement element, string attribute)
        {
            return (string)element.Attribute(attribute);
        }

        public static bool Flag(XElement element, string attribute)
        {
            return (bool?)element.Attribute(attribute) ?? false;
        }

        public static int Number(XElement element, string attribute)
        {
            return (int?)element.Attribute(attribute) ?? 0;
        }

        /// <summary>
        /// A date of the file (ISO 8601, e.g. 2024-05-01 or 2024-05-01T10:00:00Z) as local time.
        /// </summary>
        public static DateTime Date(XElement element, string attribute)
        {
            string text = Text(element, attribute);
            return text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether a value matches a query filter: a null filter matches everything; names compare
        /// case-insensitively.
        /// </summary>
        public static bool Matches(string filter, string value)
        {
            return filter == null || String.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
