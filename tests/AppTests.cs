/*
 * Drives the running app through AppFixture. The tests press main-page buttons and check the
 * window size, quitting, printer output and the card bridge's IN and OUT files. They also show
 * popups through PopupService and press the popups' buttons under the dispatcher lock. Tests in
 * the "app" collection share one app and one folder and run one at a time. MainViewModelTests
 * builds its model alone.
 */
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using vPOSRetailLibrary;
using vPOSRetailMAUI2025.Services;
using vPOSRetailMAUI2025.Stubs;
using vPOSRetailMAUI2025.XamlView;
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
            // These sizes match App's big and small constants.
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
            // Earlier tests append to the same printer file, so only bytes past its previous
            // length belong to this print.
            long before = new FileInfo("printer.out").Length;
            AppFixture.Press(_app.Page, "列印");

            var pageFeed = new byte[] { 0x1B, 0x1B, 0x56, 0x42, 0x0D };
            byte[] printed = [];
            // The file is reread until the new bytes end with the page-feed sequence that
            // PrintInvoice writes last, so the invoice is complete before it is checked.
            AppFixture.WaitFor(() => (printed = File.ReadAllBytes("printer.out")[(int)before..]).AsSpan().EndsWith(pageFeed));
            // The printer receives Big5 bytes, so the text is decoded the same way before
            // searching it.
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
            // Removes this day's earlier files, so the single IN and OUT file checks below see
            // only this run.
            foreach (var old in Directory.GetFiles(".", day + "*"))
                File.Delete(old);
            var nameEntry = _app.Page.FindByName<Entry>("nameEntry");
            // Emptied first, so the later wait can tell when the response has been written into
            // it.
            nameEntry.Text = "";
            AppFixture.Press(_app.Page, button);

            AppFixture.WaitFor(() => Directory.GetFiles(".", day + "OUT_*.DAT").Length == 1);
            Assert.Single(Directory.GetFiles(".", day + "IN_*.DAT"));
            var sent = TransactionRecord.FromPath(@"C:\vPOSR\CTBC\IN.DAT");
            // The amount depends on the button: 01 sends 234500 and 02 sends 123400, each
            // right-aligned in a 12-character field.
            Assert.Equal((transType, "01", transType == "01" ? "      234500" : "      123400", "01"),
                (sent.TransType, sent.HostID, sent.TransAmt, sent.StoreID));
            AppFixture.WaitFor(() => nameEntry.Text != "");
            // The entry shows the response code followed by a six-digit authorization code.
            Assert.Matches(@"^回應碼:0000 授權碼:\d{6}$", nameEntry.Text);
        }
    }

    public class MainViewModelTests
    {
        [Fact]
        public void AddTestItemAddsARow()
        {
            var model = new MainViewModel();
            model.AddTestItemCommand.Execute(null);
            // The added row is last in the list and carries the default product name.
            Assert.Equal(31, model.DisplayItems.Count);
            Assert.Equal("新商品", model.DisplayItems[^1].ProductName);
        }
    }

    [Collection("app")]
    public class PopupTests
    {
        private readonly AppFixture _app;

        public PopupTests(AppFixture app) => _app = app;

        private static Task<object?> Show(View view)
        {
            // ShowAsync pushes a page, so it runs while holding the gate, just as UI-thread work
            // does.
            lock (StubDispatcher.Gate)
                return PopupService.ShowAsync(view);
        }

        private Page Top => _app.Window.Navigation.ModalStack.Last();

        /// <summary>
        /// Bounds each wait to 20 seconds, so a popup that never closes fails the test instead of
        /// hanging it.
        /// </summary>
        private static Task<object?> Closed(Task<object?> shown) => shown.WaitAsync(TimeSpan.FromSeconds(20));

        [Fact]
        public async Task ConfirmGivesTheChoice()
        {
            var yes = Show(new vwConfirm("確認", "是否結帳?"));
            AppFixture.Press(Top, "是");
            Assert.Equal(true, await Closed(yes));

            var no = Show(new vwConfirm("確認", "是否結帳?"));
            AppFixture.Press(Top, "否");
            Assert.Equal(false, await Closed(no));
            // After both choices, every pushed page has been popped.
            Assert.Empty(_app.Window.Navigation.ModalStack);
        }

        [Fact]
        public async Task WaitMessageCountsDownAndCloses()
        {
            var view = new vwWaitMessage();
            var ticks = new List<string>();
            var timerLabel = view.FindByName<Label>("TimerLabel");
            // Records each text change, so the countdown values can be compared in order.
            timerLabel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Label.Text)) ticks.Add(timerLabel.Text); };
            var counted = Show(view);
            lock (StubDispatcher.Gate)
                WeakReferenceMessenger.Default.Send(new vwWaitMessage.WaitMessage("請稍候", 2));
            Assert.Equal("請稍候", view.FindByName<Label>("labWaitMessage").Text);
            await Closed(counted);
            Assert.Equal(new[] { "1", "0" }, ticks);

            var emptied = Show(new vwWaitMessage());
            lock (StubDispatcher.Gate)
                WeakReferenceMessenger.Default.Send(new vwWaitMessage.WaitMessage("", 0));
            await Closed(emptied);
            Assert.Empty(_app.Window.Navigation.ModalStack);
        }

        [Fact]
        public async Task CmpyLinkShowsTheCodeUntilLinked()
        {
            var view = new vwCmpyLink("A1B2C3");
            var linked = Show(view);
            // The link code passed to the constructor appears inside the label's text.
            Assert.Contains(" A1B2C3 聯結碼", view.FindByName<Label>("labLinkNumber").Text);
            AppFixture.Press(Top, "已聯結");
            // Pressing the linked button closes the popup with a null result.
            Assert.Null(await Closed(linked));
            Assert.Empty(_app.Window.Navigation.ModalStack);
        }
    }
}
