using Xamarin.Forms;

namespace BrileRen.Controls
{
    /// <summary>
    /// The forms' entry; its look comes from the styles.
    /// </summary>
    public class ExtendedEntry : Entry
    {
    }
}
