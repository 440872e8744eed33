using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace Desktop.WinForms.Tests;

public sealed class JsonDocumentFormTests
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly List<(Exception Error, string Operation)> _failures = new();

    private JsonDocumentForm Open(string json, bool closeWhileReading = false)
    {
        Directory.CreateDirectory(_folder);
        string path = Path.Combine(_folder, "data.json");
        File.WriteAllText(path, json);
        JsonDocumentForm form = new(path, (ex, operation) => _failures.Add((ex, operation)), new WindowLayoutService(Path.Combine(_folder, "settings", "layout.json")));
        TreeView tree = Find<TreeView>(form);
        form.Show();
        if (closeWhileReading) form.Close();
        for (int i = 0; i < 500 && tree.Nodes.Count == 0 && _failures.Count == 0; i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }

        return form;
    }

    private static T Find<T>(Control parent) where T : Control =>
        parent.Controls.OfType<T>().FirstOrDefault() ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c is not null)!;

    private static string PaneText(Form form) => Find<TextBox>(form).Text.Replace("\r\n", "\n");

    [Fact]
    public void Open_ShowsTreeAndIndentedDocument()
    {
        using JsonDocumentForm form = Open("// comment\n{\"name\": \"x\", \"items\": [{}, 2,], \"none\": null,}");

        Assert.Equal("JSON - data.json", form.Text);
        TreeNode root = Find<TreeView>(form).Nodes.Cast<TreeNode>().Single();
        Assert.Equal("$", root.Text);
        Assert.True(root.IsExpanded);
        Assert.Same(root, root.TreeView.SelectedNode);
        Assert.Equal(new[] { "name: x", "items", "none: " }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal(new[] { "[0]", "[1]: 2" }, root.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal("{\n  \"name\": \"x\",\n  \"items\": [\n    {},\n    2\n  ],\n  \"none\": null\n}", PaneText(form));
    }

    [Fact]
    public void Open_ClosedWhileReadingParsesNoDocument()
    {
        using JsonDocumentForm form = Open(new string(' ', 1 << 24) + "{}", closeWhileReading: true);

        Assert.Null(form.GetType().GetField("_document", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form));
    }

    [Fact]
    public void Browse_SelectingNodeShowsItsJson()
    {
        using JsonDocumentForm form = Open("{\"items\": [1, 2]}");
        TreeView tree = Find<TreeView>(form);

        tree.SelectedNode = tree.Nodes[0].Nodes[0];

        Assert.Equal("[\n  1,\n  2\n]", PaneText(form));
    }

    [Fact]
    public void Browse_GlyphClickCollapsesExpandedNode()
    {
        using JsonDocumentForm form = Open("{\"a\": 1}");
        TreeView tree = Find<TreeView>(form);
        TreeNode root = tree.Nodes[0];
        int point = (root.Bounds.Top + root.Bounds.Height / 2) << 16 | (root.Bounds.Left - 12);
        MethodInfo wndProc = typeof(TreeView).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // A real left click on the root's glyph: button down, then up.
        foreach (int message in new[] { 0x201, 0x202 })
        {
            wndProc.Invoke(tree, new object[] { Message.Create(tree.Handle, message, (IntPtr)1, (IntPtr)point) });
        }

        Assert.False(root.IsExpanded);
    }

    [Fact]
    public void Failure_MalformedFileIsReportedOnceAndTreeStaysEmpty()
    {
        using JsonDocumentForm form = Open("{\"a\": [1, 2}");

        (Exception error, string operation) = Assert.Single(_failures);
        Assert.Equal("Open JSON document", operation);
        Assert.IsAssignableFrom<JsonException>(error);
        Assert.Empty(Find<TreeView>(form).Nodes);
    }

    [Fact]
    public void FileProperties_TabShowsTheFile()
    {
        using JsonDocumentForm form = Open("{}");

        TabPage page = Find<TabControl>(form).TabPages.Cast<TabPage>().Single(p => p.Text == "File properties");
        FileInfo file = Assert.IsType<FileInfo>(Find<PropertyGrid>(page).SelectedObject);
        Assert.Equal(Path.Combine(_folder, "data.json"), file.FullName);
    }

    [Fact]
    public void Layout_SplitterDistanceIsRememberedAcrossForms()
    {
        using (JsonDocumentForm form = Open("{}"))
        {
            SplitContainer split = Find<SplitContainer>(form);
            Assert.Equal(340, split.SplitterDistance);
            split.SplitterDistance = 420;
            form.Close();
        }

        using JsonDocumentForm reopened = Open("{}");
        Assert.Equal(420, Find<SplitContainer>(reopened).SplitterDistance);
    }
}
