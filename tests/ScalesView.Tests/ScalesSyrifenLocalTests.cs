using System.Linq;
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
            foreach (int command in new[] { 0x00, 0x90, 0xA0 })
            {
                byte[] frame;
                new ScalesSyrifenLocal().CodeData(command, out frame);
                Assert.Equal((byte[])Private.Get(search, string.Format("command{0:X2}", command)), frame);
            }
        }
    }
}
