// Stand-in for FormsVideoLibrary's VideoSource, FileVideoSource and UriVideoSource: what a VideoPlayer plays,
// a file on the device or an address.
namespace FormsVideoLibrary
{
    public abstract class VideoSource
    {
        // True when there is nothing to play (no file name or address).
        internal abstract bool IsEmpty { get; }
    }

    public class FileVideoSource : VideoSource
    {
        public string File { get; set; }

        internal override bool IsEmpty => string.IsNullOrEmpty(File);
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }

        internal override bool IsEmpty => string.IsNullOrEmpty(Uri);
    }
}
