/*
 * Runs JaltaLioClass against the bridge program in the shared folder. A sale's answer record must
 * reach the delegate given to the constructor. A bridge that exits without answering must leave
 * that delegate uncalled.
 */
using vPOSRetailLibrary;
using vPOSRetailLibrary.JaltaLio;
using Xunit;

namespace vPOSRetail.Tests
{
    [Collection("app")]
    public class JaltaLioTests
    {
        public JaltaLioTests(AppFixture app) { }

        [Fact]
        public async Task TheBridgesAnswerReachesTheDelegate()
        {
            var answer = new TaskCompletionSource<TransactionRecord>();
            // SetResult is the delegate, so awaiting the task yields the record that the class
            // passes on.
            var jaltaLio = new JaltaLioClass("COM3", answer.SetResult);
            jaltaLio.BusCardSale(150, "07");

            var record = await answer.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.True(jaltaLio.IsComplete);
            // 150 is sent as 15000 cents, right-aligned in 12 characters.
            Assert.Equal(("01", "       15000", "07", "0000"), (record.TransType, record.TransAmt, record.StoreID, record.RespCode));
            Assert.Equal("3\r\n90\r\n9600\r\n7ES1\r\n3", File.ReadAllText(@"C:\vPOSR\CTBC\/ECR.DAT"));
        }

        [Fact]
        public void ABridgeThatGivesNoAnswerCallsNoDelegate()
        {
            const string bridge = @"C:\vPOSR\CTBC\ECRApi_CTCB_1.1.exe";
            // An OUT.DAT with a success code is left in place, so a delegate call would have a
            // record to read.
            new TransactionRecord { TransType = "01", HostID = "01", RespCode = "0000" }.SaveFile(@"C:\vPOSR\CTBC\OUT.DAT");
            string stub = new FileInfo(bridge).LinkTarget!;
            File.Delete(bridge);
            // /bin/false exits at once with a failure status and writes no answer.
            File.CreateSymbolicLink(bridge, "/bin/false");
            try
            {
                bool called = false;
                var jaltaLio = new JaltaLioClass("COM3", _ => called = true);
                jaltaLio.BusCardSale(150, "07");

                AppFixture.WaitFor(() => jaltaLio.IsComplete);
                // Waits one more second, so a late delegate call would still be seen.
                Thread.Sleep(1000);
                Assert.False(called);
            }
            finally
            {
                // Restores the bridge link even when an assertion fails, because later tests share
                // it.
                File.Delete(bridge);
                File.CreateSymbolicLink(bridge, stub);
            }
        }
    }
}
