/*
 * Shows a JSON file as an expandable tree next to a read-only pane that holds the indented JSON of
 * the selected node, with a second tab for file properties. The constructor only builds controls
 * and wires events. The file is read and parsed after the form is first shown. The parsed document
 * stays alive until the form closes, because every node's Tag holds a JsonElement that reads from
 * it.
 */
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Desktop.WinForms;

public sealed class JsonDocumentForm : SharedFileDocumentForm
{
    private readonly TreeView _tree;
    private readonly TextBox _content;
    /// <summary>
    /// Backs every JsonElement stored in the tree. It is disposed on FormClosed, so no element may
    /// be read after that.
    /// </summary>
    private JsonDocument? _document;

    public JsonDocumentForm(
        string path,
        Action<Exception, string> exceptionReporter,
        WindowLayoutService layout)
        : base(path, exceptionReporter, "JSON")
    {
        _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        _content = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            WordWrap = false,
            ScrollBars = ScrollBars.Both,
            Font = new Font("Consolas", 10F)
        };

        ArgumentNullException.ThrowIfNull(layout);
        TabControl tabs = CreateTabs();
        TabPage treeTab = new("JSON tree");
        SplitContainer split = new()
        {
            Size = new Size(900, 600),
            Dock = DockStyle.Fill,
            Panel1MinSize = 150,
            Panel2MinSize = 250
        };
        split.Panel1.Controls.Add(_tree);
        split.Panel2.Controls.Add(_content);
        treeTab.Controls.Add(split);
        tabs.TabPages.Add(treeTab);
        AddPropertiesTab(tabs, "File properties");
        Controls.Add(tabs);
        layout.TrackSplitterDistance(this, split, "JsonDocumentForm.Tree", 340);

        _tree.AfterSelect += (_, e) =>
        {
            // A node without a JsonElement tag leaves the pane's text unchanged.
            if (e.Node?.Tag is JsonElement element)
            {
                _content.Text = JsonSerializer.Serialize(element, new JsonSerializerOptions { WriteIndented = true });
            }
        };
        _tree.NodeMouseClick += (_, e) =>
        {
            TreeNode? node = e.Node;
            if (node is null) return;
            // Selection moves on any click; the tree itself expands or collapses a node whose
            // plus/minus glyph is clicked.
            _tree.SelectedNode = node;
        };

        // Loading here lets the window appear before the file is read. LoadAsync catches its own
        // exceptions, so none escape this async handler.
        Shown += async (_, _) => await LoadAsync();
        FormClosed += (_, _) => _document?.Dispose();
    }

    private async Task LoadAsync()
    {
        try
        {
            byte[] bytes = await File.ReadAllBytesAsync(FilePath);
            // A closed form disposes no document parsed now.
            if (IsDisposed) return;
            // Trailing commas and comments are accepted. Malformed JSON throws here and goes to
            // HandleFailure, which leaves the tree empty.
            _document = JsonDocument.Parse(bytes, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            TreeNode root = CreateNode("$", _document.RootElement);
            _tree.Nodes.Add(root);
            root.Expand();
            _tree.SelectedNode = root;
            _content.Text = JsonSerializer.Serialize(_document.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        catch (Exception ex)
        {
            HandleFailure(ex, "Open JSON document");
        }
    }

    /// <summary>
    /// Builds the subtree recursively, for example {"a":[1,"x"]} under "$" gives "a" with children
    /// "[0]: 1" and "[1]: x".
    /// </summary>
    private static TreeNode CreateNode(string name, JsonElement element)
    {
        TreeNode node = new(name) { Tag = element };
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    node.Nodes.Add(CreateNode(property.Name, property.Value));
                }

                break;
            case JsonValueKind.Array:
                // Counts elements from zero in enumeration order, so labels match array positions.
                int index = 0;
                foreach (JsonElement child in element.EnumerateArray())
                {
                    node.Nodes.Add(CreateNode($"[{index++}]", child));
                }

                break;
            default:
                // Only scalars get their value in the label, because containers show their
                // contents as child nodes.
                node.Text = name + ": " + element.ToString();
                break;
        }

        return node;
    }
}
