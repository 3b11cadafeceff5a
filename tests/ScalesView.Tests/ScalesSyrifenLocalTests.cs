using System.Net;
using System.Net.Sockets;
using Scales;
using Xunit;

namespace ScalesView.Tests
{
    public class ScalesSyrifenLocalTests
    {
        [Fact]
        public void CodeDataGivesTheSearchFramesByteForByte()
        {
            ScaleSearchList search = new ScaleSearchList();
            // Each command is matched to a private field named from its two-digit hex form, so
            // 0x90 is read from "command90" and 0x00 from "command00".
            foreach (int command in new[] { 0x00, 0x90, 0xA0 })
            {
                byte[] frame;
                new ScalesSyrifenLocal().CodeData(command, out frame);
                Assert.Equal((byte[])Private.Get(search, string.Format("command{0:X2}", command)), frame);
            }
        }

        [Fact]
        public void ReadSyrifenGivesTheScalesErrorCodePlus100AndReadWeightTheCodeItself()
        {
            // The peer reports error 8, which ReadSyrifen turns into 108 while ReadWeight returns
            // 8 unchanged.
            Stub.Set("p100", "sn=12345 error=8");
            ScalesSyrifenLocal scale = new ScalesSyrifenLocal { Connection = "127.0.1.2:5001" };
            Assert.Equal(0, scale.OpenConnection());
            try
            {
                Assert.Equal(108, scale.ReadSyrifen());
                Assert.Equal(8, scale.ReadWeight());
                // After a good reading ReadSyrifen returns 0 and fills Weight, Division, Stable
                // and bTare, keeping the negative weight.
                Stub.Set("p100", "sn=12345 weight=-5 division=4 stable=0 net=1");
                Assert.Equal(0, scale.ReadSyrifen());
                Assert.Equal(new[] { -5, 4, 0, 1 }, new[] { scale.Weight, scale.Division, scale.Stable, scale.bTare });
            }
            finally
            {
                scale.CloseConnection();
            }
        }

        [Fact]
        public void ExchangesFailWithoutAPeerOnSilenceAndOnAWrongChecksum()
        {
            ScalesSyrifenLocal scale = new ScalesSyrifenLocal { Connection = "127.0.1.5:5001" };
            // With nothing listening, OpenConnection returns 1 and a read on the unconnected
            // client returns -1.
            Assert.Equal(1, scale.OpenConnection());
            Assert.Equal(-1, scale.ReadWeight());

            TcpListener peer = new TcpListener(IPAddress.Parse("127.0.1.5"), 5001);
            peer.Start();
            try
            {
                // The same object connects once the listener runs.
                Assert.Equal(0, scale.OpenConnection());
                Socket socket = peer.AcceptSocket();
                // The peer has sent nothing yet, so the read fails with -1.
                Assert.Equal(-1, scale.ReadSerial());
                // Serial number 12345: its checksum is 0x50 + 0x39 + 0x30 = B9 00.
                socket.Send(new byte[] { 0xF8, 0x55, 0xCE, 0x05, 0x00, 0x50, 0x39, 0x30, 0x00, 0x00, 0xB8, 0x00 });
                // This frame carries B8 instead of the summed B9, so it is rejected. The next one
                // differs only in that byte and is accepted.
                Assert.Equal(-1, scale.ReadSerial());
                socket.Send(new byte[] { 0xF8, 0x55, 0xCE, 0x05, 0x00, 0x50, 0x39, 0x30, 0x00, 0x00, 0xB9, 0x00 });
                Assert.Equal(0, scale.ReadSerial());
                Assert.Equal("12345", scale.SerialNumber);
            }
            finally
            {
                // The client is closed before the listener stops.
                scale.CloseConnection();
                peer.Stop();
            }
        }
    }
}
