using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Desktop.WinForms;

/// <summary>
/// Base of the windows that show one file: title, tabs, a file properties tab and failure reporting.
/// </summary>
public abstract class SharedFileDocumentForm : Form
{
    private readonly Action<Exception, string> _exceptionReporter;

    protected SharedFileDocumentForm(string path, Action<Exception, string> exceptionReporter, string documentKind)
    {
        FilePath = path;
        _exceptionReporter = exceptionReporter;
        Text = documentKind + " - " + Path.GetFileName(path);
        ClientSize = new Size(920, 640);
    }

    protected string FilePath { get; }

    protected TabControl CreateTabs() => new() { Dock = DockStyle.Fill };

    protected void AddPropertiesTab(TabControl tabs, string title)
    {
        TabPage page = new(title);
        page.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new FileInfo(FilePath) });
        tabs.TabPages.Add(page);
    }

    protected void HandleFailure(Exception ex, string operation) => _exceptionReporter(ex, operation);
}
