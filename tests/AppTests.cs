using System.Text;
using vPOSRetailLibrary;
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

        [Fact]
        public void ExitQuitsTheApp()
        {
            AppFixture.Press(_app.Page, "離開");
            Assert.True(_app.Terminated);
        }
    }

    [Collection("app")]
    public class MainPageTests
    {
        private readonly AppFixture _app;

        public MainPageTests(AppFixture app) => _app = app;

        [Fact]
        public void PrintSendsTheInvoiceToThePrinter()
        {
            long before = new FileInfo("printer.out").Length;
            AppFixture.Press(_app.Page, "列印");

            var pageFeed = new byte[] { 0x1B, 0x1B, 0x56, 0x42, 0x0D };
            byte[] printed = [];
            AppFixture.WaitFor(() => (printed = File.ReadAllBytes("printer.out")[(int)before..]).AsSpan().EndsWith(pageFeed));
            string text = Encoding.GetEncoding("big5").GetString(printed);
            Assert.Contains("樂活襪之鄉企業有限公司", text);
            Assert.Contains("機能襪6雙1000 x3  $3000T", text);
            Assert.Contains("合計8項:          $8000T", text);
        }

        [Theory]
        [InlineData("結帳", "01")]
        [InlineData("暫存", "02")]
        public void CardButtonsRunTheBridge(string button, string transType)
        {
            string day = @"C:\vPOSR\CTBC\" + DateTime.Now.ToString("yyyyMMdd") + @"\";
            foreach (var old in Directory.GetFiles(".", day + "*"))
                File.Delete(old);
            AppFixture.Press(_app.Page, button);

            AppFixture.WaitFor(() => Directory.GetFiles(".", day + "OUT_*.DAT").Length == 1);
            Assert.Single(Directory.GetFiles(".", day + "IN_*.DAT"));
            var sent = TransactionRecord.FromPath(@"C:\vPOSR\CTBC\IN.DAT");
            Assert.Equal((transType, "01", transType == "01" ? "      234500" : "      123400", "01"),
                (sent.TransType, sent.HostID, sent.TransAmt, sent.StoreID));
        }
    }
}
