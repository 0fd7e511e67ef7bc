using BradaRio;
using Xunit;

namespace ScreenRecorderPlus.Tests
{
    [Collection("VendorServer")]
    public class BradaRioTests
    {
        private readonly VendorServerFixture server;

        public BradaRioTests(VendorServerFixture server) => this.server = server;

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
            try
            {
                VendorServerFixture.UseProxy(VendorServerFixture.FreePort());
                Assert.Equal("", ABTestHelper.GetTimeLimitedGroup(10));
            }
            finally
            {
                VendorServerFixture.UseProxy(server.Port);
            }
        }
    }
}
