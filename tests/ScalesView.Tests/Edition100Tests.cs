/*
 * Runs the 100 edition end to end against scale stubs whose readings each test rewrites through
 * Stub.Set. One test searches over a port typed into the menu box. The others drive protocol 100
 * tiles over TCP and serial and a 1C tile through weights, error codes and changed serial numbers.
 * Edition100 turns the static GlobalSettings switches on for one using block, resets them in
 * Dispose, and seeds each stub with a reading that has no error.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace ScalesView.Tests
{
    /// <summary>
    /// Switches GlobalSettings to the 100 edition for one test.
    /// </summary>
    sealed class Edition100 : IDisposable
    {
        public Edition100()
        {
            // The tests below expect 1.234 кг from a freshly seeded stub, before any weight is
            // set.
            Set(true, "ScalesView 100");
            Stub.Set("p100", "sn=12345 interface=2");
            Stub.Set("1c", "sn=34567 interface=2 protocol=1c");
            Stub.Set("p100serial", "sn=23456 interface=0");
        }

        static void Set(bool on, string name)
        {
            GlobalSettings.Name = name;
            // The chained assignment gives all three switches the same value, so they never
            // disagree.
            GlobalSettings.isProgName100 = GlobalSettings.isTCP_En = GlobalSettings.isP100_En = on;
        }

        public void Dispose()
        {
            // MainWindowTests expects this name at the start of the window title.
            Set(false, "ScalesView BK/2/Stndr");
        }
    }

    /// <summary>
    /// The 100 edition on the stand-ins of stubs/run: protocol 100 on 127.0.1.2:5001 and
    /// /dev/ttyUSB3, 1C on 127.0.1.3:5001.
    /// </summary>
    public class Edition100Tests
    {
        static string Text(ScaleForm tile, string label)
        {
            // GetField returns null for an unknown name, so a renamed label fails here with a
            // NullReferenceException.
            return ((Label)Private.Get(tile, label)).Text;
        }

        static void Shows(ScaleForm tile, string weight)
        {
            // The failure message carries the text last shown, so a wrong reading is visible in
            // the report.
            Assert.True(Stub.WaitFor(() => tile.Visible && tile.GetScaleWeight() == weight, 8000), "tile shows " + tile.GetScaleWeight());
        }

        [Fact]
        public void SearchOnThePortInTheBoxMakesOneTilePerScaleAndNoneForASilentHost()
        {
            // This listener accepts connections but never answers a frame, so the search must make
            // no tile for it.
            TcpListener silent = new TcpListener(IPAddress.Parse("127.0.1.4"), 5001);
            silent.Start();
            using (new Edition100())
            using (new TempHome())
            {
                MainScalesView form = Windows.Start();
                // Starting from another port lets the check below prove that the search took the
                // port from the menu box.
                form.mFormSizes.SearchPort = 6001;
                ((ToolStripTextBox)Private.Get(form, "menuPort")).Text = "5001";
                // The assertions right after rely on the handler finishing its search before it
                // returns.
                Private.Call(form, "MenuSearchNewScales_Click", form, EventArgs.Empty);
                silent.Stop();
                Assert.Equal(5001, form.mFormSizes.SearchPort);
                // There are six tiles, one per answering scale. Sorting the lines removes any
                // dependence on the order in which the search found them.
                Assert.Equal(new[] {
                    "/dev/ttyUSB0 Protokol_BK  9600", "/dev/ttyUSB1 Protokol_2  4800", "/dev/ttyUSB2 Protokol_stndr  19200",
                    "/dev/ttyUSB3 Protokol_100 23456 57600", "127.0.1.2:5001 Protokol_100 12345 4800", "127.0.1.3:5001 Protokol_1C 34567 4800" },
                    form.mScaleForm.Select(t => string.Join(" ", t.mScaleInfo.Connection, t.mScaleInfo.ScaleProtokol, t.mScaleInfo.SN, t.mScaleInfo.ComBoude)).OrderBy(s => s));
            }
        }

        [Fact]
        public void Protocol100TileShowsItsScaleKeepsErrorsConnectedAndFlagsAChangedSerialNumber()
        {
            using (new Edition100())
            using (new TempHome())
            {
                ScaleForm tile = Windows.Tile(Windows.Start(), ScaleData.Protocols.Protokol_100, "127.0.1.2:5001", "12345");
                Shows(tile, "1.234 кг");
                // The name and interface come from the scale; interface 2 reads as Ethernet.
                Assert.Equal(new[] { "Scale-100", "ID: 12345", "Ethernet" }, new[] { Text(tile, "lScaleName"), Text(tile, "lScaleID"), Text(tile, "lInterface") });
                // An error code shows the error text while the tile stays visible and connected.
                Stub.Set("p100", "sn=12345 error=8");
                Shows(tile, "Ошибка!");
                Stub.Set("p100", "sn=12345 weight=2000");
                Shows(tile, "2.000 кг");
                Stub.Set("p100", "sn=12345 error=150");
                Shows(tile, "Ошибка!");

                // A different serial number hides the tile. Going back to 12345 shows it again,
                // with the sign and three decimals of -0.750.
                Stub.Set("p100", "sn=99999 error=50");
                Assert.True(Stub.WaitFor(() => !tile.Visible, 8000));
                Stub.Set("p100", "sn=12345 weight=-750");
                Shows(tile, "-0.750 кг");
            }
        }

        [Fact]
        public void Protocol100SerialTileAlternatesItsBaudRateOnReconnect()
        {
            using (new Edition100())
            using (new TempHome())
            {
                ScaleForm tile = Windows.Tile(Windows.Start(), ScaleData.Protocols.Protokol_100, "/dev/ttyUSB3", "23456", ScaleData.RS232Boude.Baude57600);
                Shows(tile, "1.234 кг");
                Assert.Equal("RS232", Text(tile, "lInterface"));
                // Error 50 forces a reconnect, and the tile tries 4800 after starting at 57600.
                Stub.Set("p100serial", "sn=23456 error=50");
                Assert.True(Stub.WaitFor(() => tile.mScaleInfo.ComBoude == 4800, 8000));
                // The scale now answers at 4800, so the reading comes through at the new rate.
                Stub.Set("p100serial", "sn=23456 weight=500");
                Shows(tile, "0.500 кг");
            }
        }

        [Fact]
        public void OneCTileShowsWeightKeeps0x15ConnectedAndReconnectsOnOtherCodes()
        {
            using (new Edition100())
            using (new TempHome())
            {
                ScaleForm tile = Windows.Tile(Windows.Start(), ScaleData.Protocols.Protokol_1C, "127.0.1.3:5001", "34567");
                Shows(tile, "1.234 кг");
                // 21 is 0x15: the error shows, but the tile stays connected.
                Stub.Set("1c", "sn=34567 error=21");
                Shows(tile, "Ошибка!");
                // Only a reconnect reads the serial number again.
                Stub.Set("1c", "sn=55555 error=50");
                // Error 50 forces a reconnect, and the reconnect picks up the new serial number.
                Assert.True(Stub.WaitFor(() => tile.mScaleInfo.SN == "55555", 8000));
                Stub.Set("1c", "sn=55555 weight=40");
                Shows(tile, "0.040 кг");
            }
        }
    }
}
