/*
 * Exercises TfsMoveDescriptions.exe, which moves one field's content into an HTML field on the
 * work items of one project and type. Projects Alpha and Beta share four field definitions of type
 * Html, String and Integer across their Bug and Task types. Five work items are arranged so that
 * only Alpha Bugs 1 and 2 have a System.Description to move. Tests run the tool through Move and
 * read values back from the stored XML with Field, so results are checked on the data and not only
 * on the output.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsMoveDescriptionsTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();

        public TfsMoveDescriptionsTests()
        {
            // The same field list goes into every work item type, so only the project and type
            // arguments decide which items are touched.
            const string fields = "<Field name='System.Description' type='Html' /><Field name='Custom.Steps' type='Html' />"
                + "<Field name='Custom.Notes' type='String' /><Field name='Custom.Count' type='Integer' />";
            _tfs.Write("Coll", "<Collection>"
                + "<Project name='Alpha'><WorkItemType name='Bug'>" + fields + "</WorkItemType><WorkItemType name='Task'>" + fields + "</WorkItemType></Project>"
                + "<Project name='Beta'><WorkItemType name='Bug'>" + fields + "</WorkItemType></Project>"
                + "<FieldDefinition name='System.Description' type='Html' /><FieldDefinition name='Custom.Steps' type='Html' />"
                + "<FieldDefinition name='Custom.Notes' type='String' /><FieldDefinition name='Custom.Count' type='Integer' />"
                + WorkItem(1, "Alpha", "Bug", "<Field name='System.Description'>&lt;b&gt;bold&lt;/b&gt;</Field>")
                + WorkItem(2, "Alpha", "Bug", "<Field name='System.Description'>second</Field><Field name='Custom.Steps'>existing</Field>")
                + WorkItem(3, "Alpha", "Bug", "<Field name='Custom.Notes'>a&lt;b&#10;&#9;c</Field>")
                + WorkItem(4, "Alpha", "Task", "<Field name='System.Description'>task</Field>")
                + WorkItem(5, "Beta", "Bug", "<Field name='System.Description'>beta</Field>")
                + "</Collection>");
        }

        public void Dispose()
        {
            _tfs.Dispose();
        }

        private static string WorkItem(int id, string project, string type, string fields)
        {
            return "<WorkItem id='" + id + "' project='" + project + "' type='" + type + "'>" + fields + "</WorkItem>";
        }

        /// <summary>
        /// Parses the collection on each call, so it reflects the latest run. Single throws if the
        /// id is absent or repeated. A field with no element yields an empty string, so a cleared
        /// field and a never-set field compare the same.
        /// </summary>
        private string Field(int id, string name)
        {
            var item = XDocument.Parse(_tfs.Read("Coll")).Root.Elements("WorkItem").Single(w => (int)w.Attribute("id") == id);
            return item.Elements("Field").Where(f => (string)f.Attribute("name") == name).Select(f => f.Value).SingleOrDefault() ?? "";
        }

        private ToolRun Move(string arguments)
        {
            return _tfs.Run("TfsMoveDescriptions.exe", "/collection:" + _tfs.Url("Coll") + " " + arguments);
        }

        [Fact]
        public void MovesTheDescriptionIntoTheNewField()
        {
            // Items 1 and 2 are updated; 3 has no description, 4 is a Task and 5 is in Beta. Item
            // 2 already had content, so that content is kept and followed by "<br><p>Old
            // description:</p>" and the moved text.
            var run = Move("/p:Alpha /wit:Bug /newfield:Custom.Steps");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Work Items updated: 2.", run.Output);
            Assert.Equal("<b>bold</b>", Field(1, "Custom.Steps"));
            Assert.Equal("", Field(1, "System.Description"));
            Assert.Equal("existing<br><p>Old description:</p>second", Field(2, "Custom.Steps"));
            Assert.Equal("", Field(2, "System.Description"));
            Assert.Equal("", Field(3, "Custom.Steps"));
            Assert.Equal("task", Field(4, "System.Description"));
            Assert.Equal("beta", Field(5, "System.Description"));
        }

        [Fact]
        public void PlainTextSource_IsHtmlEncoded()
        {
            // After XML decoding, Custom.Notes holds "a<b", a newline, a tab and "c". Because it
            // is a String field, < becomes &lt;, the newline becomes <br/> and the tab a space,
            // giving "a&lt;b<br/> c".
            var run = Move("/p:Alpha /wit:Bug /newfield:Custom.Steps /sourcefield:Custom.Notes");

            Assert.Contains("Source Field is String.", run.Output);
            Assert.Equal("a&lt;b<br/> c", Field(3, "Custom.Steps"));
            Assert.Equal("", Field(3, "Custom.Notes"));
        }

        [Fact]
        public void PreviewNoClearCopyIfEmptyAndListIds()
        {
            // A preview with /listids lists both ids and leaves item 1's target empty, as checked
            // before the next run.
            var preview = Move("/p:Alpha /wit:Bug /newfield:Custom.Steps /preview /listids");
            Assert.Equal("", Field(1, "Custom.Steps"));
            // With /copyifempty, only item 1 is affected because item 2's target already holds
            // "existing". /noclear keeps item 1's description. The trailing "\n" in the expected
            // id line proves 2 is not listed.
            var noClear = Move("/p:Alpha /wit:Bug /newfield:Custom.Steps /noclear /copyifempty /listids");

            Assert.Contains("No changed were made. Work Items found: 2.", preview.Output);
            Assert.Contains("Affected Work Item IDs: 1, 2", preview.Output);
            Assert.Contains("Affected Work Item IDs: 1\n", noClear.Output);
            Assert.Equal("<b>bold</b>", Field(1, "Custom.Steps"));
            Assert.Equal("<b>bold</b>", Field(1, "System.Description"));
            Assert.Equal("existing", Field(2, "Custom.Steps"));
        }

        /// <summary>
        /// Each bad project, type, field name or field type ends with exit code 2, and the
        /// collection text is unchanged. An Integer source field and a String target are refused.
        /// </summary>
        [Theory]
        [InlineData("/p:Gamma /wit:Bug /newfield:Custom.Steps", "valid team project")]
        [InlineData("/p:Alpha /wit:Epic /newfield:Custom.Steps", "valid work item type")]
        [InlineData("/p:Alpha /wit:Bug /newfield:Custom.Steps /sourcefield:Custom.None", "valid field name for parameter: sourceField")]
        [InlineData("/p:Alpha /wit:Bug /newfield:Custom.None", "valid field name for parameter: newField")]
        [InlineData("/p:Alpha /wit:Bug /newfield:Custom.Steps /sourcefield:Custom.Count", "The source field is not of a supported type.")]
        [InlineData("/p:Alpha /wit:Bug /newfield:Custom.Notes", "It has to be an HTML field.")]
        public void InvalidNamesAndTypes_AreRefused(string arguments, string warning)
        {
            string before = _tfs.Read("Coll");

            var run = Move(arguments);

            Assert.Equal(2, run.ExitCode);
            Assert.Contains(warning, run.Output);
            Assert.Equal(before, _tfs.Read("Coll"));
        }
    }
}
