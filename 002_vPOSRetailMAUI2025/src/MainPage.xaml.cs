/*
 * A page whose buttons quit the app, print a sample invoice on COM1, start a bus card sale or
 * refund on COM2, and broadcast text messages. Card results return through
 * ResultBusCardTransaction, and print failures are shown in nameEntry, copied to the clipboard and
 * raised in an alert.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Text;
using vPOSRetailLibrary;
using vPOSRetailLibrary.JaltaLio;
using vPOSRetailLibrary.UtilityLayer;
using vPOSRetailMAUI2025.ViewPage;

namespace vPOSRetailMAUI2025
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void Exit_Clicked(object sender, EventArgs e)
        {
            Application.Current?.Quit();
        }

        private void Print_Clicked(object sender, EventArgs e)
        {
            PrintInvoice();
        }

        public void ResultBusCardTransaction(TransactionRecord Context) { 
            // Dispatch posts the update to the UI thread, so the callback may be invoked from
            // whatever thread the card link reports on.
            Dispatcher.Dispatch(() => nameEntry.Text = $"回應碼:{Context.RespCode} 授權碼:{Context.ApprovalCode}");
        }

        private void Refund_Clicked(object sender, EventArgs e)
        {
            // Each press opens a new link on COM2. The callback is a method of this page, so the
            // result comes back to ResultBusCardTransaction, which shows it in nameEntry.
            JaltaLioClass jaltaLioClass = new("COM2", ResultBusCardTransaction);
            jaltaLioClass.BusCardRefund(1234, "01");
                
        }

        private void Sale_Clicked(object sender, EventArgs e)
        {
            // Like Refund, each press builds its own COM2 link with the same result callback.
            JaltaLioClass jaltaLioClass = new("COM2", ResultBusCardTransaction);
            jaltaLioClass.BusCardSale(2345, "01");
        }


        private void PrintInvoice(bool Debug = false)
        {
            try
            {
                // Registering this provider makes legacy code-page encodings available; without
                // it, asking for one throws.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                using utilTP3688Invoice printinvoice = new("COM1", "樂活襪之鄉企業有限公司",
                    "12345678", "範例縣範例鄉範例路1號", "02-0000000",
                    DateTime.Now, "01", "01");

                printinvoice.AddInvoiceItem("機能襪6雙1000", 1, 1000);

                printinvoice.AddInvoiceItem("機能襪6雙1000", 3, 3000);

                printinvoice.AddInvoiceItem("機能襪6雙1000", 1, 1000);

                printinvoice.AddInvoiceItem("機能襪6雙1000", 3, 3000);

                // The using declaration disposes the printer helper when the try block ends,
                // including when this call throws.
                printinvoice.PrintInvoice(Debug);

            }
            catch (Exception E)
            {
                nameEntry.Text = E.Message;
                // Neither the clipboard write nor the alert is awaited, so the handler returns
                // before they finish.
                Clipboard.SetTextAsync( E.Message );
                DisplayAlertAsync("列印錯誤", E.Message, "確定");
            }
        }

        private void Bigger_Clicked(object sender, EventArgs e)
        {

            // Any recipient registered for TextMessage gets this text.
            WeakReferenceMessenger.Default.Send(new TextMessage("Hello MainWindow"));
        }

        private void Smaller_Clicked(object sender, EventArgs e)
        {
            // Sends an empty text through the same channel.
            WeakReferenceMessenger.Default.Send(new TextMessage(""));
        }
    }
}
