/*
 * Shows one scale's live weight in a small fixed window. On load the form fills its labels from
 * the ScaleInfo, shrinks the weight font until a sample reading fits, and starts a background
 * thread whose polling loop is picked by the scale's protocol. Each loop reads the device through
 * its driver object and writes readings and status into the shared mWeight under a lock. The 300
 * ms timer on the UI thread takes the same lock, copies the reading into the labels, and sets the
 * NET label, back color and visibility. SetEnableDriver restarts or aborts the thread, and a
 * double-click anywhere opens a modal single-scale view.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Threading = System.Threading;
using ScalesView;
using Scales;

namespace ScalesView
{
    public partial class ScaleForm : Form
    {
        /// <summary>
        /// Snapshot of the latest reading, shared between the polling thread (writer) and the UI
        /// timer (reader); both sides lock on the instance itself.
        /// </summary>
        public class CWeight
        {
            /// <summary>
            /// Raw integer reading; Division picks how many decimal places GetWeight shifts it by.
            /// </summary>
            public int Weight;
            public int Division;
            public int Stable;
            public int Tare;
            public int TareDivision;
            /// <summary>
            /// Nonzero makes the timer show the error text while IsNotError stays true, so the form
            /// stays visible with the last weight kept.
            /// </summary>
            public int Error;
            public Units unit;

            /// <summary>
            /// Formats Weight as a decimal string with a dot separator, followed by the unit when
            /// Stable is positive, or by blanks when it is not. Example: Weight 12345, Division 1,
            /// Stable 1, unit Kilogramm gives "12.345 кг".
            /// </summary>
            public string GetWeight()
            {
                if(!IsNotError)
                    return "Ошибка!";
                // Blank padding has as many spaces as the unit has letters (one for "г", two for
                // "кг"), so a stable and an unstable reading have the same length and the
                // right-aligned digits do not jump.
                string sUnit = unit == Units.Gramm ? "г" : "кг";
                string sgUnit = unit == Units.Gramm ? " " : "  ";

                // Division chooses the divisor: 0 gives four decimals (10000), 1 three (1000), 4
                // two (100), and 5 through 9 one (10). Replace(',', '.') keeps the dot under
                // cultures whose decimal separator is a comma.
                switch (Division)
                {
                    case 0:
                        if (Stable > 0)
                            return String.Format("{0:0.0000} {1}", Weight / 10000.0, sUnit).Replace(',', '.');
                        else
                            return String.Format("{0:0.0000} {1}", Weight / 10000.0, sgUnit).Replace(',', '.');
                    case 1:
                        if (Stable > 0)
                            return String.Format("{0:0.000} {1}", Weight / 1000.0, sUnit).Replace(',', '.');
                        else
                            return String.Format("{0:0.000} {1}", Weight / 1000.0, sgUnit).Replace(',', '.');
                    case 4:
                        if (Stable > 0)
                            return String.Format("{0:0.00} {1}", Weight / 100.0, sUnit).Replace(',', '.');
                        else
                            return String.Format("{0:0.00} {1}", Weight / 100.0, sgUnit).Replace(',', '.');
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        if (Stable > 0)
                            return String.Format("{0:0.0} {1}", Weight / 10.0, sUnit).Replace(',', '.');
                        else
                            return String.Format("{0:0.0} {1}", Weight / 10.0, sgUnit).Replace(',', '.');
                    // Division values 2, 3, negatives and anything above 9 fall through to the
                    // error text.
                    default:
                        break;
                }
                return "Ошибка!"; 
            }
            /// <summary>
            /// True when the tare field is positive; the timer uses it to show or hide the NET
            /// label.
            /// </summary>
            public bool GetTare()
            {
                if (Tare > 0)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// When not empty, the timer shows this text in place of the formatted weight.
            /// </summary>
            public string sWeight = "";
            /// <summary>
            /// False marks the scale as not working: the timer hides the form and changes its back
            /// color. The polling loops set it back to true after a successful reconnect.
            /// </summary>
            public bool IsNotError = true;
        }


        /// <summary>
        /// Created once and never replaced, so it can serve as the lock object for both threads.
        /// </summary>
        private CWeight mWeight = new CWeight();

        public static int X_Size = 260, Y_Size = 160;
        public ScaleInfo mScaleInfo;
        /// <summary>
        /// Applied in ScaleForm_Load, so it must be set before the form is shown.
        /// </summary>
        public Point Start_Location;
        /// <summary>
        /// The polling thread. It is background, so it does not keep the process alive, and
        /// SetEnableDriver replaces or aborts it.
        /// </summary>
        private Threading.Thread ThreadReadScaleWeight;
        private int count;


        /// <summary>
        /// Binds a connection address and an enable flag so callers of the one-argument addlog pass
        /// only the message.
        /// </summary>
        private class Log
        {
            private string _addr;
            private bool _En;
            public Log(string addr, bool En) {
                _addr = addr;
                _En = En;
            }

            public void addlog(string stat)
            {
                addlog(_addr, stat, _En);
            }

            public void addlog(string addr,string stat, bool En)
            {
              

            }
        }

        /// <summary>
        /// The ScaleInfo is kept by reference: polling threads later write name, serial number and
        /// interface into it, and the timer reads them back.
        /// </summary>
        public ScaleForm(ScaleInfo _si)
        {
            InitializeComponent();
            mScaleInfo = _si;
        }

        /// <summary>
        /// Returns the text on screen, so the value may lag the driver by up to one timer interval.
        /// </summary>
        public string GetScaleWeight()
        {
            return tWeight.Text;
        }

        /// <summary>
        /// Returns 2 while the NET label is visible, meaning GetTare was true on the last tick, and
        /// 0 otherwise.
        /// </summary>
        public int GetScaleLeds()
        {            
            if (lNet.Visible)
                return 2;
            else
                return 0;
        }

        public Color GetBackColor() {
            return this.BackColor;   
        }
        /// <summary>
        /// Runs once when the form first loads. It places and labels the form, sizes the font, then
        /// starts the polling thread for the configured protocol.
        /// </summary>
        private void ScaleForm_Load(object sender, EventArgs e)
        {
            Location = Start_Location;

            lScaleName.Text = mScaleInfo.SName;
            // An empty serial number leaves the ID label blank instead of showing "ID:" alone.
            lScaleID.Text = mScaleInfo.SN == "" ? "" : string.Format("ID: {0}", mScaleInfo.SN);
            lConnection.Text = mScaleInfo.Connection;
            lInterface.Text = "USB";

            // Lowers the font 0.5 pt at a time until a sample negative reading with unit fits
            // inside the weight panel, so real readings are not clipped. Example: if 36 pt is too
            // wide, it tries 35.5, 35 and so on.
            while (TextRenderer.MeasureText("-15.000 Кг", tWeight.Font).Width > pWeight.Width)
            {
                float iSize = tWeight.Font.Size - 0.5f;
                tWeight.Font = new System.Drawing.Font(tWeight.Font.Name,
                    iSize, tWeight.Font.Style, tWeight.Font.Unit);
            }

            // Every branch runs a loop that never returns on its own; it ends only through
            // ThreadAbortException or the early returns inside the loops. The two P2 cases share
            // one method and differ only in the protocol passed.
            switch (mScaleInfo.ScaleProtokol)
            {
                case ScaleData.Protocols.Protokol_100:
                    ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P100(mScaleInfo.Connection); });
                    ThreadReadScaleWeight.IsBackground = true;
                    ThreadReadScaleWeight.Start();
                    break;
                case ScaleData.Protocols.Protokol_1C:
                    ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_1C(mScaleInfo.Connection); });
                    ThreadReadScaleWeight.IsBackground = true;
                    ThreadReadScaleWeight.Start();
                    break;
                case ScaleData.Protocols.Protokol_BK:
                    ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_BK(mScaleInfo.Connection); });
                    ThreadReadScaleWeight.IsBackground = true;
                    ThreadReadScaleWeight.Start();
                    break;
                case ScaleData.Protocols.Protokol_2:
                    ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P2(mScaleInfo.Connection, ScaleData.Protocols.Protokol_2); });
                    ThreadReadScaleWeight.IsBackground = true;
                    ThreadReadScaleWeight.Start();
                    break;
                case ScaleData.Protocols.Protokol_stndr:
                    ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P2(mScaleInfo.Connection, ScaleData.Protocols.Protokol_stndr); });
                    ThreadReadScaleWeight.IsBackground = true;
                    ThreadReadScaleWeight.Start();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reports whether the polling loop currently considers the scale reachable.
        /// </summary>
        public bool IsWork()
        {
            return mWeight.IsNotError;
        }

        /// <summary>
        /// Polls a scale through ScalesBKLocal every 100 ms. After a run of failed reads it stops
        /// the driver and the outer loop starts it again at once.
        /// </summary>
        private void ReadScaleWeight_BK(string sConnectString) {
            int cnt = 0; 
            bool bCon = false;
            ScalesBKLocal mScaleBK = new ScalesBKLocal();
            try
            {
                while (true)
                {
                    // Start is called again on each pass of the outer loop; the name and interface
                    // are written into ScaleInfo whether or not it succeeded.
                    bCon = mScaleBK.Start(sConnectString);
                    mScaleInfo.SInterface = "RS232";
                    mScaleInfo.SName = string.Format("Весы ВК ({0})",sConnectString);
                    // A zero from GetBKWeigth means a good reading; the driver's fields are copied
                    // under the lock and the failure counter resets.
                    while (bCon)
                    {
                        Threading.Thread.Sleep(100);
                        if (mScaleBK.GetBKWeigth() == 0)
                        {
                            lock (mWeight)
                            {
                                mWeight.Weight = mScaleBK.Weight;
                                mWeight.Division = mScaleBK.Division;
                                mWeight.Stable = mScaleBK.Stable;
                                mWeight.unit = mScaleBK.Unit;
                                mWeight.Tare = mScaleBK.bTare;
                                mWeight.Error = 0;
                                mWeight.IsNotError = true;
                            }

                            cnt = 0;
                        }
                        else
                        {
                            // The post-increment compares the old value, so the driver is stopped
                            // on the 12th failed read in a row (cnt was 11), roughly 1.2 s of
                            // failures plus call time.
                            if (cnt++ > 10)
                            {
                                bCon = false;
                                lock (mWeight)
                                {
                                    mWeight.IsNotError = false;
                                }
                                mScaleBK.Stop();
                            }
                        }
                    }
                }
            }
            catch (Threading.ThreadAbortException)
            {
                mScaleBK.Stop();
            }
        }

        /// <summary>
        /// Shared loop for the Protokol_2 and Protokol_stndr scales. It opens the port, checks one
        /// test read, then polls every 100 ms, reconnecting after repeated failures.
        /// </summary>
        private void ReadScaleWeight_P2(string sConnectString, ScaleData.Protocols prProtocol)
        {
            int cnt = 0;
            bool bCon = false;
            ScalesP2Local mScaleP2 = new ScalesP2Local();
            try
            {
                while (true)
                {
                    // OpenConnection returns 0 on success.
                    bCon = mScaleP2.OpenConnection(sConnectString, prProtocol) == 0;
                    mScaleInfo.SInterface = "RS232";
                    switch (prProtocol)
                    {
                        case ScaleData.Protocols.Protokol_2:
                            mScaleInfo.SName = string.Format("Весы MK/№2 ({0})",sConnectString);
                            break;
                        case ScaleData.Protocols.Protokol_stndr:
                            mScaleInfo.SName = string.Format("Весы 4D/Stndr ({0})",sConnectString);
                            break;
                        // Any other protocol makes the thread return and end, leaving mWeight
                        // untouched.
                        default:
                            return; 
                    }

                    // A failing first read closes the connection right away, so the outer loop
                    // retries without entering the polling loop.
                    if (bCon)
                        if (mScaleP2.GetWeigth() != 0)
                        {
                            bCon = false;
                            mScaleP2.CloseConnection();
                        }

                    while (bCon)
                    {

                        Threading.Thread.Sleep(100);
                        if (mScaleP2.GetWeigth() == 0)
                        {
                            lock (mWeight)
                            {
                                // Error code 21 sets only the Error flag, so the last good weight
                                // is kept but the screen shows the error text; the failure counter
                                // is not reset in this case.
                                if (mScaleP2.ErrorCode == 21)
                                {
                                    mWeight.Error = 1;
                                }
                                else
                                {
                                    mWeight.Weight = mScaleP2.Weight;
                                    mWeight.Division = mScaleP2.Division;
                                    mWeight.Stable = mScaleP2.Stable;
                                    mWeight.unit = mScaleP2.Unit;
                                    mWeight.Tare = mScaleP2.bTare;
                                    mWeight.Error = 0;
                                    cnt = 0;
                                }
                                mWeight.IsNotError = true;
                            }
                        }
                        else
                        {
                            // With the post-increment, the seventh failed read in a row closes the
                            // connection and marks the scale as not working.
                            if (cnt++ > 5)
                            {
                                bCon = false;
                                mWeight.IsNotError = false;
                                mScaleP2.CloseConnection();
                            }
                        }
                    }
                }
            }
            catch (Threading.ThreadAbortException)
            {
                mScaleP2.CloseConnection();
            }
        }
        /// <summary>
        /// Polling loop for the 1C protocol through ScalesSyrifenLocal: connect, read the serial
        /// number, then read the weight until an unknown error code forces a reconnect.
        /// </summary>
        private void ReadScaleWeight_1C(string sConnectString)
        {
            int ret;
            int iCntError = 0;
            bool bCon = false;
            // The log address is the part of the connection string before the first colon.
            Log mLog = new Log(sConnectString.Split(new Char[] { ':' })[0], true);

            // An empty connection string ends the thread at once, leaving mWeight in its initial
            // state.
            if (sConnectString == "")
                return;

            ScalesSyrifenLocal mScaleK = new ScalesSyrifenLocal();

            try
            {
                while (true)
                {
                    mScaleK.Connection = sConnectString;
                    // A connection string that contains "COM" is treated as a serial port, so its
                    // baud rate is logged as well.
                    if (sConnectString.Contains("COM"))
                        mLog.addlog("Connect 1C = " + sConnectString + ":" + mScaleK.ComBoude);
                    else
                        mLog.addlog("Connect 1C = " + sConnectString);
                    ret = mScaleK.OpenConnection();
                    if (ret != 0)
                    {
                        mLog.addlog("Connect Error = " + ret + "," + iCntError);
                        mScaleK.CloseConnection();
                        // iCntError counts failures in a row across the connect and serial stages.
                        // After five connect failures (count already above 4) the scale is marked
                        // not working and retried every 3 s without counting further; before that,
                        // retries come every 400 ms.
                        if (iCntError > 4)
                        {
                            lock (mWeight)
                            {
                                mWeight.IsNotError = false;
                            }
                            Threading.Thread.Sleep(3000);
                            continue;
                        }
                        iCntError++;
                        Threading.Thread.Sleep(400);
                        continue;
                    }
                    mLog.addlog("Connect Ok");

                    Threading.Thread.Sleep(100);
                    // The serial-number stage allows one more failure than the connect stage
                    // (above 5 rather than above 4) before marking the scale as not working.
                    ret = mScaleK.ReadSerial();
                    if (ret != 0)
                    {
                        mScaleK.CloseConnection();
                        mLog.addlog("Get Serial Error = " + ret + "," + iCntError);
                        if (iCntError > 5)
                        {
                            lock (mWeight)
                            {
                                mWeight.IsNotError = false;
                            }
                            Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            iCntError++;
                            Threading.Thread.Sleep(400);
                        }
                        mScaleK.CloseConnection();
                        Threading.Thread.Sleep(400);
                        continue;
                    }
                    mLog.addlog("Get Serial Ok");

                    // A successful serial read is what marks the scale as working again.
                    lock (mWeight)
                    {
                        mWeight.IsNotError = true;
                    }
                    mLog.addlog("Set Parameters");
                    // Locks the ScaleInfo while writing the serial number and interface, since the
                    // UI timer reads these fields.
                    lock (mScaleInfo)
                    {
                        mScaleInfo.SN = mScaleK.SerialNumber;
                        // The interface text is derived from the connection string: "COM" means
                        // serial, anything else Ethernet.
                        mScaleInfo.SInterface = (mScaleK.Connection.Contains("COM") ? "RS232 (USB)" : "Ethernet");
                    }
                    mLog.addlog("Get Weight init");
                    iCntError = 0;
                    bCon = true;
                    // The inner loop reads the weight back to back with no delay between reads; it
                    // leaves only on an unrecognised return code.
                    do
                    {
                        mLog.addlog("Get Weight ");
                        ret = mScaleK.ReadWeight();
                        switch (ret)
                        {
                            case 0:
                                mLog.addlog("Get Weight Ok");
                                lock (mWeight)
                                {
                                    mWeight.Weight = mScaleK.Weight;
                                    mWeight.Division = mScaleK.Division;
                                    mWeight.Stable = mScaleK.Stable;
                                    // This protocol always reports kilograms, and the tare field
                                    // is not updated here.
                                    mWeight.unit = Units.Kilogramm;
                                    mWeight.Error = 0;
                                }
                                break;
                            // Code 0x15 keeps the last weight, sets the Error flag and clears
                            // Stable; the loop goes on reading.
                            case 0x15:
                                mLog.addlog("Get Weight H");
                                lock (mWeight)
                                {

                                    mWeight.Error = 1;
                                    mWeight.Stable = 0;
                                }
                                break;
                            // Any other code closes the connection and waits 1 s, and the outer
                            // loop then reconnects after another 400 ms.
                            default:
                                mLog.addlog("Get Weight Error = " + ret);
                                mScaleK.CloseConnection();
                                Threading.Thread.Sleep(1000);
                                bCon = false;
                                break;
                        }

                    } while (bCon);
                    Threading.Thread.Sleep(400);
                }

            }
            catch (Threading.ThreadAbortException)
            {
                mLog.addlog("EndProcess");
                mScaleK.CloseConnection();
                mLog.addlog("EndProcess Ok");
            }

        }
        /// <summary>
        /// Polling loop for Protokol_100 through ScalesSyrifenLocal: connect, read scale info and
        /// parameters, check the serial number, then read the weight until an unhandled error
        /// forces a reconnect.
        /// </summary>
        private void ReadScaleWeight_P100(string sConnectString)
        {
            int ret;
            int iCntError = 0;
            bool bCon = false;
            bool bChangeBoud = false;
            // Serial number known when the thread starts; a device that reports a different one is
            // refused in the parameters stage.
            string BufSN = mScaleInfo.SN;
            Log mLog = new Log(sConnectString.Split(new Char[] { ':' })[0], true);

            if (sConnectString == "")
                return;

            ScalesSyrifenLocal mScaleK = new ScalesSyrifenLocal();


            try
            {
                
                while (true)
                {
                    bCon = true;
                    mScaleK.Connection = sConnectString;
                    mScaleK.ComBoude = mScaleInfo.ComBoude;
                    mLog.addlog("Connect P100 = " + mScaleK.ComBoude);

                    // The driver has already taken the current baud rate, so the toggle affects
                    // only the next attempt. Example: with 4800 stored, this attempt uses 4800 and
                    // the next one uses 57600. The flag is set only after an RS232 or USB
                    // interface is detected, and it stays set.
                    if (bChangeBoud) mScaleInfo.ComBoude = (mScaleInfo.ComBoude == 4800 ? 57600 : 4800);
                    ret = mScaleK.OpenConnection();
                    if (ret != 0)
                    {
                        mScaleK.CloseConnection();
                        mLog.addlog("Connect Error = " + ret + "," + iCntError);
                        // After six connect failures (count above 5) the scale is marked not
                        // working and retried every 2 s; before that, retries come every 400 ms.
                        if (iCntError > 5)
                        {
                            lock (mWeight)
                            {
                                mWeight.IsNotError = false;
                            }
                            Threading.Thread.Sleep(2000);
                            continue;
                        }
                        iCntError++;
                        Threading.Thread.Sleep(400);
                        continue;
                    }
                    mLog.addlog("Connect Ok");


                    Threading.Thread.Sleep(200);
                    mLog.addlog("Get Serial ");
                    // On failure this stage waits 2 s or 400 ms, then closes and waits another 400
                    // ms before the outer loop retries.
                    ret = mScaleK.ReadScaleInfo();
                    if (ret != 0)
                    {
                        mLog.addlog("Get Serial Error = " + ret + "," + iCntError);
                        if (iCntError > 5)
                        {
                            lock (mWeight)
                            {
                                mWeight.IsNotError = false;
                            }
                            Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            iCntError++;
                            Threading.Thread.Sleep(400);
                        }
                        mScaleK.CloseConnection();
                        Threading.Thread.Sleep(400);
                        continue;
                    }
                    mLog.addlog("Get Serial Ok");


                    Threading.Thread.Sleep(200);
                    mLog.addlog("Get Name ");
                    ret = mScaleK.ReadScaleParameters();
                    // A connection is accepted only when the parameters read succeeds and the
                    // serial number matches BufSN; a mismatch also marks the scale as not working.
                    if ((ret != 0)||(BufSN != mScaleK.SerialNumber))
                    {
                        if(ret == 0)
                        {
                            mLog.addlog("Get Serial Error Change  " + BufSN +","+ mScaleK.SerialNumber);
                            lock (mWeight)
                            {
                                mWeight.IsNotError = false;
                            }                            
                        }
                        else
                            mLog.addlog("Get Name Error = " + ret + "," + iCntError);
                        mScaleK.CloseConnection();
                        Threading.Thread.Sleep(400);
                        continue;
                    }
                    mLog.addlog("Get Name Ok");
                    lock (mScaleInfo)
                    {
                        mScaleInfo.SN = mScaleK.SerialNumber;

                        // Only serial and USB interfaces (0 and 1) turn on baud-rate toggling for
                        // later reconnects; codes above 3 show "___".
                        switch (mScaleK.ActiveInterface)
                        {
                            case 0:
                                mScaleInfo.SInterface = "RS232";
                                bChangeBoud = true;
                                break;
                            case 1:
                                mScaleInfo.SInterface = "USB";
                                bChangeBoud = true;
                                break;
                            case 2:
                                mScaleInfo.SInterface = "Ethernet";
                                break;
                            case 3:
                                mScaleInfo.SInterface = "Wi-Fi";
                                break;
                            default:
                                mScaleInfo.SInterface = "___";
                                break;
                        }
                        mScaleInfo.SName = mScaleK.Name;
                    }

                    mLog.addlog("Get Weight init");
                    lock (mWeight)
                    {
                        mWeight.IsNotError = true;
                    }
                    // The inner loop reads the weight back to back; 0, 108, 109 and codes 201 to
                    // 299 keep it running.
                    do
                    {
                        mLog.addlog("Get Weight ");
                        // Resetting here means failures are counted only across the connect and
                        // info stages, never across weight reads.
                        iCntError = 0;
                        ret = mScaleK.ReadSyrifen();
                        switch (ret)
                        {
                            case 0:
                                mLog.addlog("Get Weight Ok");
                                lock (mWeight)
                                {
                                    mWeight.Weight = mScaleK.Weight;
                                    mWeight.Division = mScaleK.Division;
                                    mWeight.Stable = mScaleK.Stable;
                                    mWeight.Tare = mScaleK.bTare;
                                    mWeight.unit = Units.Kilogramm;
                                    mWeight.Error = 0;
                                }
                                bCon = true;
                                break;
                            // Codes 108 and 109 keep the last weight, set the Error flag and clear
                            // Stable.
                            case 108:
                            case 109:
                                mLog.addlog("Get Weight H");
                                lock (mWeight)
                                {
                                    mWeight.Error = 1;
                                    mWeight.Stable = 0;
                                }
                                bCon = true;
                                break;
                            default:
                                // Codes 201 to 299 are handled like 108 and 109 but logged with
                                // 100 subtracted. Example: 205 is logged as "Err105".
                                if ((ret > 200) && (ret < 300))
                                {
                                    mLog.addlog("Get Weight Err" + (ret - 100));
                                    lock (mWeight)
                                    {
                                        mWeight.Error = 1;
                                        mWeight.Stable = 0;
                                    }

                                }
                                else
                                {
                                    mLog.addlog("Get Weight Error = " + ret+","+iCntError);
                                    mLog.addlog("Close");
                                    mScaleK.CloseConnection();
                                    Threading.Thread.Sleep(1000);

                                    bCon = false;
                                }
                                break;
                        }

                    } while (bCon);
                    Threading.Thread.Sleep(400);
                }

            }
            catch (Threading.ThreadAbortException)
            {
                mLog.addlog("EndProcess");
                mScaleK.CloseConnection();
                mLog.addlog("EndProcess Ok");
            }

        }

        /// <summary>
        /// Runs on the UI thread and copies the shared reading and ScaleInfo texts into the
        /// controls.
        /// </summary>
        private void timer300mS_Tick(object sender, EventArgs e)
        {
            
            string BufWeight;
            // Stopping the timer for the length of the handler means ticks cannot pile up, and the
            // next interval counts from the end of this one.
            timer300mS.Stop();

            if (mWeight != null)
            {
                lock (mWeight)
                {
                    try
                    {
                        if (mWeight.Error == 0)
                        {
                            // Rewrites the label only when the text changed, which avoids needless
                            // repaints every 300 ms.
                            BufWeight = (mWeight.sWeight != "" ? mWeight.sWeight : mWeight.GetWeight());
                            if (tWeight.Text != BufWeight)
                                tWeight.Text = BufWeight;
                            lNet.Visible = mWeight.GetTare();
                        }
                        else
                        {
                            // When Error is set, the label shows this text and the NET label keeps
                            // its last state.
                            tWeight.Text = "Ошибка!";
                        }
                    }
                    catch { }
                    // The not-working state hides the whole form; it reappears on the first tick
                    // after a polling loop sets IsNotError back to true.
                    if (mWeight.IsNotError)
                    {
                        this.BackColor = System.Drawing.Color.Azure;
                        if (!Visible) Visible = true;

                    }
                    else
                    {
                        this.BackColor = System.Drawing.Color.PapayaWhip;
                        if (Visible) Visible = false;
                    }
                }


                // Name and interface are read outside the mWeight lock; the polling threads write
                // them into ScaleInfo.
                if (lScaleName.Text != mScaleInfo.SName)
                    lScaleName.Text = mScaleInfo.SName;
                // The connection label is refreshed only when the interface text changes.
                if (lInterface.Text != mScaleInfo.SInterface)
                {
                    lInterface.Text = mScaleInfo.SInterface;
                    lConnection.Text = mScaleInfo.Connection;
                }
            }
            timer300mS.Start();
        }

        /// <summary>
        /// Opens the single-scale view as a modal dialog, passing this form along with the scale's
        /// name, serial number and key. The MDI parent stays minimized while the dialog is open.
        /// </summary>
        private void CreateScaleSingleView()
        {

            ScaleSingleView fSingleView = new ScaleSingleView(mScaleInfo.SName, mScaleInfo.SN, this, mScaleInfo.mKey);
            // Requires this form to have an MDI parent. Update repaints the parent before
            // ShowDialog blocks.
            this.MdiParent.WindowState = FormWindowState.Minimized;
            this.MdiParent.Update();
            fSingleView.ShowDialog();
            this.MdiParent.WindowState = FormWindowState.Normal;
            fSingleView.Dispose();
        }

        /// <summary>
        /// True creates and starts a new polling thread for the configured protocol and restarts
        /// the timer. False aborts the thread, whose ThreadAbortException handler closes the
        /// driver, then stops the timer.
        /// </summary>
        public void SetEnableDriver(bool Enabled)
        {
            if (Enabled)
            {
                switch (mScaleInfo.ScaleProtokol)
                {
                    case ScaleData.Protocols.Protokol_100:
                        ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P100(mScaleInfo.Connection); });
                        break;
                    case ScaleData.Protocols.Protokol_1C:
                        ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_1C(mScaleInfo.Connection); });
                        break;
                    case ScaleData.Protocols.Protokol_BK:
                        ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_BK(mScaleInfo.Connection); });
                        break;
                    case ScaleData.Protocols.Protokol_2:
                        ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P2(mScaleInfo.Connection, ScaleData.Protocols.Protokol_2); });
                        break;
                    case ScaleData.Protocols.Protokol_stndr:
                        ThreadReadScaleWeight = new Threading.Thread(() => { ReadScaleWeight_P2(mScaleInfo.Connection, ScaleData.Protocols.Protokol_stndr); });
                        break;

                    default:
                        break;
                }

                // The new thread replaces the field, so a thread started earlier is no longer
                // reachable through it.
                ThreadReadScaleWeight.IsBackground = true;
                ThreadReadScaleWeight.Start();
                //open timer
                timer300mS.Start();
            }
            else
            {
                // Abort raises ThreadAbortException inside the polling loop, which is what runs
                // the catch blocks that close the connection.
                ThreadReadScaleWeight.Abort();
                timer300mS.Stop();

            }
        }

        /// <summary>
        /// Each double-click handler below opens the same single-scale view, so a double-click
        /// anywhere on the form opens it.
        /// </summary>
        private void pBackground_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lNet_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void pBackground_Paint(object sender, PaintEventArgs e)
        {

        }

        private void ScaleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void tWeight_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void pWeight_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lScaleID_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lScaleName_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lInterface_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lConnection_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void ScaleForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CreateScaleSingleView();
        }

        private void lScaleName_Click(object sender, EventArgs e)
        {

        }

    }
}
