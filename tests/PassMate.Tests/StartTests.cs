using Xunit;

namespace PassMate.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsThePinSetupPage()
        {
            using (var phone = new Phone())
            {
                var screen = phone.Run("");

                Assert.StartsWith("=== /Views/PinSetupPage.xaml ===", screen);
                Assert.Contains("[1] pin", screen);
                Assert.Contains("[2] confirm pin", screen);
                Assert.Contains("(save) (disabled)", screen);
            }
        }
    }
}
