/*
 * Declares the command-line options as public fields whose Parameter attributes give the help
 * text, names, aliases, value names and whether each option is required. Program reads these
 * fields after Run parses the arguments.
 */
using ConsoleLibrary;

namespace TfsMoveDescriptions
{
    /// <summary>
    /// Command-line options for the move; fields with no ParameterName are matched by member name
    /// or Alias.
    /// </summary>
    public class TfsMoveDescriptionsArgs : ArgumentsBase
    {
        /// <summary>
        /// Exposed as Collection, with alias c, rather than by the field name; Program passes it to
        /// new Uri, so it must be an absolute URI.
        /// </summary>
        [Parameter(
            "URI of Team Project Collection.",
            ParameterName = "Collection",
            Alias = "c", ValueName = "<URL>",
            Required = true,
            ExampleUsage = "e.g. http://servername:8080/collection")]
        public string CollectionUri;

        [Parameter(
            "Name of the team project.",
            Alias = "p",
            ValueName = "<name>",
            Required = true)]
        public string TeamProject;

        [Parameter(
            "Name of work item type.",
            Alias = "wit",
            ValueName = "<name>",
            Required = true)]
        public string WorkItemType;

        /// <summary>
        /// Optional, and defaults to System.Description; Program rejects a source that is neither
        /// an Html nor a String field.
        /// </summary>
        [Parameter(
            "Name of source HTML field.",
            ExampleUsage = "(default: System.Description)",
            Required = false)]
        public string SourceField = "System.Description";

        /// <summary>
        /// Exposed as NewField; Program requires it to be an HTML field on the chosen work item
        /// type.
        /// </summary>
        [Parameter(
            "Name of new HTML field (= target).",
            ParameterName = "NewField",
            ValueName = "<name>",
            Required = true)]
        public string TargetField;

        /// <summary>
        /// Preview still scans and rewrites items in memory but skips the save.
        /// </summary>
        [Parameter(
            "If specified, it will only preview changes."
            , Required = false)]
        public bool Preview;

        /// <summary>
        /// A negative flag: leaving it out clears the source field after copying.
        /// </summary>
        [Parameter(
            "If specified, old field is not cleared."
            , Required = false)]
        public bool NoClear;

        /// <summary>
        /// Exposed as copyifempty; items whose target already has text are skipped entirely.
        /// </summary>
        [Parameter(
            "If specified, only copies value if target is empty."
            , ParameterName = "copyifempty"
            , Required = false)]
        public bool OnlyCopyIfTargetIsEmpty;
        
        /// <summary>
        /// Exposed as listids; the IDs are printed in preview mode as well.
        /// </summary>
        [Parameter(
            "If specified, lists the affected work item IDs."
            , ParameterName = "listids"
            , Required = false)]
        public bool ListWorkItemIDs;
    }
}
