// Stand-in for the TFS client object model: version control, computed from the collection's XML
// file (see CollectionData and README.md): <Item>, <Label>, <Workspace> and <Shelveset> elements.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType
    {
        None,
        OneLevel,
        Full
    }

    public enum DeletedState
    {
        NonDeleted,
        Deleted,
        Any
    }

    public enum ItemType
    {
        Any,
        Folder,
        File
    }

    public abstract class VersionSpec
    {
        public static readonly VersionSpec Latest = new LatestVersionSpec();
    }

    public sealed class LatestVersionSpec : VersionSpec
    {
    }

    public sealed class LabelVersionSpec : VersionSpec
    {
        public LabelVersionSpec(string label, string scope)
        {
            Label = label;
            Scope = scope;
        }

        public string Label { get; private set; }

        public string Scope { get; private set; }
    }

    public class VersionControlServer
    {
        private readonly CollectionData _data;

        internal VersionControlServer(CollectionData data)
        {
            _data = data;
        }

        /// <summary>
        /// The computer argument is ignored, so workspaces are filtered only by name and owner,
        /// whereas TFS also filters by computer.
        /// </summary>
        public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
        {
            return _data.Root.Elements("Workspace")
                .Where(w => CollectionData.Matches(workspaceName, CollectionData.Text(w, "name"))
                    && CollectionData.Matches(workspaceOwner, CollectionData.Text(w, "owner")))
                .Select(w => new Workspace(_data, w))
                .ToArray();
        }

        public Shelveset[] QueryShelvesets(string shelvesetName, string shelvesetOwner)
        {
            return _data.Root.Elements("Shelveset")
                .Where(s => CollectionData.Matches(shelvesetName, CollectionData.Text(s, "name"))
                    && CollectionData.Matches(shelvesetOwner, CollectionData.Text(s, "owner")))
                .Select(s => new Shelveset(s))
                .ToArray();
        }

        public void DeleteShelveset(Shelveset shelveset)
        {
            _data.Root.Elements("Shelveset")
                .Where(s => CollectionData.Text(s, "name") == shelveset.Name && CollectionData.Text(s, "owner") == shelveset.OwnerName)
                .Remove();
            _data.Save();
        }

        /// <summary>
        /// Labels by name, scope (the label's scope lies under it) and owner; null matches every one.
        /// </summary>
        public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems)
        {
            return _data.Root.Elements("Label")
                .Where(l => CollectionData.Matches(labelName, CollectionData.Text(l, "name"))
                    && (labelScope == null || IsUnder(CollectionData.Text(l, "scope"), labelScope, RecursionType.Full))
                    && CollectionData.Matches(owner, CollectionData.Text(l, "owner")))
                .Select(l => new VersionControlLabel(l, includeItems))
                .ToArray();
        }

        public int GetLatestChangesetId()
        {
            return _data.Root.Elements("Changeset").Select(c => CollectionData.Number(c, "id")).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The root branches (those without a parent), with their child branches as deep as the
        /// recursion goes.
        /// </summary>
        public BranchObject[] QueryRootBranchObjects(RecursionType recursion)
        {
            var branches = _data.Root.Elements("Branch").ToList();
            var found = branches.Where(b => CollectionData.Text(b, "parent") == null).ToList();
            for (var level = found; recursion != RecursionType.None && level.Count > 0; )
            {
                var parents = level.Select(b => CollectionData.Text(b, "path")).ToList();
                level = branches.Where(b => parents.Contains(CollectionData.Text(b, "parent"))).ToList();
                found.AddRange(level);
                if (recursion == RecursionType.OneLevel)
                {
                    break;
                }
            }
            // Branches carry only their path here, while the TFS BranchObject also carries branch
            // properties such as its owner and parent.
            return found.Select(b => new BranchObject(CollectionData.Text(b, "path"))).ToArray();
        }

        public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType)
        {
            var items = ItemsAt(version)
                .Select(e => new Item(e))
                .Where(i => IsUnder(i.ServerItem, path, recursion)
                    && (deletedState == DeletedState.Any || (deletedState == DeletedState.Deleted) == (i.DeletionId != 0))
                    && (itemType == ItemType.Any || itemType == i.ItemType))
                .OrderBy(i => i.ServerItem, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            return new ItemSet(items);
        }

        public void DownloadFile(string serverPath, string localFileName)
        {
            DownloadFile(serverPath, 0, VersionSpec.Latest, localFileName);
        }

        /// <summary>
        /// Writes the content of the item at that path, deletion id and version to the local
        /// file, creating its folder.
        /// </summary>
        public void DownloadFile(string serverPath, int deletionId, VersionSpec version, string localFileName)
        {
            var item = ItemsAt(version).FirstOrDefault(e =>
                String.Equals(CollectionData.Text(e, "path"), serverPath, StringComparison.OrdinalIgnoreCase)
                && CollectionData.Number(e, "deletionId") == deletionId);
            if (item == null)
            {
                throw new FileNotFoundException("No item " + serverPath + " exists at that version.");
            }
            if (CollectionData.Flag(item, "destroyed"))
            {
                throw new InvalidOperationException("The content of " + serverPath + " has been destroyed.");
            }

            string folder = Path.GetDirectoryName(localFileName);
            if (!String.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Writes the element's text as the content, rather than the stored bytes of the file
            // that TFS downloads.
            File.WriteAllText(localFileName, item.Value);
        }

        /// <summary>
        /// The item elements at a version: the latest ones, or those of the label a label version
        /// names.
        /// </summary>
        private XElement[] ItemsAt(VersionSpec version)
        {
            // Every version other than a label version yields the latest items, while TFS resolves
            // each kind of version spec to that point in history.
            var label = version as LabelVersionSpec;
            if (label == null)
            {
                return _data.Root.Elements("Item").ToArray();
            }
            return _data.Root.Elements("Label")
                .Where(l => CollectionData.Matches(label.Label, CollectionData.Text(l, "name"))
                    && CollectionData.Matches(label.Scope, CollectionData.Text(l, "scope")))
                .SelectMany(l => l.Elements("Item"))
                .ToArray();
        }

        /// <summary>
        /// Whether a server path is the given path, or lies under it as far as the recursion goes.
        /// </summary>
        internal static bool IsUnder(string serverItem, string path, RecursionType recursion)
        {
            string root = path.TrimEnd('/');
            if (String.Equals(serverItem, root, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (recursion == RecursionType.None || !serverItem.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return recursion == RecursionType.Full || serverItem.IndexOf('/', root.Length + 1) < 0;
        }
    }

    public class Workspace
    {
        private readonly CollectionData _data;
        private readonly XElement _element;

        internal Workspace(CollectionData data, XElement element)
        {
            _data = data;
            _element = element;
        }

        public string Name
        {
            get { return CollectionData.Text(_element, "name"); }
        }

        public string OwnerName
        {
            get { return CollectionData.Text(_element, "owner"); }
        }

        public DateTime LastAccessDate
        {
            get { return CollectionData.Date(_element, "lastAccess"); }
        }

        /// <summary>
        /// Deletes the workspace from the server; false when it no longer exists.
        /// </summary>
        public bool Delete()
        {
            if (_element.Parent == null)
            {
                return false;
            }
            _element.Remove();
            _data.Save();
            return true;
        }
    }

    public class Shelveset
    {
        internal Shelveset(XElement element)
        {
            Name = CollectionData.Text(element, "name");
            OwnerName = CollectionData.Text(element, "owner");
            CreationDate = CollectionData.Date(element, "created");
        }

        public string Name { get; private set; }

        public string OwnerName { get; private set; }

        public DateTime CreationDate { get; private set; }
    }

    public class Item
    {
        internal Item(XElement element)
        {
            ServerItem = CollectionData.Text(element, "path");
            ItemType = CollectionData.Text(element, "type") == "Folder" ? ItemType.Folder : ItemType.File;
            CheckinDate = CollectionData.Date(element, "checkin");
            DeletionId = CollectionData.Number(element, "deletionId");
            IsContentDestroyed = CollectionData.Flag(element, "destroyed");
        }

        public string ServerItem { get; private set; }

        public ItemType ItemType { get; private set; }

        public DateTime CheckinDate { get; private set; }

        public int DeletionId { get; private set; }

        public bool IsContentDestroyed { get; private set; }
    }

    public class ItemSet
    {
        internal ItemSet(Item[] items)
        {
            Items = items;
        }

        public Item[] Items { get; private set; }
    }

    public class VersionControlLabel
    {
        internal VersionControlLabel(XElement element, bool includeItems)
        {
            Name = CollectionData.Text(element, "name");
            Scope = CollectionData.Text(element, "scope");
            OwnerDisplayName = CollectionData.Text(element, "owner");
            Comment = CollectionData.Text(element, "comment");
            LastModifiedDate = CollectionData.Date(element, "modified");
            Items = includeItems ? element.Elements("Item").Select(e => new Item(e)).ToArray() : null;
        }

        public string Name { get; private set; }

        public string Scope { get; private set; }

        public string OwnerDisplayName { get; private set; }

        public string Comment { get; private set; }

        public DateTime LastModifiedDate { get; private set; }

        public Item[] Items { get; private set; }
    }

    public class BranchObject
    {
        internal BranchObject(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
