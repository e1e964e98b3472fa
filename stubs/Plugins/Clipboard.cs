// Stand-in for Xam.Plugins.Clipboard (Plugin.Clipboard): the clipboard keeps the text in memory.
namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static ClipboardImplementation Current { get; } = new ClipboardImplementation();
    }

    public class ClipboardImplementation
    {
        string text;

        public void SetText(string text)
        {
            this.text = text;
        }

        // The last text set, or null.
        public string GetText()
        {
            return text;
        }
    }
}
