using System.IO;
using System.Windows.Forms;

namespace ScalesView
{
    /// <summary>
    /// Help window: the help page from the working directory in MyBrowse, which sends links that
    /// ask for a new window to the system browser.
    /// </summary>
    public class F_Help : Form
    {
        private MyBrowse wHelp;

        public F_Help(string _helpFile)
        {
            wHelp = new MyBrowse();
            wHelp.Dock = DockStyle.Fill;
            Controls.Add(wHelp);
            ClientSize = new System.Drawing.Size(800, 600);
            Text = "Справка";
            wHelp.Navigate(Path.GetFullPath(_helpFile));
        }
    }
}
