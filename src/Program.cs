using System.Windows.Forms;

namespace Desktop.WinForms;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        WindowLayoutService layout = new(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Desktop.WinForms", "layout.json"));
        Application.Run(new JsonDocumentForm(
            args[0],
            (ex, operation) => MessageBox.Show(ex.Message, operation, MessageBoxButtons.OK, MessageBoxIcon.Error),
            layout));
    }
}
