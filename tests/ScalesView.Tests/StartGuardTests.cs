using System;
using System.Threading;
using Xunit;

namespace ScalesView.Tests
{
    /// <summary>
    /// Mono's named mutexes are seen only inside one process, so the other programs are played
    /// by mutexes this test holds on its own thread.
    /// </summary>
    public class StartGuardTests
    {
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
        public void SecondCopySettingsToolOrOtherEditionGiveTheirMessageAndNoWindow()
        {
            Assert.Equal(@"Программа ""ScalesView BK/2/Stndr"" уже запущена!", MainWhileHeld("ScalesViewBK"));
            // Main keeps the mutexes it probes open, so the one whose message wins comes last.
            Assert.Contains(@"закройте программу ""ScalesView 100""", MainWhileHeld("ScalesView100"));
            Assert.Contains(@"закройте программу ""Настройка весов 100""", MainWhileHeld("ScalesSettings100"));
        }
    }
}
