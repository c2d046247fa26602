// Stand-in for the TFS client object model: the configuration server (the application tier) and
// its collections, which are the collection files in $TFS_STANDIN_DATA (see CollectionData and
// README.md), and the web access hyperlinks under a collection's URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsConfigurationServer : IDisposable
    {
        private readonly Uri _uri;

        public TfsConfigurationServer(Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Only checks that the data folder exists and sends no credentials, unlike TFS, which
        /// authenticates the user against the server.
        /// </summary>
        public void EnsureAuthenticated()
        {
            if (!Directory.Exists(CollectionData.DataFolder))
            {
                throw new WebException("Unable to connect to the remote server " + _uri, WebExceptionStatus.ConnectFailure);
            }
        }

        /// <summary>
        /// Serves only ITeamProjectCollectionService and throws NotSupportedException for any other
        /// type, whereas the TFS configuration server offers many more services.
        /// </summary>
        public T GetService<T>()
        {
            if (typeof(T) == typeof(ITeamProjectCollectionService))
            {
                return (T)(object)new TeamProjectCollectionService();
            }
            throw new NotSupportedException("The stand-in has no service " + typeof(T).FullName);
        }

        public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId)
        {
            var collection = new TeamProjectCollectionService().GetCollections(ServiceHostFilterFlags.None).First(c => c.Id == collectionId);
            return new TfsTeamProjectCollection(new Uri(_uri.ToString().TrimEnd('/') + "/" + Uri.EscapeDataString(collection.Name)));
        }

        /// <summary>
        /// Does nothing here, since there is no connection to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Web access URLs, under the collection's URL.
    /// </summary>
    public class TswaClientHyperlinkService
    {
        private readonly string _web;

        internal TswaClientHyperlinkService(Uri collectionUri)
        {
            _web = collectionUri.ToString().TrimEnd('/') + "/web/";
        }

        public Uri GetHomeUrl()
        {
            return new Uri(_web);
        }

        public Uri GetWorkItemEditorUrl(int workItemId)
        {
            return new Uri(_web + "wi.aspx?id=" + workItemId);
        }

        public Uri GetWorkItemWiqlQueryEditorUrl(Uri projectUri, string wiql, string name)
        {
            return QueryUrl("qe.aspx", projectUri, wiql, name);
        }

        public Uri GetWorkItemWiqlQueryResultsUrl(Uri projectUri, string wiql, string name)
        {
            return QueryUrl("qr.aspx", projectUri, wiql, name);
        }

        private Uri QueryUrl(string page, Uri projectUri, string wiql, string name)
        {
            return new Uri(_web + page + "?puri=" + Uri.EscapeDataString(projectUri.ToString())
                + "&wiql=" + Uri.EscapeDataString(wiql) + "&name=" + Uri.EscapeDataString(name));
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum ServiceHostFilterFlags
    {
        None = 0
    }

    public enum TeamFoundationServiceHostStatus
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Pausing,
        Paused
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public interface ITeamProjectCollectionService
    {
        IList<TeamProjectCollection> GetCollections(ServiceHostFilterFlags filterFlags);
    }

    /// <summary>
    /// The collections are the collection files of the data folder: a root &lt;Collection id
    /// state serviced&gt; each (id derived from the name when left out, state Started and not
    /// being serviced by default).
    /// </summary>
    internal class TeamProjectCollectionService : ITeamProjectCollectionService
    {
        /// <summary>
        /// The filter flags are ignored here, whereas TFS uses them to choose which servicing
        /// details come back.
        /// </summary>
        public IList<TeamProjectCollection> GetCollections(ServiceHostFilterFlags filterFlags)
        {
            var collections = new List<TeamProjectCollection>();
            foreach (string file in Directory.GetFiles(Microsoft.TeamFoundation.Client.CollectionData.DataFolder, "*.xml").OrderBy(f => f))
            {
                XElement root = XDocument.Load(file).Root;
                if (root.Name != "Collection")
                {
                    continue;
                }
                string name = Path.GetFileNameWithoutExtension(file);
                string id = (string)root.Attribute("id");
                collections.Add(new TeamProjectCollection
                {
                    Name = name,
                    Id = id != null ? new Guid(id) : new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(name))),
                    State = (TeamFoundationServiceHostStatus)Enum.Parse(typeof(TeamFoundationServiceHostStatus), (string)root.Attribute("state") ?? "Started"),
                    IsBeingServiced = (bool?)root.Attribute("serviced") ?? false,
                });
            }
            return collections;
        }
    }

    public class TeamProjectCollection
    {
        public string Name { get; internal set; }

        public Guid Id { get; internal set; }

        public TeamFoundationServiceHostStatus State { get; internal set; }

        public bool IsBeingServiced { get; internal set; }
    }
}
