/*
 * Starts the scales viewer only when no conflicting program is running, using named system mutexes
 * as markers shared across processes. A static flag chooses which of two program variants this run
 * is. The run claims that variant's mutex without waiting and probes whether the other variant's
 * mutex and the settings program's mutex exist. With no conflict it runs the main form on this
 * thread, holding its mutex until the form closes; otherwise it shows one error message and exits.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ScalesView
{
    static class Program
    {
        /// <summary>
        /// Mutex names are system-wide, so any process opening the same name reaches the same
        /// object; renaming one here stops this program from detecting that name.
        /// </summary>
        const string SVBKMutexName = @"ScalesViewBK";
        const string SVMutexName = @"ScalesView100";
        const string DSMutexName = @"ScalesSettings100";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Each flag stays false when the probed mutex does not exist.
            bool svBKIsRunning = false;
            bool svIsRunning = false;
            bool dsIsRunning = false;

            // True makes this run claim the first mutex name, false the other, and each branch
            // treats the other viewer variant as a conflict.
            if (GlobalSettings.isProgName100)
            {
                using (Mutex ownMutex = new Mutex(false, SVMutexName))
                {
                    // A zero timeout makes WaitOne return at once: true if this thread now owns
                    // the mutex, false if another process holds it. On a second start of the same
                    // variant it returns false, so svIsRunning becomes true.
                    svIsRunning = !ownMutex.WaitOne(0, false);

                    try
                    {
                        // OpenExisting throws when no mutex of that name exists, and the empty
                        // catch leaves the flag false. Only existence is tested, not whether the
                        // mutex is held.
                        dsIsRunning = Mutex.OpenExisting(DSMutexName) != null;
                    }
                    catch { }

                    try
                    {
                        svBKIsRunning = Mutex.OpenExisting(SVBKMutexName) != null;
                    }
                    catch { }

                    // Application.Run blocks until the main form closes, so the mutex stays owned
                    // for the program's whole run.
                    if (!svIsRunning && !dsIsRunning && !svBKIsRunning)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new MainScalesView());
                    }
                    else
                    {
                        // Messages follow a priority: this variant already running, then the
                        // settings program, then the other variant. Only one message is shown even
                        // when several conflicts exist.
                        if (svIsRunning)
                        {
                            MessageBox.Show(@"Программа ""ScalesView 100"" уже запущена!", "Ошибка запуска программы",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else if (dsIsRunning)
                        {
                            MessageBox.Show("Совместная работа программ \"ScalesView 100\" и" +
                                @"""Настройка весов 100"" невозможна." + Environment.NewLine +
                                @"Для дальнейшей работы закройте программу ""Настройка весов 100"" и перезапустите ""ScalesView 100"".",
                                "Ошибка запуска программы", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Совместная работа программ \"ScalesView 100\" и" +
                                @"""ScalesView BK/2/Stndr"" невозможна." + Environment.NewLine +
                                @"Для дальнейшей работы закройте программу ""ScalesView BK/2/Stndr""" +
                                @" и перезапустите ""ScalesView 100"".", "Ошибка запуска программы",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    // An owned mutex is released before its handle closes, so that the next start
                    // does not find it abandoned.
                    if (!svIsRunning)
                        ownMutex.ReleaseMutex();
                }
            }
            else
            {
                // Same as the branch above, with the two viewer mutex names swapped.
                using (Mutex ownMutex = new Mutex(false, SVBKMutexName))
                {
                    svBKIsRunning = !ownMutex.WaitOne(0, false);

                    try
                    {
                        dsIsRunning = Mutex.OpenExisting(DSMutexName) != null;
                    }
                    catch { }

                    try
                    {
                        svIsRunning = Mutex.OpenExisting(SVMutexName) != null;
                    }
                    catch { }

                    if (!svIsRunning && !dsIsRunning && !svBKIsRunning)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new MainScalesView());
                    }
                    else
                    {
                        if (svBKIsRunning)
                        {
                            MessageBox.Show(@"Программа ""ScalesView BK/2/Stndr"" уже запущена!", "Ошибка запуска программы",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else if (dsIsRunning)
                        {
                            MessageBox.Show("Совместная работа программ \"ScalesView BK/2/Stndr\" и" +
                                @"""Настройка весов 100"" невозможна." + Environment.NewLine +
                                @"Для дальнейшей работы закройте программу ""Настройка весов 100"" и перезапустите ""ScalesView BK/2/Stndr"".",
                                "Ошибка запуска программы", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Совместная работа программ \"ScalesView BK/2/Stndr\" и" +
                                 @" ""ScalesView 100"" невозможна." + Environment.NewLine +
                                 @"Для дальнейшей работы закройте программу ""ScalesView 100""" +
                                 @" и перезапустите ""ScalesView BK/2/Stndr"".", "Ошибка запуска программы",
                                 MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    // ReleaseMutex is valid only for the owning thread, so it is skipped when
                    // WaitOne did not acquire the mutex.
                    if (!svBKIsRunning)
                        ownMutex.ReleaseMutex();
                }
            }
        }
    }
}
