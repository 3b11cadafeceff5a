using System.Windows.Forms;

namespace ScalesView
{
    /// <summary>
    /// Port window of the main window, kept to the right of the scale tiles.
    /// </summary>
    public class ChangePort : Form
    {
    }
}
