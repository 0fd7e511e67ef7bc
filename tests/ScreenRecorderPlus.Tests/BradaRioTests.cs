using System.Net;
using BradaRio;
using Xunit;

namespace ScreenRecorderPlus.Tests
{
    [Collection("VendorServer")]
    public class BradaRioTests
    {
        [Fact]
        public void TimeLimitedGroupIsTheRangeHoldingTheNumber()
        {
            Assert.Equal("GroupA", ABTestHelper.GetTimeLimitedGroup(0));
            Assert.Equal("GroupA", ABTestHelper.GetTimeLimitedGroup(49));
            Assert.Equal("GroupB", ABTestHelper.GetTimeLimitedGroup(50));
            Assert.Equal("GroupB", ABTestHelper.GetTimeLimitedGroup(99));
            Assert.Equal("", ABTestHelper.GetTimeLimitedGroup(100));
        }

        [Fact]
        public void TimeLimitedGroupIsEmptyWhenTheServerIsDown()
        {
            // Only WebClient's proxy (the one BradaRio uses) points at a closed port, so the other parts'
            // background requests keep reaching the stand-in.
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{VendorServerFixture.FreePort()}");
                Assert.Equal("", ABTestHelper.GetTimeLimitedGroup(10));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
