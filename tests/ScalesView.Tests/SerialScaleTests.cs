/*
 * UI tests that start the main window in a temporary home, create tiles for serial scales and poll
 * each tile's weight text and NET indicator until Stub-set readings appear. They cover the search
 * menu finding exactly three serial scales and the BK tile hiding on silence or short lines and
 * coming back. They also check that disabling the driver frees the port (counted from this
 * process's /proc entries), that protocol 2 and standard tiles show errors, and that
 * double-clicking opens the enlarged view.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ScalesView.Tests
{
    /// <summary>
    /// Tiles and search on the serial stand-ins of stubs/run: BK on /dev/ttyUSB0, protocol 2 on
    /// /dev/ttyUSB1, standard on /dev/ttyUSB2, protocol 100 on /dev/ttyUSB3.
    /// </summary>
    public class SerialScaleTests
    {
        /// <summary>
        /// Polls until the text and the LED state both match, where 2 means NET lit and 0 means
        /// none. On failure the message gives what the tile showed last.
        /// </summary>
        static void Shows(ScaleForm tile, string weight, bool net)
        {
            Assert.True(Stub.WaitFor(() => tile.GetScaleWeight() == weight && tile.GetScaleLeds() == (net ? 2 : 0)),
                string.Format("tile shows {0}, NET {1}", tile.GetScaleWeight(), tile.GetScaleLeds()));
        }

        /// <summary>
        /// How many of this process's open files are the pty behind the port.
        /// </summary>
        static int OpenCount(string port)
        {
            // Lists this process's descriptors and counts links ending in the port's resolved
            // path, since readlink -f follows the port name to the pty it points at.
            Process sh = Process.Start(new ProcessStartInfo("sh", string.Format(
                "-c 'ls -l /proc/{0}/fd | grep -c \" $(readlink -f {1})$\"'", Process.GetCurrentProcess().Id, port))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // grep -c prints the count with a trailing newline, which int.Parse accepts by
            // default.
            return int.Parse(sh.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void SearchMenuMakesOneTilePerSerialScale()
        {
            Stub.Set("bk", "");
            using (new TempHome())
            {
                MainScalesView form = Windows.Start();
                // The menu handler is called directly, and the tiles are sorted by text so the
                // order of discovery does not matter.
                Private.Call(form, "MenuSearchNewScales_Click", form, EventArgs.Empty);
                // /dev/ttyUSB3, the protocol 100 port, is not expected among the tiles.
                Assert.Equal(new[] { "/dev/ttyUSB0 Protokol_BK", "/dev/ttyUSB1 Protokol_2", "/dev/ttyUSB2 Protokol_stndr" },
                    form.mScaleForm.Select(t => t.mScaleInfo.Connection + " " + t.mScaleInfo.ScaleProtokol).OrderBy(s => s));
            }
        }

        [Fact]
        public void BKTileShowsTheStreamedReadingHidesWhenItStopsOrIsCutReturnsAndFreesItsPortWhenDisabled()
        {
            Stub.Set("bk", "weight=1.234 unit=kg stable=1 net=0");
            using (new TempHome())
            {
                ScaleForm tile = Windows.Tile(Windows.Start(), ScaleData.Protocols.Protokol_BK, "/dev/ttyUSB0");
                Shows(tile, "1.234 кг", false);
                Stub.Set("bk", "weight=-12.50 unit=g stable=1 net=1");
                Shows(tile, "-12.50 г", true);

                // The stream stops, so the tile must hide within 8 s and then reappear within 15 s
                // once readings resume.
                Stub.Set("bk", "pause=1");
                Assert.True(Stub.WaitFor(() => !tile.Visible, 8000));
                Stub.Set("bk", "weight=2.500 unit=kg stable=0 net=0");
                Assert.True(Stub.WaitFor(() => tile.Visible, 15000));
                // With stable=0 the unit is replaced by three spaces.
                Shows(tile, "2.500   ", false);

                // Lines that end after the stability and gross/net fields are rejected.
                Stub.Set("bk", "weight= unit=");
                // Empty weight and unit fields leave a line the parser refuses.
                Assert.True(Stub.WaitFor(() => !tile.Visible, 8000));
                Stub.Set("bk", "weight=1.234 unit=kg");
                Assert.True(Stub.WaitFor(() => tile.Visible, 15000));

                // Disabling the driver lets go of the port at once, not only when the reader's
                // 2 s timeout closes it (under Mono, where no event keeps reading).
                tile.SetEnableDriver(false);
                // The pty must be released within 1 s.
                Assert.True(Stub.WaitFor(() => OpenCount("/dev/ttyUSB0") == 0, 1000));
            }
        }

        /// <summary>
        /// Protocol 2 with division code 1 shows four decimals (-10000 becomes "-1.0000"), while
        /// standard with 4 shows two (1250 becomes "12.50"). After error=1 the tile shows the error
        /// text with NET still lit.
        /// </summary>
        [Theory]
        [InlineData("p2", ScaleData.Protocols.Protokol_2, "/dev/ttyUSB1", "weight=-10000 division=1 net=1", "-1.0000 кг")]
        [InlineData("stndr", ScaleData.Protocols.Protokol_stndr, "/dev/ttyUSB2", "weight=1250 division=4 net=1", "12.50 кг")]
        public void Protocol2AndStandardTilesShowWeightNetAndError21(string stub, ScaleData.Protocols protocol, string port, string reading, string weight)
        {
            Stub.Set(stub, reading);
            using (new TempHome())
            {
                ScaleForm tile = Windows.Tile(Windows.Start(), protocol, port);
                Shows(tile, weight, true);
                Stub.Set(stub, "error=1");
                Shows(tile, "Ошибка!", true);
            }
        }

        [Fact]
        public void DoubleClickShowsTheEnlargedViewWithTheMainWindowMinimizedMeanwhile()
        {
            Stub.Set("bk", "weight=0.75 unit=kg stable=1 net=1");
            using (new TempHome())
            {
                MainScalesView form = Windows.Start();
                ScaleForm tile = Windows.Tile(form, ScaleData.Protocols.Protokol_BK, "/dev/ttyUSB0");
                Shows(tile, "0.75 кг", true);
                // For each ScaleSingleView shown, the hook records its weight label text, the
                // visibility of lNet and the main window's state, joined by "|". It records
                // nothing for other forms.
                using (MessageBoxes views = new MessageBoxes(f => f is ScaleSingleView
                    ? string.Join("|", ((Label)Private.Get(f, "tWeight")).Text, ((Label)Private.Get(f, "lNet")).Visible, form.WindowState)
                    : null))
                {
                    Private.Call(tile, "tWeight_MouseDoubleClick", tile, null);
                    // Exactly one view was opened. It showed the tile's reading with NET lit while
                    // the main window was minimized.
                    Assert.Equal(new[] { "0.75 кг|True|Minimized" }, views.Texts);
                }
                // Once the view is gone, the main window must return to Normal.
                Assert.True(Stub.WaitFor(() => form.WindowState == FormWindowState.Normal));
            }
        }
    }
}
