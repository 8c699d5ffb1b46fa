using Xunit;

namespace vPOSRetail.Tests
{
    [Collection("app")]
    public class WindowTests
    {
        private readonly AppFixture _app;

        public WindowTests(AppFixture app) => _app = app;

        [Fact]
        public void BiggerAndSmallerResizeTheMainWindow()
        {
            AppFixture.Press(_app.Page, "變大");
            Assert.Equal((1280d, 800d), (_app.Window.Width, _app.Window.Height));
            AppFixture.Press(_app.Page, "變小");
            Assert.Equal((1024d, 600d), (_app.Window.Width, _app.Window.Height));
        }
    }
}
