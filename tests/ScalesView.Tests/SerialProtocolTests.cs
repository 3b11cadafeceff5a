/*
 * Tests line parsing in ScalesBKLocal and reply handling in ScalesP2Local in its protocol 2 and
 * standard modes. BK lines are written straight into the private StrDataIn field and parsed by
 * GetBKWeigth with no port open. The P2 tests open /dev/ttyUSB1 and /dev/ttyUSB2, set replies
 * through Stub keys "p2" and "stndr", and close the port in finally. They check which lines are
 * refused, how the decimal count becomes Division, and what an error reply changes: ErrorCode
 * becomes 21 while the last weight stays.
 */
using Xunit;

namespace ScalesView.Tests
{
    public class SerialProtocolTests
    {
        /// <summary>
        /// Parses one line as if the port had just delivered it.
        /// </summary>
        static ScalesBKLocal ParseBK(string line, out int result)
        {
            ScalesBKLocal bk = new ScalesBKLocal();
            bk.isWork = true;
            // StrDataIn is private, so reflection sets the line in place of a port read.
            typeof(ScalesBKLocal).GetField("StrDataIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(bk, line);
            result = bk.GetBKWeigth();
            return bk;
        }

        /// <summary>
        /// Each line breaks one field. The cases are an unknown stability tag, an unknown gross/net
        /// tag, a missing unit, no decimal point, a non-digit fraction and four decimals. Every
        /// case gives result -1 and ErrorCode -1.
        /// </summary>
        [Theory]
        [InlineData("XX,GS 1.234 kg")]
        [InlineData("ST,XX 1.234 kg")]
        [InlineData("ST,GS 1.234")]
        [InlineData("ST,GS 1234 kg")]
        [InlineData("ST,GS 1.x kg")]
        [InlineData("ST,GS 1.2345 kg")]
        public void BKRejectsLinesOutsideItsFormat(string line)
        {
            int result;
            ScalesBKLocal bk = ParseBK(line, out result);
            Assert.Equal(-1, result);
            Assert.Equal(-1, bk.ErrorCode);
        }

        /// <summary>
        /// The decimal count sets Division: two decimals give 4 and three give 1, so "12.34"
        /// becomes 1234. "US" is unstable, "NT" is net, and "- 0.250 g" reads as -250 in grams
        /// despite the space after the sign.
        /// </summary>
        [Theory]
        [InlineData("ST,GS 12.34 kg", 1234, 4, 1, 0, Units.Kilogramm)]
        [InlineData("US,NT - 0.250 g", -250, 1, 0, 1, Units.Gramm)]
        public void BKReadsDecimalsSignStabilityNetAndUnit(string line, int weight, int division, int stable, int net, Units unit)
        {
            int result;
            ScalesBKLocal bk = ParseBK(line, out result);
            Assert.Equal(0, result);
            Assert.Equal(new object[] { weight, division, stable, net, unit }, new object[] { bk.Weight, bk.Division, bk.Stable, bk.bTare, bk.Unit });
        }

        [Fact]
        public void Protocol2MapsDivisionCodesSignAndKeepsTheWeightOnError21()
        {
            ScalesP2Local p2 = new ScalesP2Local();
            Assert.Equal(0, p2.OpenConnection("/dev/ttyUSB1", ScaleData.Protocols.Protokol_2));
            try
            {
                // A tile stopped between its request and its read leaves the reply in the pty.
                p2.GetWeigth();
                // Each pair is {division code sent, Division expected}: 0 maps to 1, 1 maps to 0
                // and 5 stays 5. The weight -70000 keeps its sign every time.
                foreach (int[] code in new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 5, 5 } })
                {
                    Stub.Set("p2", string.Format("weight=-70000 division={0} stable=0 net=1", code[0]));
                    Assert.Equal(0, p2.GetWeigth());
                    Assert.Equal(new[] { -70000, code[1], 0, 1, 0 }, new[] { p2.Weight, p2.Division, p2.Stable, p2.bTare, p2.ErrorCode });
                }
                // On error 1 Division is still mapped, so code 0 becomes 1 and replaces the 5 of
                // the last reading. Weight stays -70000 and ErrorCode becomes 21.
                Stub.Set("p2", "error=1 division=0");
                Assert.Equal(0, p2.GetWeigth());
                Assert.Equal(new[] { 21, -70000, 1 }, new[] { p2.ErrorCode, p2.Weight, p2.Division });
            }
            finally
            {
                p2.CloseConnection();
            }
        }

        [Fact]
        public void StandardReadsSignAndDivisionAndChangesNothingButTheCodeOnError21()
        {
            ScalesP2Local stndr = new ScalesP2Local();
            Assert.Equal(0, stndr.OpenConnection("/dev/ttyUSB2", ScaleData.Protocols.Protokol_stndr));
            try
            {
                // A tile stopped between its request and its read leaves the reply in the pty.
                stndr.GetWeigth();
                // Division code 4 stays 4 in standard mode.
                Stub.Set("stndr", "weight=-1000 division=4 stable=1 net=0");
                Assert.Equal(0, stndr.GetWeigth());
                Assert.Equal(new[] { -1000, 4, 1, 0, 0 }, new[] { stndr.Weight, stndr.Division, stndr.Stable, stndr.bTare, stndr.ErrorCode });
                // The error reply sends different division, stability and net values, yet every
                // field keeps the previous reading and only ErrorCode turns to 21.
                Stub.Set("stndr", "error=1 division=1 stable=0 net=1");
                Assert.Equal(0, stndr.GetWeigth());
                Assert.Equal(new[] { -1000, 4, 1, 0, 21 }, new[] { stndr.Weight, stndr.Division, stndr.Stable, stndr.bTare, stndr.ErrorCode });
            }
            finally
            {
                stndr.CloseConnection();
            }
        }
    }
}
