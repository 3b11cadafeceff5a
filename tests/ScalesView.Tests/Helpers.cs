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
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Close();
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Closes every message box the program shows while it is alive, on whichever thread, and
    /// keeps their texts.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        volatile bool stop;
        readonly Thread watcher;

        public MessageBoxes()
        {
            watcher = new Thread(() =>
            {
                while (!stop)
                {
                    Thread.Sleep(100);
                    try
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                            if (f.GetType().Name == "MessageBoxForm" && f.Visible)
                                f.Invoke((Action)(() =>
                                {
                                    lock (Texts)
                                        Texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                                    f.Close();
                                }));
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
