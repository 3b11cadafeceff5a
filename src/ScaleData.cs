/*
 * Describes a scale found by the search and reads the weight from a serial scale. ScaleData is a
 * plain record that the search fills in: protocol, connection string, identity, link type and baud
 * rate. Its enums name the supported protocols, link types and rates. ScalesP2Local opens a
 * SerialPort with line settings chosen by protocol. GetWeigth then dispatches to a
 * protocol-specific poll, which writes a command byte, waits 200 ms, parses the bytes waiting in
 * the buffer and stores weight, status flags and division in public fields. OpenConnection has to
 * be called before any poll.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ScalesView
{
    /// <summary>
    /// One discovered device. Connection holds "ip:port" for network finds and the port name for
    /// serial finds. IsScale turns true only once a reply identifies the device as a scale.
    /// </summary>
    public class ScaleData
    {
        public enum Protocols
        {
            NoProtokol = 0,
            Protokol_100 = 1,
            Protokol_1C = 2,
            Protokol_2 = 3,
            Protokol_stndr = 4,
            Protokol_BK = 5,
        }
        /// <summary>
        /// DecodeIP and DecodeCOM cast a reply byte straight to this enum, so the numeric values
        /// must stay as they are.
        /// </summary>
        public enum Interfaces
        {
            NoInterface = -1,
            RS232 = 0,
            USB = 1,
            Ethernet = 2,
            Wifi = 3
        }
        /// <summary>
        /// Each member's value is the baud rate itself, so a member cast to int gives the rate for
        /// a SerialPort.
        /// </summary>
        public enum RS232Boude
        {
            Baude4800 = 4800,
            Baude9600 = 9600,
            Baude19200 = 19200,
            Baude57600 = 57600,
        }

        public Protocols Protokol;
        public string Connection = "";
        public bool IsScale = false;
        public string IDN = "";
        public string SN = "";
        public Interfaces Interface = Interfaces.NoInterface;
        /// <summary>
        /// Defaults to 4800; the serial decoders overwrite it with the rate at which their probe
        /// succeeded.
        /// </summary>
        public RS232Boude Boude = RS232Boude.Baude4800;

        public ScaleData()
        {

        }

    }
    /// <summary>
    /// Polls the weight from one serial scale. mSerialPort stays null until OpenConnection. The try
    /// blocks in CloseConnection and OpenConnection absorb the resulting exception, so
    /// CloseConnection then returns 1 and OpenConnection goes on to create the port.
    /// </summary>
    class ScalesP2Local
    {
        SerialPort mSerialPort;
        public ScaleData.Protocols mProtocol;
        public string Connection="";
        public int ActiveInterface = -1;
        public Int32 Weight;
        public Int32 Division;
        public Int32 Stable;
        public Int32 bTare;
        public Int32 bZero;
        public int TareDivision;
        public Units Unit;
        public int ErrorCode;

        /// <summary>
        /// Returns 0 when an open port was closed, and 1 when the port was not open or closing
        /// threw.
        /// </summary>
        public int CloseConnection()
        {
            try
            {
                if (mSerialPort.IsOpen)
                {
                    mSerialPort.Close();
                    return 0;
                }                
            }
            catch { }
            return 1;
        }
        /// <summary>
        /// Returns 2 if the port is already open, -1 for any protocol other than Protokol_2 and
        /// Protokol_stndr, 1 if Open throws and 0 on success. Connection and mProtocol are assigned
        /// before the protocol check, so they change even when -1 is returned.
        /// </summary>
        public int OpenConnection(string sConnect, ScaleData.Protocols _prot)
        {
            try
            {
                if (mSerialPort.IsOpen)
                    return 2;

            }catch{}
            Connection = sConnect;
            mProtocol = _prot;
            // Line settings per protocol match the probes in ScaleSearchList: 4800 baud with even
            // parity for Protokol_2, and 19200 baud with space parity for Protokol_stndr.
            switch (_prot)
            {
                case ScaleData.Protocols.Protokol_2:
                    mSerialPort = new SerialPort(Connection, 4800, Parity.Even);
                    break;
                case ScaleData.Protocols.Protokol_stndr:
                    mSerialPort = new SerialPort(Connection, 19200, Parity.Space);
                    break;
                default:
                    return -1;
            }
            try
            {
                mSerialPort.Open();
            }
            catch
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Protokol_2 poll: sends one byte and takes whatever arrived within 200 ms, which must be
        /// exactly five bytes. Returns 0 with the fields updated, or -1 on a closed port, no data,
        /// a wrong length or an exception.
        /// </summary>
        public int GetP2Weigth()
        {
            if (!mSerialPort.IsOpen)
                return -1;
            byte[] outCommand = new byte[] { 0x4A };
            try
            {
                mSerialPort.Write(outCommand, 0, 1);
                Thread.Sleep(200);
                if (mSerialPort.BytesToRead > 0)
                {
                    byte[] InData = new byte[mSerialPort.BytesToRead];
                    mSerialPort.Read(InData, 0, InData.Length);
                    if (InData.Length != 5)
                        return -1;
                    // Byte 0 carries the status bits: 0x80 stable, 0x40 zero, 0x20 tare.
                    bZero = (InData[0] & 0x40) == 0 ? 0 : 1;
                    bTare = (InData[0] & 0x20) == 0 ? 0 : 1;
                    Stable = (InData[0] & 0x80) == 0 ? 0 : 1;
                    // The weight is a little-endian magnitude in bytes 2..4, with the sign in the
                    // top bit of byte 4. The mask below clears that bit before both the error
                    // check and the sum.
                    Int32 sign = ((InData[4] & 0x80) == 0) ? 1 : -1;
                    InData[4] &= 0x7F;
                    if(InData[2]==0xFF && InData[3]==0xFF && InData[4]==0x7F)
                        ErrorCode=21;
                    else
                    {
                        // Example: bytes 2..4 = 0x34, 0x12, 0x80 give sign -1 and byte 4 masked to
                        // 0, so 0x34 + 0x12*256 = 4660 and Weight = -4660. On error code 21,
                        // Weight keeps its previous value.
                        Weight = InData[2]+InData[3]*256+InData[4]*65536;
                        Weight *= sign;
                        ErrorCode = 0;
                    }
                    // Byte 1 maps to Division: 0 gives 1, 1 gives 0, and any other value is kept
                    // as is.
                    switch (InData[1])
                    {
                        case 0: Division = 1; break;
                        case 1: Division = 0; break;
                        default: Division = InData[1]; break;
                    } 
                    return 0;
                }
            }
            catch
            {
            }
            return -1;
        }
        /// <summary>
        /// Protokol_stndr poll in two exchanges. The first 2-byte reply gives the status bits in
        /// byte 0 and Division in byte 1; the second 2-byte reply gives the weight. A missing or
        /// wrong-length reply returns -1 before any field changes.
        /// </summary>
        public int GetStndrtWeigth()
        {
            if (!mSerialPort.IsOpen)
                return -1;
            byte[] outCommand = new byte[] { 0x48 };
            try
            {
                mSerialPort.Write(outCommand, 0, 1);
                Thread.Sleep(200);
                byte[] InData;
                if (mSerialPort.BytesToRead > 0)
                {
                    InData = new byte[mSerialPort.BytesToRead];
                    mSerialPort.Read(InData, 0, InData.Length);
                    if (InData.Length != 2)
                        return -1;
                }
                else
                    return  -1;
                outCommand[0] = 0x45;
                mSerialPort.Write(outCommand, 0, 1);
                Thread.Sleep(200);
                byte[] InData1;
                if (mSerialPort.BytesToRead > 0)
                {
                    InData1 = new byte[mSerialPort.BytesToRead];
                    mSerialPort.Read(InData1, 0, InData1.Length);
                    if (InData1.Length != 2)
                        return -1;
                }                
                else
                    return -1;
                // A weight reply of FF FF sets ErrorCode 21 and leaves the status flags, Division
                // and Weight untouched.
                if (InData1[0] == 0xFF && InData1[1] == 0xFF)
                    ErrorCode = 21;
                else
                {
                    bZero = (InData[0] & 0x40) == 0 ? 0 : 1;
                    bTare = (InData[0] & 0x20) == 0 ? 0 : 1;
                    Stable = (InData[0] & 0x80) == 0 ? 0 : 1;
                    Division = InData[1];
                    // Example: weight reply 0x10, 0x81 gives sign -1 and the high byte masked to
                    // 0x01, so 0x10 + 256 = 272 and Weight = -272.
                    Int32 sign = ((InData1[1] & 0x80) == 0) ? 1 : -1;
                    InData1[1] &= 0x7F;
                    Weight = InData1[0] + InData1[1] * 256;
                    Weight *= sign;
                    ErrorCode = 0;
                }
                return 0;
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// Only Protokol_2 and Protokol_stndr are polled; every other protocol returns -1.
        /// </summary>
        public int GetWeigth()
        {
            switch (mProtocol)
            {
                case ScaleData.Protocols.Protokol_2:
                    return GetP2Weigth();
                case ScaleData.Protocols.Protokol_stndr:
                    return GetStndrtWeigth();
                default:
                    return -1;
            }
        }
    }
}
