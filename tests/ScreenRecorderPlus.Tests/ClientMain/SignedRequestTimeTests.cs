using System;
using ScreenRecorderPlus.Client.ViewModels.Toast;
using Xunit;

namespace ScreenRecorderPlus.Tests.ClientMain
{
    /// <summary>
    /// Tests that change the process's local time zone run alone, after the others, so no other
    /// test reads the clock while it is changed.
    /// </summary>
    [CollectionDefinition("ClientLocalTimeZone", DisableParallelization = true)]
    public class ClientLocalTimeZoneCollection { }

    [Collection("ClientLocalTimeZone")]
    public class SignedRequestTimeTests
    {
        [Fact]
        public void TheTimestampOfASignedRequestIsUnixTimeInAnyTimeZone()
        {
            string saved = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(TimeSpan.FromHours(8), TimeZoneInfo.Local.BaseUtcOffset);
                long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                long stamp = long.Parse(ToastTool.GetTimeStamp());
                long after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Assert.InRange(stamp, before, after + 1);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", saved);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
