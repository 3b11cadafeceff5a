/*
 * Reads weight lines from a scale over a serial port and parses the latest one into public fields.
 * Start opens the port and hooks DataReceivedHandler, which gathers bytes until a newline and
 * stores the first complete line under dataLock. GetBKWeigth takes that line, clears it and fills
 * Weight, Division, Stable, bTare, bZero, Unit and ErrorCode. A 200 ms timer counts ticks since
 * data last arrived, and after enough silent ticks it clears isWork and closes the port. From then
 * on GetBKWeigth returns -1 until Start is called again.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Windows.Forms;

namespace ScalesView
{
    class ScalesBKLocal
    {
        SerialPort mPort;
        System.Threading.Thread ScaleReadProcess;

        /// <summary>
        /// DataReceivedHandler resets timeout to zero whenever data arrives, so the port closes
        /// only after 12 silent ticks in a row, about 2.4 s: the old value 11 is the first to pass
        /// the check.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (isWork)
            {
                if (timeout++ > 10)
                {
                    isWork=false;
                    try
                    {
                        mPort.Close();
                    }
                    catch 
                    { 
                    }
                }
            }
        }


        public int Weight, Division, Stable, Tare, bTare , bZero;

        public int TareDivision;
        public Units Unit;
        public int ErrorCode;
        string sData = "";
        string StrDataIn = "";
        readonly object dataLock = new object();

        int count;
        System.Timers.Timer timeoutTimer = new System.Timers.Timer(200);
        int timeout;
        public ScalesBKLocal()
        {
            timeoutTimer.Elapsed += OnTimedEvent;
            timeoutTimer.Start();
        }

        string buffer = "";
        private void DataReceivedHandler(
                            object sender,
                            SerialDataReceivedEventArgs e)
        {
           SerialPort sp = (SerialPort)sender;
            // The text after the last newline stays in buffer for the next event, so a line split
            // across two events is joined before it is used.
            buffer += sp.ReadExisting();
            var splitted = buffer.Split('\n');
            if (splitted.Length > 1)
            {
                buffer = splitted[splitted.Length - 1];
                lock (dataLock)
                    StrDataIn = splitted[0];
            }
            timeout = 0;
        }

        public bool isWork;
        static readonly bool isMono = Type.GetType("Mono.Runtime") != null;
        public bool Start(string port)
        {
            try
            {
                if (mPort != null && mPort.IsOpen)
                {
                    mPort.Close();
                }

                mPort = new SerialPort(port, 9600, Parity.None);
                mPort.WriteTimeout = 300;
                mPort.ReadTimeout = 300;
                mPort.Open();
                // Discards bytes already waiting, so the first stored line is one that arrived
                // after opening.
                mPort.ReadExisting();
                timeout = 0;
                isWork = true;

                mPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

                return true;
            }
            catch
            {
                return false;
            }
        }



        public void Stop()
        {
            try
            {
                if (mPort.IsOpen)
                {
                    mPort.Close();
                }
            }
            catch
            {

            }
        }

        string stm;
        string[] swr, sw_num;
        int sig = 1;
        public int GetBKWeigth()
        {
            if (!isWork) return -1;
            // Mono's SerialPort never raises DataReceived, so there the waiting bytes are read here.
            try { if (isMono && mPort.BytesToRead > 0) DataReceivedHandler(mPort, null); } catch { }
            string tsbuf;
            int gramm, kg;
            lock (dataLock)
            {
                // Taking and clearing the line means each received line is parsed at most once. A
                // call with no new line sees an empty string, fails the ST/US check and returns
                // -1.
                tsbuf = StrDataIn;
                StrDataIn = "";
            }
              if (tsbuf.Contains("ST")) Stable = 1;
              else if (tsbuf.Contains("US")) Stable = 0;
              else { ErrorCode = -1; return -1; }

            if (tsbuf.Contains("GS")) bTare = 0;
            else if (tsbuf.Contains("NT")) bTare = 1;
            else { ErrorCode = -1; return -1; }

            // Skips the first five characters, which the shown checks treat as the stability and
            // gross/net fields. A line that ends there leaves an empty remainder, which the split
            // below rejects.
            stm = tsbuf.Substring(Math.Min(5, tsbuf.Length)).Trim();
            if (stm.StartsWith("-")) 
            { 
                sig = -1; 
                stm = stm.Substring(1).Trim(); 
            }
            else sig=1;
              swr = stm.Split(' ');

              if (swr.Length < 2)
              {
                  ErrorCode = -1;
                  return -1;
              }
            sw_num=swr[0].Split('.');
            if (sw_num.Length<2) 
            {
                ErrorCode=-1;
                return -1;
            }
            if (!int.TryParse(sw_num[0],out kg)) 
            {
                ErrorCode=-1;
                return -1;
            }
            if (!int.TryParse(sw_num[1],out gramm)) 
            {
                ErrorCode=-1;
                return -1;
            }
            // The number of digits after the point sets the scale. "1.250" gives kg 1 and gramm
            // 250 with three digits, so Weight is 1250 and Division 1. "1.25" gives 125 with
            // Division 4, and any other length fails.
            switch (sw_num[1].Length)
            {
                case 2:
                    Division = 4;
                    Weight = kg * 100 + gramm;
                    break;
                case 3:
                    Weight = kg * 1000 + gramm;
                    Division= 1;
                    break;
                default:
                    ErrorCode = -1;
                    return -1;
            }
            // The sign is applied after scaling, so "-0.50" yields Weight -50 and bZero 0.
            Weight *=sig;
            bZero=(Weight==0)?1:0;

            ErrorCode = 0;

              // Any unit text other than exactly "g" is taken as kilograms.
              if (swr[1] == "g")
                  Unit = Units.Gramm;
              else
                  Unit = Units.Kilogramm;

              return 0;
        }
    }
}
