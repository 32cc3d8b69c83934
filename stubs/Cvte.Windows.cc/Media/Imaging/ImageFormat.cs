// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
namespace Cvte.Windows.Media.Imaging
{
    /// <summary>
    /// The encoder an image is passed through.
    /// </summary>
    public enum ImageFormat
    {
        Png,
        Jpg,
    }
}
