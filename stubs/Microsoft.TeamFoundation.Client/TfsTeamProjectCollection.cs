// Stand-in for the TFS client object model: the connection to a team project collection; its
// services work on the collection's XML file (see CollectionData).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public static class TfsTeamProjectCollectionFactory
    {
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri collectionUri)
        {
            return new TfsTeamProjectCollection(collectionUri);
        }
    }

    public class TfsTeamProjectCollection : IDisposable
    {
        private readonly Uri _uri;
        private CollectionData _data;

        public TfsTeamProjectCollection(Uri uri)
        {
            _uri = uri;
        }

        internal CollectionData Data
        {
            get
            {
                EnsureAuthenticated();
                return _data;
            }
        }

        public string Name
        {
            get { return CollectionData.NameOf(_uri); }
        }

        /// <summary>
        /// The identity comes from the collection file's user attribute, not from the account the
        /// connection authenticated.
        /// </summary>
        public TeamFoundationIdentity AuthorizedIdentity
        {
            get { return new TeamFoundationIdentity(CollectionData.Text(Data.Root, "user")); }
        }

        /// <summary>
        /// Only loads the collection's XML file once, with no credentials, and a missing file
        /// throws WebException, where TFS would authenticate against the server.
        /// </summary>
        public void EnsureAuthenticated()
        {
            if (_data == null)
            {
                _data = CollectionData.Load(_uri);
            }
        }

        /// <summary>
        /// Only six service types are served, and each call creates a new service object; any other
        /// type throws NotSupportedException, unlike TFS, which offers many more services.
        /// </summary>
        public T GetService<T>()
        {
            return (T)CreateService(typeof(T));
        }

        private object CreateService(Type type)
        {
            if (type == typeof(VersionControlServer))
            {
                return new VersionControlServer(Data);
            }
            if (type == typeof(IBuildServer))
            {
                return new BuildServer(Data);
            }
            if (type == typeof(WorkItemStore))
            {
                return new WorkItemStore(Data);
            }
            if (type == typeof(ITestManagementService))
            {
                return new TestManagementService(Data);
            }
            if (type == typeof(TfsTeamService))
            {
                return new TfsTeamService(Data);
            }
            if (type == typeof(TswaClientHyperlinkService))
            {
                return new TswaClientHyperlinkService(_uri);
            }
            throw new NotSupportedException("The stand-in has no service " + type.FullName);
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// The teams of the team projects: each &lt;Project&gt;'s &lt;Team name&gt; children.
    /// </summary>
    public class TfsTeamService
    {
        private readonly CollectionData _data;

        internal TfsTeamService(CollectionData data)
        {
            _data = data;
        }

        public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
        {
            return _data.Root.Elements("Project")
                .Where(p => new Project(p).Uri.ToString() == projectUri)
                .SelectMany(p => p.Elements("Team"))
                .Select(t => new TeamFoundationTeam(CollectionData.Text(t, "name")))
                .ToArray();
        }
    }

    public class TeamFoundationTeam
    {
        internal TeamFoundationTeam(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public class TeamFoundationIdentity
    {
        internal TeamFoundationIdentity(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
