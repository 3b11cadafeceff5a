using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ScalesView.Tests
{
    /// <summary>
    /// Mono's named mutexes are seen only inside one process, so the other programs are played
    /// by mutexes this test holds on its own thread.
    /// </summary>
    public class StartGuardTests
    {
        /// <summary>
        /// Runs Main on a thread of its own, which ends with it, and closes its window.
        /// </summary>
        static bool StartsAndCloses()
        {
            Exception error = null;
            Thread main = new Thread(() =>
            {
                try { Private.Call(typeof(MainScalesView).Assembly.GetType("ScalesView.Program"), "Main"); }
                catch (Exception e) { error = e; }
            });
            main.Start();
            bool shown = Stub.WaitFor(() => Application.OpenForms.OfType<MainScalesView>().Any() || !main.IsAlive, 10000)
                && main.IsAlive;
            foreach (MainScalesView form in Application.OpenForms.OfType<MainScalesView>().ToList())
                form.Invoke((Action)form.Close);
            Assert.True(main.Join(10000));
            return shown && error == null;
        }

        static string MainWhileHeld(string mutexName)
        {
            using (Mutex held = new Mutex(true, mutexName))
            using (MessageBoxes boxes = new MessageBoxes())
            {
                Thread main = new Thread(() => Private.Call(typeof(MainScalesView).Assembly.GetType("ScalesView.Program"), "Main"));
                main.Start();
                Assert.True(main.Join(10000));
                held.ReleaseMutex();
                return Assert.Single(boxes.Texts);
            }
        }

        [Fact]
        public void SecondCopySettingsToolOrOtherEditionGiveTheirMessageAndNoWindowAndAClosedCopyFreesTheStart()
        {
            // Another program keeps a handle to the mutex while copies start and close one after
            // the other.
            using (new TempHome())
            using (new Mutex(false, "ScalesViewBK"))
            {
                Assert.True(StartsAndCloses());
                Assert.True(StartsAndCloses());
            }
            Assert.Equal(@"Программа ""ScalesView BK/2/Stndr"" уже запущена!", MainWhileHeld("ScalesViewBK"));
            // Main keeps the mutexes it probes open, so the one whose message wins comes last.
            Assert.Contains(@"закройте программу ""ScalesView 100""", MainWhileHeld("ScalesView100"));
            Assert.Contains(@"закройте программу ""Настройка весов 100""", MainWhileHeld("ScalesSettings100"));
        }
    }
}
