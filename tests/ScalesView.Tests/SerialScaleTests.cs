using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ScalesView.Tests
{
    /// <summary>
    /// Jobs on the serial stand-ins of stubs/run: BK on /dev/ttyUSB0, protocol 2 on /dev/ttyUSB1,
    /// standard on /dev/ttyUSB2, protocol 100 on /dev/ttyUSB3.
    /// </summary>
    public class SerialScaleTests
    {
        static MainScalesView Start()
        {
            MainScalesView form = new MainScalesView();
            form.Show();
            Application.DoEvents();
            return form;
        }

        static ScaleForm Tile(MainScalesView form, ScaleData.Protocols protocol, string port)
        {
            ScaleInfo si = new ScaleInfo(form.mKeys);
            si.LoadFromTCPSearch(new ScaleData { IsScale = true, Protokol = protocol, Connection = port });
            ScaleForm tile = new ScaleForm(si);
            tile.MdiParent = form;
            tile.Show();
            return tile;
        }

        static void Shows(ScaleForm tile, string weight, bool net)
        {
            Assert.True(Stub.WaitFor(() => tile.GetScaleWeight() == weight && tile.GetScaleLeds() == (net ? 2 : 0)),
                string.Format("tile shows {0}, NET {1}", tile.GetScaleWeight(), tile.GetScaleLeds()));
        }

        [Fact]
        public void SearchMenuMakesOneTilePerSerialScale()
        {
            Stub.Set("bk", "");
            using (new TempHome())
            {
                MainScalesView form = Start();
                Private.Call(form, "MenuSearchNewScales_Click", form, EventArgs.Empty);
                Assert.Equal(new[] { "/dev/ttyUSB0 Protokol_BK", "/dev/ttyUSB1 Protokol_2", "/dev/ttyUSB2 Protokol_stndr" },
                    form.mScaleForm.Select(t => t.mScaleInfo.Connection + " " + t.mScaleInfo.ScaleProtokol).OrderBy(s => s));
            }
        }

        [Fact]
        public void BKTileShowsTheStreamedReadingHidesWhenItStopsAndReturns()
        {
            Stub.Set("bk", "weight=1.234 unit=kg stable=1 net=0");
            using (new TempHome())
            {
                ScaleForm tile = Tile(Start(), ScaleData.Protocols.Protokol_BK, "/dev/ttyUSB0");
                Shows(tile, "1.234 кг", false);
                Stub.Set("bk", "weight=-12.50 unit=g stable=1 net=1");
                Shows(tile, "-12.50 г", true);

                Stub.Set("bk", "pause=1");
                Assert.True(Stub.WaitFor(() => !tile.Visible, 8000));
                Stub.Set("bk", "weight=2.500 unit=kg stable=0 net=0");
                Assert.True(Stub.WaitFor(() => tile.Visible, 15000));
                Shows(tile, "2.500   ", false);
            }
        }

        [Fact]
        public void Protocol2TileShowsWeightNetAndError21()
        {
            Stub.Set("p2", "weight=-10000 division=1 net=1");
            using (new TempHome())
            {
                ScaleForm tile = Tile(Start(), ScaleData.Protocols.Protokol_2, "/dev/ttyUSB1");
                Shows(tile, "-1.0000 кг", true);
                Stub.Set("p2", "error=1");
                Shows(tile, "Ошибка!", true);
            }
        }

        [Fact]
        public void StandardTileShowsWeightNetAndError21()
        {
            Stub.Set("stndr", "weight=1250 division=4 net=1");
            using (new TempHome())
            {
                ScaleForm tile = Tile(Start(), ScaleData.Protocols.Protokol_stndr, "/dev/ttyUSB2");
                Shows(tile, "12.50 кг", true);
                Stub.Set("stndr", "error=1");
                Shows(tile, "Ошибка!", true);
            }
        }

        [Fact]
        public void DoubleClickShowsTheEnlargedViewWithTheMainWindowMinimizedMeanwhile()
        {
            Stub.Set("bk", "weight=0.75 unit=kg stable=1 net=1");
            using (new TempHome())
            {
                MainScalesView form = Start();
                ScaleForm tile = Tile(form, ScaleData.Protocols.Protokol_BK, "/dev/ttyUSB0");
                Shows(tile, "0.75 кг", true);
                using (MessageBoxes views = new MessageBoxes(f => f is ScaleSingleView
                    ? string.Join("|", ((Label)Private.Get(f, "tWeight")).Text, ((Label)Private.Get(f, "lNet")).Visible, form.WindowState)
                    : null))
                {
                    Private.Call(tile, "tWeight_MouseDoubleClick", tile, null);
                    Assert.Equal(new[] { "0.75 кг|True|Minimized" }, views.Texts);
                }
                Assert.True(Stub.WaitFor(() => form.WindowState == FormWindowState.Normal));
            }
        }
    }
}
