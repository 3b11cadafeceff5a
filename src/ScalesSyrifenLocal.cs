using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Scales
{
    /// <summary>
    /// Driver for protocol 100 and 1C scales over TCP ("address:port") or a serial port (any
    /// other connection string, at ComBoude; 4800 with even parity as the search probes it).
    /// Each exchange is one request frame and one reply frame: F8 55 CE, body length (2 bytes,
    /// low first), body (command byte, then data), checksum (sum of the body bytes, 2 bytes, low
    /// first). Requests have no data. Replies:
    /// 0x00 -> 0x01 scale info: IDN at body 3-5, serial number at 6-9 (low first), protocol at 10,
    /// interface at 17 (0 RS232, 1 USB, 2 Ethernet, 3 Wi-Fi);
    /// 0x90 -> 0x50 serial number at body 1-4;
    /// 0x20 -> 0x21 name, UTF-8 text at body 1 on;
    /// 0x23 -> 0x24 weight: int32 at body 1-4, division 5, stable 6, net 7;
    /// a scale that has no weight to give answers 0x28 with its error code at body 1.
    /// </summary>
    public class ScalesSyrifenLocal
    {
        public string Connection = "";
        public int ComBoude = 4800;
        public string SerialNumber = "";
        public string Name = "";
        public int ActiveInterface = -1;
        public int Weight;
        public int Division;
        public int Stable;
        public int bTare;

        private TcpClient mTcp;
        private SerialPort mSerialPort;
        private Stream mStream;

        /// <summary>
        /// Returns 0 when the connection is open, 1 when it cannot be opened.
        /// </summary>
        public int OpenConnection()
        {
            CloseConnection();
            try
            {
                string[] addr = Connection.Split(':');
                IPAddress ip;
                if (addr.Length == 2 && IPAddress.TryParse(addr[0], out ip))
                {
                    mTcp = new TcpClient();
                    mTcp.Connect(ip, int.Parse(addr[1]));
                    mStream = mTcp.GetStream();
                }
                else
                {
                    mSerialPort = new SerialPort(Connection, ComBoude, ComBoude == 4800 ? Parity.Even : Parity.None);
                    mSerialPort.Open();
                    mStream = mSerialPort.BaseStream;
                }
                mStream.ReadTimeout = 1000;
                mStream.WriteTimeout = 1000;
                return 0;
            }
            catch
            {
                CloseConnection();
                return 1;
            }
        }

        public void CloseConnection()
        {
            try
            {
                if (mTcp != null) mTcp.Close();
                if (mSerialPort != null) mSerialPort.Close();
            }
            catch { }
            mTcp = null;
            mSerialPort = null;
            mStream = null;
        }

        /// <summary>
        /// Serial number (0x90). Returns 0 on success, -1 otherwise.
        /// </summary>
        public int ReadSerial()
        {
            byte[] body = Exchange(0x90);
            if (body == null || body[0] != 0x50 || body.Length < 5)
                return -1;
            SerialNumber = BitConverter.ToInt32(body, 1).ToString();
            return 0;
        }

        /// <summary>
        /// Serial number and active interface (0x00). Returns 0 on success, -1 otherwise.
        /// </summary>
        public int ReadScaleInfo()
        {
            byte[] body = Exchange(0x00);
            if (body == null || body[0] != 0x01 || body.Length < 18)
                return -1;
            SerialNumber = BitConverter.ToInt32(body, 6).ToString();
            ActiveInterface = body[17];
            return 0;
        }

        /// <summary>
        /// Scale name (0x20). Returns 0 on success, -1 otherwise.
        /// </summary>
        public int ReadScaleParameters()
        {
            byte[] body = Exchange(0x20);
            if (body == null || body[0] != 0x21)
                return -1;
            Name = Encoding.UTF8.GetString(body, 1, body.Length - 1);
            return 0;
        }

        /// <summary>
        /// Weight (0x23). Returns 0 with the reading in Weight, Division, Stable and bTare, the
        /// scale's error code when it answers with one, or -1 when the exchange fails.
        /// </summary>
        public int ReadWeight()
        {
            byte[] body = Exchange(0x23);
            if (body != null && body[0] == 0x28 && body.Length > 1)
                return body[1];
            if (body == null || body[0] != 0x24 || body.Length < 8)
                return -1;
            Weight = BitConverter.ToInt32(body, 1);
            Division = body[5];
            Stable = body[6];
            bTare = body[7];
            return 0;
        }

        /// <summary>
        /// ReadWeight for protocol 100: a scale's error code comes back as 100 + code.
        /// </summary>
        public int ReadSyrifen()
        {
            int ret = ReadWeight();
            return ret > 0 ? 100 + ret : ret;
        }

        /// <summary>
        /// The request frame of a command; CodeData(0, out f) gives the 00 frame of the search.
        /// </summary>
        public void CodeData(int _command, out byte[] _frame)
        {
            int sum = CheckSum(new byte[] { (byte)_command });
            _frame = new byte[] { 0xF8, 0x55, 0xCE, 0x01, 0x00, (byte)_command, (byte)sum, (byte)(sum >> 8) };
        }

        private static int CheckSum(byte[] _body)
        {
            int sum = 0;
            foreach (byte b in _body)
                sum += b;
            return sum & 0xFFFF;
        }

        /// <summary>
        /// Sends a command and returns the body of the reply, or null on a timeout, a lost
        /// connection or a broken frame.
        /// </summary>
        private byte[] Exchange(int _command)
        {
            if (mStream == null)
                return null;
            try
            {
                byte[] frame;
                CodeData(_command, out frame);
                mStream.Write(frame, 0, frame.Length);
                byte[] head = ReadBytes(5);
                if (head[0] != 0xF8 || head[1] != 0x55 || head[2] != 0xCE)
                    return null;
                byte[] body = ReadBytes(head[3] + head[4] * 256);
                byte[] sum = ReadBytes(2);
                if (body.Length == 0 || CheckSum(body) != sum[0] + sum[1] * 256)
                    return null;
                return body;
            }
            catch
            {
                return null;
            }
        }

        private byte[] ReadBytes(int _count)
        {
            byte[] buf = new byte[_count];
            for (int n = 0; n < _count; )
            {
                int r = mStream.Read(buf, n, _count - n);
                if (r <= 0)
                    throw new IOException();
                n += r;
            }
            return buf;
        }
    }
}
