using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's forms and static switches are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScalesView.Tests
{
    /// <summary>
    /// Points LocalApplicationData (XDG_DATA_HOME under Mono) and the working directory at a new
    /// temporary folder for one test.
    /// </summary>
    sealed class TempHome : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string oldDir = Directory.GetCurrentDirectory();

        public TempHome()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);
            Directory.SetCurrentDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, "ScalesViewBK", name);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
            // Tiles are stopped first, so that their workers let go of the stand-ins' ports.
            foreach (ScaleForm tile in forms.SelectMany(f => f.MdiChildren).Concat(forms).OfType<ScaleForm>().Distinct())
                if (tile.mScaleInfo.ScaleProtokol != ScaleData.Protocols.NoProtokol)
                    tile.SetEnableDriver(false);
            foreach (Form f in forms)
                f.Close();
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Closes every message box the program shows while it is alive, on whichever thread, and
    /// keeps their texts; any other modal form that describe knows is described and closed too.
    /// Only modal forms are touched: their thread runs the modal loop, so Invoke returns.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        volatile bool stop;
        readonly Thread watcher;

        public MessageBoxes(Func<Form, string> describe = null)
        {
            // A closed form stays visible until its modal loop ends: it is described once.
            HashSet<Form> closed = new HashSet<Form>();
            watcher = new Thread(() =>
            {
                while (!stop)
                {
                    Thread.Sleep(100);
                    try
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (f.Visible && f.Modal && !closed.Contains(f))
                                f.Invoke((Action)(() =>
                                {
                                    string text = f.GetType().Name == "MessageBoxForm"
                                        ? (string)Private.Get(f, "msgbox_text")
                                        : describe == null ? null : describe(f);
                                    // Kept before the close: the caller may read Texts as soon as
                                    // the modal loop ends.
                                    if (text != null)
                                    {
                                        lock (Texts)
                                            Texts.Add(text);
                                        f.Close();
                                        closed.Add(f);
                                    }
                                }));
                        }
                    }
                    catch (InvalidOperationException) { }
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
        }

        public void Dispose()
        {
            stop = true;
            watcher.Join();
        }
    }

    /// <summary>
    /// The stand-ins of stubs/run, which tests/run starts: their readings are set here.
    /// </summary>
    static class Stub
    {
        public static void Set(string name, string reading)
        {
            string dir = Environment.GetEnvironmentVariable("SCALES_STUBS") ?? "/tmp/scalesview-stubs";
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, name), reading);
        }

        /// <summary>
        /// Pumps the UI until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    static class Windows
    {
        public static MainScalesView Start()
        {
            MainScalesView form = new MainScalesView();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// A tile in the main window for a scale as the search reports it.
        /// </summary>
        public static ScaleForm Tile(MainScalesView form, ScaleData.Protocols protocol, string connection, string sn = "",
            ScaleData.RS232Boude boude = ScaleData.RS232Boude.Baude4800)
        {
            ScaleInfo si = new ScaleInfo(form.mKeys);
            si.LoadFromTCPSearch(new ScaleData { IsScale = true, Protokol = protocol, Connection = connection, SN = sn, Boude = boude });
            ScaleForm tile = new ScaleForm(si);
            tile.MdiParent = form;
            tile.Show();
            return tile;
        }
    }

    static class Private
    {
        public static object Call(object target, string method, params object[] args)
        {
            Type t = target as Type ?? target.GetType();
            return t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .Invoke(target is Type ? null : target, args);
        }

        public static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }
}
