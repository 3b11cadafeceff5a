/*
 * Drives the main window through its load, help and resize paths inside a temporary home.
 * MessageBoxes closes each message box and records its text for the assertions. Each test starts
 * windows with Windows.Start, calls private handlers by reflection, then checks files, open forms
 * and tile positions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ScalesView.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void LoadWritesItsFilesRestoresThemAndWarnsOnAnUnreadableScaleFile()
        {
            using (TempHome home = new TempHome())
            using (MessageBoxes boxes = new MessageBoxes())
            {
                MainScalesView form = Windows.Start();
                Assert.StartsWith("ScalesView BK/2/Stndr v", form.Text);
                // The first start writes the form and key files even when none existed.
                Assert.True(File.Exists(home.File("Form.dat")) && File.Exists(home.File("Keys.dat")));
                form.Close();

                // An unreadable scale file gives exactly one E7005 warning, and the load replaces
                // the file's contents.
                File.WriteAllText(home.File("Scales.dat"), "not a scale table");
                Windows.Start().Close();
                Assert.Equal(new[] { "Ошибка чтения файла параметров весов (E7005)" }, boxes.Texts);
                Assert.NotEqual("not a scale table", File.ReadAllText(home.File("Scales.dat")));

                // This third start reads the rewritten file without warning, so only the earlier
                // text is recorded.
                Windows.Start().Close();
                Assert.Single(boxes.Texts);
            }
        }

        [Fact]
        public void HelpOpensThePageFromTheWorkingDirectoryOrSaysItIsMissing()
        {
            using (TempHome home = new TempHome())
            using (MessageBoxes boxes = new MessageBoxes())
            {
                MainScalesView form = Windows.Start();
                Private.Call(form, "MenuHelp_Click", form, EventArgs.Empty);
                Thread.Sleep(300);
                // With no help page in the working directory, the program shows a message and
                // opens no help window.
                Assert.Equal(new[] { "Файл справки отсутствует!" }, boxes.Texts);
                Assert.Empty(Application.OpenForms.OfType<F_Help>());

                File.WriteAllText(Path.Combine(home.Path, "SV_BK_support.htm"), "<html></html>");
                Private.Call(form, "MenuHelp_Click", form, EventArgs.Empty);
                // A second click with a help window already open does not open another one.
                Private.Call(form, "MenuHelp_Click", form, EventArgs.Empty);
                Assert.Single(Application.OpenForms.OfType<F_Help>());
                Assert.Single(boxes.Texts);
            }
        }

        [Fact]
        public void ResizeKeepsTheMinimumLaysTilesInAGridAndTheNextStartRestoresSizeAndPlace()
        {
            using (new TempHome())
            {
                MainScalesView form = Windows.Start();
                for (int i = 0; i < 4; i++)
                    form.mScaleForm.Add(Windows.Tile(form, ScaleData.Protocols.NoProtokol, ""));
                form.Size = new Size(500, 100);
                Private.Call(form, "MainScalesView_ResizeEnd", form, EventArgs.Empty);
                // A size below the minimum is raised to 860 by 260.
                Assert.Equal(new Size(860, 260), form.Size);

                form.Size = new Size(1000, 400);
                form.Location = new Point(40, 50);
                Private.Call(form, "MainScalesView_ResizeEnd", form, EventArgs.Empty);
                // (1000 + 10) / 260 = 3 columns.
                Assert.Equal(new[] { new Point(0, 0), new Point(260, 0), new Point(520, 0), new Point(0, 160) },
                    form.mScaleForm.Select(t => t.Location));
                // Closing stores the size and place that the next start restores.
                form.Close();

                form = Windows.Start();
                Assert.Equal(new Size(1000, 400), form.Size);
                Assert.Equal(new Point(40, 50), form.Location);
            }
        }
    }
}
