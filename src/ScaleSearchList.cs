/*
 * Searches the local network and the serial ports for scales and returns what it found as
 * ScaleData records. GetScales clears the shared candidate list, and GetListIP starts background
 * threads. One thread pings .1 to .253 on the subnet of each local IPv4 address, one broadcasts a
 * UDP packet and gathers replies, and one probes every serial port with several protocols in turn.
 * Ping successes and UDP replies lead to async TCP connects; ConnectCallback lists each host and
 * drives a three-command exchange through Send_Callback and Receive_Callback, whose replies
 * DecodeIP turns into ScaleData fields. GetListIP waits a fixed time plus the serial thread,
 * closes the network connections, and GetScales then copies the listed ScaleData objects out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using Scales;

namespace ScalesView
{
    /// <summary>
    /// Holds search state shared by the caller's thread, the three worker threads and the socket
    /// and ping callbacks. GetScales clears and reuses the same list, log and flags on every call.
    /// </summary>
    class ScaleSearchList
    {
        /// <summary>
        /// The thread handles are only used to start the workers; nothing in this class joins them,
        /// so GetListIP's timing alone decides when results are taken.
        /// </summary>
        Thread ThreadProcessIP;
        Thread ThreadProcessUDP;
        Thread ThreadProcessCOM;
        /// <summary>
        /// Reassigned for each local address in StartListUDP and closed at the end of that
        /// address's listening window.
        /// </summary>
        UdpClient udp;

        /// <summary>
        /// Filled from the search threads and from socket and ping callbacks, as well as from the
        /// caller's thread, so both lists are synchronized.
        /// </summary>
        public ArrayList log_str = ArrayList.Synchronized(new ArrayList());
        public ArrayList logIP_str = ArrayList.Synchronized(new ArrayList());

        /// <summary>
        /// Added to by async callbacks and by the serial thread while GetListIP waits. Every add,
        /// and every read or clear that may meet one, is under a lock on this list.
        /// </summary>
        private List<TCPp> ip_datalist = new List<TCPp>();
        /// <summary>
        /// TCP port for the connects and UDP port for the broadcast; GetScales overwrites it on
        /// every call, with 5001 as the default.
        /// </summary>
        private int IPPort = 5001;

        List<ScaleData> mListScale = new List<ScaleData>();

        /// <summary>
        /// False while the serial thread runs. StartListCOM sets it true when done, which ends
        /// GetListIP's wait; it stays true when no serial search is requested.
        /// </summary>
        private bool _ComSearchStatus = true;
        /// <summary>
        /// Set once GetListIP has closed the network entries; a connect that completes later is
        /// closed at once.
        /// </summary>
        private bool _IPSearchEnd = false;

        public ScaleSearchList()
        {

        }

        public void StoreLog()
        {

        }

        /// <summary>
        /// Per-candidate state for either a network host or a serial port. buff holds the last
        /// reply and has 50 bytes, more than the longest read of 34. LastCommand records the
        /// command just sent and so selects the next read length and step; LastAnsver records the
        /// reply code at buff[5]. Network entries have ip and tcp with ComPort empty, while serial
        /// entries have only ComPort and a null ip.
        /// </summary>
        private class TCPp
        {
            public IPAddress ip;
            public int port;
            public TcpClient tcp;
            public byte[] buff;
            public int LastCommand = -1;
            public int LastAnsver = -1;
            public string ComPort = "";
            public ScaleData mScaleData;

            public TCPp(IPAddress _ip, int _port, TcpClient _tcp)
            {
                ip = _ip;
                tcp = _tcp;
                port = _port;
                buff = new byte[50];
                LastCommand = -1;
                mScaleData = new ScaleData();
                ComPort = "";                
            }
            public TCPp(string _port)
            {
                ComPort = _port;
                buff = new byte[50];
                LastCommand = -1;
                mScaleData = new ScaleData();            
            }    
        }
        /// <summary>
        /// Passed through BeginReceive so that UdpReceiveCallback gets both the client and the
        /// endpoint.
        /// </summary>
        public class UdpState
        {
            public UdpClient u;
            public IPEndPoint e;
            public UdpState()
            {
            }
        }

        #region Протокол 100
        /// <summary>
        /// Reads the reply code at buff[5] and fills mScaleData. For any other code it returns
        /// false and changes nothing but LastAnsver.
        /// </summary>
        private bool DecodeIP(TCPp _scale)
        {
            int sn;
            _scale.LastAnsver = _scale.buff[5];
            switch (_scale.buff[5])
            {
                case 0x01://IDN
                    // Reply 0x01: bytes 8..10 form the IDN as six hex digits and bytes 11..14 a
                    // little-endian serial number. Byte 15 picks Protokol_1C when zero and
                    // Protokol_100 otherwise, and byte 22 is cast to Interfaces.
                    _scale.mScaleData.IDN = string.Format("{0:X2}{1:X2}{2:X2}", _scale.buff[8], _scale.buff[9], _scale.buff[10]);
                    // Example: bytes 11..14 = 0x01, 0x02, 0x00, 0x00 give 1 + 2*256 = 513. Under
                    // C#'s default unchecked arithmetic, a byte 14 of 0x80 or more makes sn
                    // negative.
                    sn = _scale.buff[11] + (_scale.buff[12] * 256) + (_scale.buff[13] * 65536) + (_scale.buff[14] * 16777216);
                    _scale.mScaleData.SN = sn.ToString();
                    _scale.mScaleData.Protokol = _scale.buff[15] == 0 ? ScaleData.Protocols.Protokol_1C : ScaleData.Protocols.Protokol_100;
                    _scale.mScaleData.Interface = (ScaleData.Interfaces)_scale.buff[22];
                    return true;
                case 0x50://SN
                    sn = (_scale.buff[6] + (_scale.buff[7] * 256) + (_scale.buff[8] * 65536) + (_scale.buff[9] * 16777216));
                    _scale.mScaleData.SN = sn.ToString();
                    _scale.mScaleData.Interface = ScaleData.Interfaces.Ethernet;
                    return true;
                // Either of these codes marks the host as a scale and records it as "ip:port".
                case 0x10:
                case 0x14:
                    _scale.mScaleData.IsScale = true;
                    _scale.mScaleData.Connection = string.Format("{0}:{1}", _scale.ip, _scale.port);
                    return true;
                default:
                    return false;
            }
        }
        #endregion
        #region Протокол BK

        /// <summary>
        /// BK devices are not queried: any received line containing "ST" or "US" identifies one,
        /// recorded at 9600 baud on the probed port.
        /// </summary>
        private bool DecodeBK(TCPp _scale, string _indata)
        {
            if (_indata.Contains("ST")|| _indata.Contains("US"))
            {
                _scale.mScaleData.IDN = "";
                _scale.mScaleData.SN = "";
                _scale.mScaleData.Protokol = ScaleData.Protocols.Protokol_BK;
                _scale.mScaleData.Interface = ScaleData.Interfaces.RS232;
                _scale.mScaleData.IsScale = true;
                _scale.mScaleData.Connection = _scale.ComPort;
                _scale.mScaleData.Boude = ScaleData.RS232Boude.Baude9600;
                return true;
            }
            return false; 
        }
        #endregion
        #region Протокол 2
        /// <summary>
        /// Identification rests on the reply length alone, exactly five bytes, the same length
        /// GetP2Weigth requires.
        /// </summary>
        private bool DecodeP2(TCPp _scale, byte[] _indata)
        {
            if (_indata.Length == 5)
            {
                _scale.mScaleData.IDN = "";
                _scale.mScaleData.SN = "";
                _scale.mScaleData.Protokol = ScaleData.Protocols.Protokol_2;
                _scale.mScaleData.Interface = ScaleData.Interfaces.RS232;
                _scale.mScaleData.IsScale = true;
                _scale.mScaleData.Connection = _scale.ComPort;
                _scale.mScaleData.Boude = ScaleData.RS232Boude.Baude4800;
                return true;
            }
            return false;
        }
        #endregion
        #region Стандарт
        /// <summary>
        /// Identification rests on the reply length alone, exactly two bytes, as GetStndrtWeigth
        /// expects for each reply.
        /// </summary>
        private bool DecodeStndrt(TCPp _scale, byte[] _indata)
        {
            if (_indata.Length == 2)
            {
                _scale.mScaleData.IDN = "";
                _scale.mScaleData.SN = "";
                _scale.mScaleData.Protokol = ScaleData.Protocols.Protokol_stndr;
                _scale.mScaleData.Interface = ScaleData.Interfaces.RS232;
                _scale.mScaleData.IsScale = true;
                _scale.mScaleData.Connection = _scale.ComPort;
                _scale.mScaleData.Boude = ScaleData.RS232Boude.Baude19200;
                return true;
            }
            return false;
        }
        #endregion
        #region Com port full

        /// <summary>
        /// Sent in the order A0, 90, 00, over TCP by the callback chain and over serial by TestCom.
        /// The replies read after them are 14, 12 and 34 bytes long.
        /// </summary>
        byte[] commandA0 = new byte[] { 0xf8, 0x55, 0xce, 0x01, 0x00, 0xA0, 0xA0, 0x00 };
        byte[] command00 = new byte[] { 0xf8, 0x55, 0xce, 0x01, 0x00, 0x00, 0x00, 0x00 };
        byte[] command90 = new byte[] { 0xf8, 0x55, 0xce, 0x01, 0x00, 0x90, 0x90, 0x00 };

        /// <summary>
        /// Same reply layout as DecodeIP, but it logs each reply, sets Interface to RS232 for the
        /// 0x50 reply and records the port name as Connection.
        /// </summary>
        private bool DecodeCOM(TCPp _scale)
        {
            int sn;
            _scale.LastAnsver = _scale.buff[5];
            switch (_scale.buff[5])
            {
                case 0x01://IDN
                    log_str.Add(string.Format("{0},Receive 01", _scale.ComPort));
                    _scale.mScaleData.IDN = string.Format("{0:X2}{1:X2}{2:X2}", _scale.buff[8], _scale.buff[9], _scale.buff[10]);
                    sn = _scale.buff[11] + (_scale.buff[12] * 256) + (_scale.buff[13] * 65536) + (_scale.buff[14] * 16777216);
                    _scale.mScaleData.SN = sn.ToString();
                    _scale.mScaleData.Protokol = _scale.buff[15] == 0 ? ScaleData.Protocols.Protokol_1C : ScaleData.Protocols.Protokol_100;
                    _scale.mScaleData.Interface = (ScaleData.Interfaces)_scale.buff[22];
                    return true;
                case 0x50://SN
                    log_str.Add(string.Format("{0},Receive 50", _scale.ComPort));
                    sn = (_scale.buff[6] + (_scale.buff[7] * 256) + (_scale.buff[8] * 65536) + (_scale.buff[9] * 16777216));
                    _scale.mScaleData.SN = sn.ToString();
                    _scale.mScaleData.Interface = ScaleData.Interfaces.RS232;
                    return true;
                case 0x10:
                case 0x14:
                    log_str.Add(string.Format("{0},Receive {1}", _scale.ComPort, _scale.buff[5]));
                    _scale.mScaleData.IsScale = true;
                    _scale.mScaleData.Connection = _scale.ComPort;
                    return true;
                default:
                    log_str.Add(string.Format("Err {0},Receive {1}", _scale.ComPort, _scale.buff[5]));
                    return false;
            }
        }
        #endregion               

        /// <summary>
        /// Handles the end of each ping and disposes of the Ping first. A successful reply from any
        /// address other than the local address whose subnet was scanned starts an async TCP
        /// connect to IPPort with a 1 s receive timeout. The outcome of that connect arrives in
        /// ConnectCallback.
        /// </summary>
        private void pingSender_Complete(object sender, PingCompletedEventArgs e)
        {
            ((Ping)sender).Dispose();
            // The user state is this ping's IPp; no caller hands in a waiter to signal.
            if (e.Cancelled)
            {
                (e.UserState as AutoResetEvent)?.Set();
                return;
            }
            if (e.Error != null)
            {
                (e.UserState as AutoResetEvent)?.Set();
                return;
            }

            TcpClient t;
            PingReply r = e.Reply;
            IPAddress ip = ((IPp)e.UserState).ip;
            IPAddress cur_ip = ((IPp)e.UserState).cur_ip;
            if (r.Status == IPStatus.Success)
            {
                // Skips the scanning machine's own address.
                if (!cur_ip.Equals(ip))
                {
                    t = new TcpClient(AddressFamily.InterNetwork);
                    t.ReceiveTimeout = 1000;

                    TCPp scale = new TCPp(ip, IPPort, t);
                    t.BeginConnect(ip, IPPort, new AsyncCallback(ConnectCallback), scale);
                    string s = string.Format("Send Connect: {0},{1},{2},{3}", ip.ToString(), cur_ip.ToString(), r.Address.ToString(), r.Status.ToString());
                    logIP_str.Add(s);
                }
            }
            return;
        }
        /// <summary>
        /// Runs once per UDP reply. Any sender that replies gets a TCP connect on IPPort; a host
        /// that was also found by ping is closed again in ConnectCallback.
        /// </summary>
        public void UdpReceiveCallback(IAsyncResult ar)
        {
            UdpClient u = ((UdpState)(ar.AsyncState)).u;
            IPEndPoint ep = ((UdpState)(ar.AsyncState)).e;
            try
            {
                // ep is a local copy of the shared state's reference. EndReceive replaces only
                // this local variable with the sender's endpoint, so state.e stays the broadcast
                // endpoint for the other pending receives.
                u.EndReceive(ar, ref ep);
            }
            catch
            {
                return;
            }

            TcpClient t = new TcpClient(AddressFamily.InterNetwork);
            logIP_str.Add("Find UDP IP " + ep.Address.ToString() + " Send Connewct");
            t.ReceiveTimeout = 1000;

            TCPp scale = new TCPp(ep.Address, IPPort, t);
            t.BeginConnect(ep.Address, IPPort, new AsyncCallback(ConnectCallback), scale);
        }

        /// <summary>
        /// Step of the TCP chain after each read: decodes buff, then sends the next command. After
        /// A0 it sends 90, after 90 it sends 00, and after 00 it stops; Send_Callback starts the
        /// next read. A read of zero bytes ends the chain silently, and any exception is logged as
        /// "Error = 2".
        /// </summary>
        private void Receive_Callback(IAsyncResult ar)
        {
            log_str.Add("R");
            try
            {
                TCPp t = (TCPp)ar.AsyncState;
                if (t != null)
                {
                    if (t.tcp.Connected)
                    {
                        int n = t.tcp.GetStream().EndRead(ar);
                        if (n > 0)
                        {
                            log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "Begin Decode"));
                            // A failed decode does not stop the chain; the next command is sent
                            // whatever the reply code was.
                            if (DecodeIP(t))
                                log_str.Add(string.Format("{0},{1},Command=0x{2:x},Ansver=0x{3:x}", t.ip.ToString(), "Decode ok", t.LastCommand, t.LastAnsver));
                            switch (t.LastCommand)
                            {
                                case 0:
                                    log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "Dicsonnect"));
                                    break;
                                case 0x90:
                                    // LastCommand is set before BeginWrite because Send_Callback
                                    // reads it to choose the reply length.
                                    t.LastCommand = 0;
                                    log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "BeginSend 0x00"));
                                    t.tcp.GetStream().BeginWrite(command00, 0, command00.Length, new AsyncCallback(Send_Callback), t);
                                    break;
                                case 0xA0:
                                    t.LastCommand = 0x90;
                                    log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "BeginSend 0x90"));
                                    t.tcp.GetStream().BeginWrite(command90, 0, command90.Length, new AsyncCallback(Send_Callback), t);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "Dicsonnect no read error"));
                    }
                }
                else
                {
                    log_str.Add("Error = 3");
                }
            }
            catch (Exception)
            {
                log_str.Add("Error = 2");
            }
        }
        /// <summary>
        /// Completes a write and starts reading the reply into buff. The length follows
        /// LastCommand: 14 after A0, 12 after 90, and 34 otherwise, that is after 00. BeginRead may
        /// return fewer bytes; Receive_Callback decodes whatever is in buff.
        /// </summary>
        private void Send_Callback(IAsyncResult ar)
        {
            try
            {
                TCPp t = (TCPp)ar.AsyncState;
                if (t != null)
                {
                    t.tcp.GetStream().EndWrite(ar);
                    int len;
                    switch (t.LastCommand)
                    {
                        case 0x90:
                            len = 12;
                            break;
                        case 0xA0:
                            len = 14;
                            break;
                        default:
                            len = 34;
                            break;
                    }
                    log_str.Add(string.Format("{0},{1},Command=0x{2:x},ReadLen={3}", t.ip.ToString(), "BeginReceave", t.LastCommand, len));
                    t.tcp.GetStream().ReadTimeout = 500;
                    t.tcp.GetStream().BeginRead(t.buff, 0, len, new AsyncCallback(Receive_Callback), t);
                }
            }
            catch (Exception)
            {
                log_str.Add("Error = 4");
            }
        }
        /// <summary>
        /// Every host that accepts the connection during the search joins ip_datalist once, before
        /// any reply arrives. GetScales therefore also returns hosts that never decode as scales,
        /// and their IsScale stays false.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                TCPp t = (TCPp)ar.AsyncState;
                if (t != null)
                {
                    if (t.tcp.Connected)
                    {
                        t.tcp.NoDelay = false;
                        // Set before the write so that Send_Callback reads 14 bytes for the A0
                        // reply.
                        t.LastCommand = 0xA0;
                        t.tcp.GetStream().ReadTimeout = 100;
                        lock (ip_datalist)
                        {
                            // A host already listed (it answered both the ping and the broadcast),
                            // or one that connects after GetListIP closed the entries, is closed.
                            if (_IPSearchEnd || ip_datalist.Exists(x => t.ip.Equals(x.ip)))
                            {
                                t.tcp.Close();
                                return;
                            }
                            ip_datalist.Add(t);
                        }
                        log_str.Add(string.Format("{0},{1}", t.ip.ToString(), "Connect, BeginSend 0xa0"));
                        t.tcp.GetStream().BeginWrite(commandA0, 0, commandA0.Length, new AsyncCallback(Send_Callback), t);
                        logIP_str.Add("Connect  OK: " + t.ip.ToString());
                    }
                    else
                    {
                        // A connect that did not succeed is closed and never listed.
                        t.tcp.Close();
                    }
                }
            }
            catch (Exception)
            {
                log_str.Add("Error = 5");
            }
        }

        /// <summary>
        /// Runs a full blocking search on the calling thread. It takes at least about 3 s, and up
        /// to about 18 s with serial probing. It returns an empty list without searching when both
        /// flags are false. The returned list holds the entries' own ScaleData objects, not copies
        /// made here.
        /// </summary>
        public List<ScaleData> GetScales(int port, bool IsIP, bool IsCOM)
        {
            List<ScaleData> outList = new List<ScaleData>();            
            if (!IsCOM && !IsIP)
                return outList;
            lock (ip_datalist)
            {
                ip_datalist.Clear();
            }
            // Only log_str is cleared, so logIP_str accumulates across searches.
            log_str.Clear();
            // Set before the workers start, since the ping, UDP and connect code all read IPPort.
            IPPort = port;

            GetListIP(IsIP, IsCOM);            
            lock (ip_datalist)
            {
                for (int i = 0; i < ip_datalist.Count; i++)
                {
                    outList.Add(ip_datalist[i].mScaleData);
                }
            }
            return outList;
        }
        public List<ScaleData> GetScales()
        {

            return GetScales(5001,true,true);
        }
        public List<ScaleData> GetScales(int port)
        {
            return GetScales(port, true, true);
        }
        /// <summary>
        /// true searches only the serial ports and false only the network, on port 5001.
        /// </summary>
        public List<ScaleData> GetScales(bool IsCom)
        {
            return GetScales(5001, !IsCom, IsCom);
        }

        /// <summary>
        /// Starts the workers, then waits a fixed 3 s, followed by up to 15 more 1 s sleeps while
        /// the serial thread is running: at most about 18 s. It does not wait for the network
        /// threads; whatever has connected by then is kept. With IsIP it then sets _IPSearchEnd and
        /// closes every listed TCP connection under the lock.
        /// </summary>
        private void GetListIP(bool IsIP, bool IsCOM)
        {
            int i;
            _IPSearchEnd = false;
            if (IsIP)
            {
                ThreadProcessIP = new Thread(() => StartListIP());
                ThreadProcessIP.IsBackground = true;
                ThreadProcessIP.Start();
                ThreadProcessUDP = new Thread(() => StartListUDP());
                ThreadProcessUDP.IsBackground = true;
                ThreadProcessUDP.Start();
            }
            // Reset to true first so the wait loop below is skipped when no serial search runs.
            _ComSearchStatus = true;
            if (IsCOM)
            {
                _ComSearchStatus = false;
                ThreadProcessCOM = new Thread(() => StartListCOM());
                ThreadProcessCOM.IsBackground = true;
                ThreadProcessCOM.Start();
            }
            Thread.Sleep(3000);
            i = 0;
            // Example: a serial scan that ends after 7.5 s is seen at the check near 8 s. One
            // still running at 18 s is left to go on in the background.
            while (!_ComSearchStatus)
            {
                if (i++ >= 15) break;
                Thread.Sleep(1000);
            }
            if (IsIP)
            {
                lock (ip_datalist)
                {
                    _IPSearchEnd = true;
                    for (i = 0; i < ip_datalist.Count; i++)
                    {
                        try
                        {
                            if (ip_datalist[i].tcp.Connected)
                            {
                                log_str.Add(string.Format("{0},{1}", ip_datalist[i].tcp.Client.LocalEndPoint.ToString(), "Dicsonnect"));
                                ip_datalist[i].tcp.Close();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Probe for the A0/90/00 exchange at 57600 baud with no parity.
        /// </summary>
        private bool TestCom(string comport)
        {
            return TestCom(comport, 57600, Parity.None);
        }
        /// <summary>
        /// Runs the TCP command chain synchronously over serial. For each of A0, 90 and 00 it waits
        /// 100 ms, writes, waits 200 ms, reads a fixed length with a 300 ms timeout and decodes. A
        /// write failure, a read timeout or an unrecognised reply closes the port and returns
        /// false. The whole probe is skipped unless GlobalSettings.isP100_En is set.
        /// </summary>
        private bool TestCom(string comport, int boude, Parity _par)
        {
            if (!GlobalSettings.isP100_En)
                return false;
            SerialPort sp = new SerialPort(comport, boude, _par);
            try
            {
                sp.Open();
            }
            catch
            {
                return false;
            }
            if (sp.IsOpen)
            {
                TCPp scale = new TCPp(comport);
                sp.WriteTimeout = 300;
                sp.ReadTimeout = 300;
                byte[] outCommand;
                int readLen = 0;
                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0:
                            outCommand = commandA0;
                            readLen = 14;
                            scale.LastCommand = 0xA0;
                            log_str.Add(string.Format("{0}:{1},Send A0", comport, boude));
                            break;
                        case 1:
                            outCommand = command90;
                            scale.LastCommand = 0x90;
                            readLen = 12;
                            log_str.Add(string.Format("{0}:{1}, Send 90", comport, boude));
                            break;
                        case 2:
                            outCommand = command00;
                            scale.LastCommand = 0x00;
                            readLen = 34;
                            lock (ip_datalist)
                            {
                                // The entry is listed before the 00 command is sent, so a port
                                // that answered A0 and 90 stays in the results even if the 00 step
                                // then fails. Boude records 57600 as such and any other rate as
                                // 4800.
                                scale.mScaleData.Boude = boude == 57600 ? ScaleData.RS232Boude.Baude57600 : ScaleData.RS232Boude.Baude4800;
                                ip_datalist.Add(scale);
                                log_str.Add(string.Format("{0}:{1},Send 00", comport, boude));
                            }
                            break;
                        default:
                            outCommand = command00;
                            scale.LastCommand = -1;
                            readLen = 34;
                            break;
                    }
                    Thread.Sleep(100);
                    try
                    {
                        sp.Write(outCommand, 0, outCommand.Length);
                    }
                    catch
                    {
                        sp.Close();
                        return false;
                    }
                    Thread.Sleep(200);
                    try
                    {
                        // Read can return fewer bytes than readLen, in which case the rest of buff
                        // keeps older content.
                        sp.Read(scale.buff, 0, readLen);                         
                    }
                    catch (TimeoutException)
                    {
                        sp.Close();
                        return false;
                    }
                    if (!DecodeCOM(scale))
                    {
                        sp.Close();
                        return false;
                    }
                    // Overwrites the reply code so the next step cannot decode a stale one. If the
                    // next read does not replace byte 5, 0x44 matches no case and DecodeCOM
                    // returns false.
                    scale.buff[5] = 0x44;

                }                                
                sp.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Passive probe: sends nothing and reads up to four lines at the given rate, each with a
        /// 300 ms timeout. The first line DecodeBK accepts lists the port and returns true. Any
        /// read exception, including a timeout, returns false at once. Requires
        /// GlobalSettings.isBK_En.
        /// </summary>
        private bool TestComBK(string comport, int boude, Parity _par)
        {
            if (!GlobalSettings.isBK_En)
                return false;
            string InData = "";
            SerialPort sp = new SerialPort(comport, boude, _par);
            try
            {
                sp.Open();
            }
            catch
            {
                return false;
            }
            if (sp.IsOpen)
            {
                TCPp scale = new TCPp(comport);
                sp.WriteTimeout = 300;
                sp.ReadTimeout = 300;
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        Thread.Sleep(100);
                        InData = sp.ReadLine();
                    }
                    catch
                    {
                        sp.Close();
                        return false;
                    }
                    if (DecodeBK(scale, InData))
                    {
                        lock (ip_datalist)
                        {
                            ip_datalist.Add(scale);
                        }
                        sp.Close();
                        return true;
                    }
                }
                sp.Close();
                return false;
            }
            return false;
        }
        /// <summary>
        /// Sends the same single byte as GetP2Weigth, waits 200 ms and takes every buffered byte.
        /// Exactly five bytes list the port as Protokol_2. Requires GlobalSettings.isP2_En.
        /// </summary>
        private bool TestProt2(string comport, int boude, Parity _par)
        {
            if (!GlobalSettings.isP2_En)
                return false;
            SerialPort sp = new SerialPort(comport, boude, _par);
            try
            {
                sp.Open();
            }
            catch
            {
                return false;
            }
            if (sp.IsOpen)
            {
                TCPp scale = new TCPp(comport);
                sp.WriteTimeout = 300;
                sp.ReadTimeout = 300;
                byte[] outCommand = new byte[] { 0x4A };
                try
                {
                    sp.Write(outCommand, 0, 1);
                }
                catch
                {
                    sp.Close();
                    return false;
                }
                Thread.Sleep(200);
                if (sp.BytesToRead > 0)
                {
                    byte[] InData = new byte[sp.BytesToRead];
                    sp.Read(InData, 0, InData.Length);
                    if (DecodeP2(scale, InData))
                    {
                        lock (ip_datalist)
                        {
                            ip_datalist.Add(scale);
                        }
                        sp.Close();
                        return true;
                    }                    
                }
                sp.Close();
            }
            return false;
        }
        /// <summary>
        /// Sends the same byte as the second command of GetStndrtWeigth. If exactly two bytes are
        /// waiting after 200 ms, the port is listed as Protokol_stndr. Requires
        /// GlobalSettings.isStndrt_En.
        /// </summary>
        private bool TestProtStndrt(string comport, int boude, Parity _par)
        {
            if (!GlobalSettings.isStndrt_En)
                return false;
            SerialPort sp = new SerialPort(comport, boude, _par);
            try
            {
                sp.Open();
            }
            catch
            {
                return false;
            }
            if (sp.IsOpen)
            {
                TCPp scale = new TCPp(comport);
                sp.WriteTimeout = 300;
                sp.ReadTimeout = 300;
                byte[] outCommand = new byte[] { 0x45 };
                try
                {
                    sp.Write(outCommand, 0, 1);
                }
                catch
                {
                    sp.Close();
                    return false;
                }
                Thread.Sleep(200);
                if (sp.BytesToRead > 0)
                {
                    byte[] InData = new byte[sp.BytesToRead];
                    sp.Read(InData, 0, InData.Length);
                    if (DecodeStndrt(scale, InData))
                    {
                        lock (ip_datalist)
                        {
                            ip_datalist.Add(scale);
                        }
                        sp.Close();
                        return true;
                    }
                }
                sp.Close();
            }
            return false;
        }
        /// <summary>
        /// Tries each serial port with the probes in a fixed order, and the || chain skips the
        /// remaining probes once one returns true. Each probe opens and closes the port itself.
        /// Setting _ComSearchStatus at the end releases GetListIP's wait; with no ports it is set
        /// at once.
        /// </summary>
        private void StartListCOM()
        {
            string[] ports = SerialPort.GetPortNames();
            for (int i = 0; i < ports.Length; i++)
            {
                log_str.Add("Start " + ports[i]);
                bool isFound = false;
                isFound = isFound || TestComBK(ports[i], 9600, Parity.None);
                isFound = isFound || TestProt2(ports[i], 4800, Parity.Even);
                isFound = isFound || TestProtStndrt(ports[i], 19200, Parity.Space);
                isFound = isFound || TestCom(ports[i]);
                isFound = isFound || TestCom(ports[i], 4800, Parity.Even);
            }
            _ComSearchStatus = true;
        }
        private void StartListIP()
        {
            string PcHost = Dns.GetHostName();
            IPHostEntry IpEntry = Dns.GetHostEntry(PcHost);
            IPAddress[] Address = IpEntry.AddressList;
            List<IPAddress> LocalIP = new List<IPAddress>();
            for (int i = 0; i < Address.Length; i++)
            {
                if (Address[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    if (Address[i].ToString() != "127.0.0.1")
                        LocalIP.Add(Address[i]);
                }
            }
            for (int i = 0; i < LocalIP.Count; i++)
            {
                Ping pingSender;
                byte[] b = LocalIP[i].GetAddressBytes();
                for (int j = 1; j < 254; j++)
                {
                    try
                    {
                        IPAddress ip = IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", b[0], b[1], b[2], j));
                        pingSender = new Ping();
                        pingSender.PingCompleted += new PingCompletedEventHandler(pingSender_Complete);
                        byte[] buffer = Encoding.ASCII.GetBytes(".............................");
                        PingOptions options = new PingOptions(200, true);
                        // The state carries the target and the local address it came from, so the
                        // completion handler can skip the local machine.
                        IPp state = new IPp(ip, LocalIP[i], i);
                        pingSender.SendAsync(ip, 3000, buffer, options, state);
                        logIP_str.Add("Ping: " + ip.ToString());
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// For each host address that is not IPv6 link-local, a new UdpClient broadcasts one packet
        /// built by ScalesSyrifenLocal.CodeData(0) to IPPort and then listens. Exceptions for one
        /// address are swallowed and the loop moves on to the next. Always returns 0.
        /// </summary>
        public int StartListUDP()
        {
            int count = 0;
            string PcHost = Dns.GetHostName();
            IPHostEntry IpEntry = Dns.GetHostEntry(PcHost);
            IPAddress[] Address = IpEntry.AddressList;
            for (int i = 0; i < Address.Length; i++)
            {
                if (!Address[i].IsIPv6LinkLocal)
                {
                    try
                    {
                        udp = new UdpClient();

                        ScalesSyrifenLocal sl = new ScalesSyrifenLocal();

                        IPEndPoint EP0 = new IPEndPoint(IPAddress.Broadcast, IPPort);
                        byte[] pl;
                        sl.CodeData(0, out pl);
                        udp.Send(pl, pl.Length, EP0);

                        UdpState state = new UdpState();
                        state.e = EP0;
                        state.u = udp;
                        logIP_str.Add("START UDP!!!!!");
                        count = 0;
                        // Queues 100 receives 20 ms apart, about 2 s of listening. Closing the
                        // client afterwards makes the receives still pending complete with an
                        // exception, which UdpReceiveCallback catches before returning.
                        while (count < 100)
                        {
                            udp.BeginReceive(new AsyncCallback(UdpReceiveCallback), state);
                            count++;
                            Thread.Sleep(20);
                        }
                        udp.Close();
                    }
                    catch
                    {
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Ping user state: ip is the target and cur_ip the local address whose subnet produced it.
        /// </summary>
        private class IPp
        {
            public IPAddress ip = IPAddress.None;
            public IPAddress cur_ip = IPAddress.None;
            public IPp(IPAddress _ip, IPAddress _cur_ip, int _id)
            {
                ip = _ip;
                cur_ip = _cur_ip;
            }
        }
    }
}
