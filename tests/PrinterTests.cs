/*
 * Runs the printer classes in debug mode, where their commands go to a file that the tests read
 * back. Command builds one expected line: a five-byte prefix ending in a font byte, then the Big5
 * text, then a carriage return. The invoice tests split that file on carriage returns and check
 * line layout and paging.
 */
using System.Text;
using JalmeRel.UtilityLayer;
using vPOSRetailLibrary.UtilityLayer;
using Xunit;

namespace vPOSRetail.Tests
{
    [Collection("app")]
    public class PrinterTests
    {
        private const string DebugPath = @"C:\temp\TP3688.txt";
        private static readonly Encoding Big5 = Encoding.GetEncoding("big5");

        public PrinterTests(AppFixture app) { }

        private static byte[] Command(byte font, string text) =>
            new byte[] { 0x1B, 0x1B, 0x50, 0x42, font }.Concat(Big5.GetBytes(text)).Append((byte)0x0D).ToArray();

        [Fact]
        public void DebugModeWritesThePrinterCommands()
        {
            using (var printer = new utilTP3688Printer("COM9", Big5, true))
            {
                printer.Print("首行");
                printer.Print("ab");
                printer.PrintCenter("中文");
                printer.PrintCenter(new string('x', 24));
                printer.Print("左", "右");
                printer.Print(new string('l', 20), "rrrrr");
                printer.PrintInvoice();
                printer.OpenCashDrawer();
                printer.ResetPrinter();
            }

            // Only the first line uses font 0x30. "中文" is 4 Big5 bytes, so centring in 24 columns
            // adds (24-4)/2 = 10 spaces, and a 24-character line gets none. "左" and "右" take 2
            // bytes each, leaving 20 spaces between them. 20+5 characters exceed 24, so they are
            // joined with no gap.
            var expected = Command(0x30, "首行")
                .Concat(Command(0x31, "ab"))
                .Concat(Command(0x31, new string(' ', 10) + "中文"))
                .Concat(Command(0x31, new string('x', 24)))
                .Concat(Command(0x31, "左" + new string(' ', 20) + "右"))
                .Concat(Command(0x31, new string('l', 20) + "rrrrr"))
                .Concat(new byte[] { 0x1B, 0x1B, 0x56, 0x42, 0x0D, 0x1B, 0x1B, 0x47, 0x0D, 0x1B, 0x1B, 0x52, 0x0D });
            Assert.Equal(expected, File.ReadAllBytes(DebugPath));
        }

        private static string[] PrintLines(utilTP3688Invoice invoice)
        {
            invoice.PrintInvoice(true);
            // Splitting on carriage returns gives one entry per printed command.
            return Big5.GetString(File.ReadAllBytes(DebugPath)).Split('\r');
        }

        private static utilTP3688Invoice NewInvoice() =>
            new("COM9", "公司", "12345678", "地址", "02-0000000", new DateTime(2026, 1, 2, 3, 4, 0), "01", "01");

        [Fact]
        public void ATooLongNameTakesTwoLines()
        {
            using var invoice = NewInvoice();
            invoice.AddInvoiceItem("機能襪6雙1000機能襪6雙1000", 2, 2000);

            var lines = PrintLines(invoice);
            // A name too long for one line takes a line of its own.
            int at = Array.IndexOf(lines, "\x1b\x1bPB1機能襪6雙1000機能襪6雙1000");
            // The quantity and amount follow on the next line, indented 14 spaces.
            Assert.Equal("\x1b\x1bPB1" + new string(' ', 14) + "x2  $2000T", lines[at + 1]);
        }

        [Fact]
        public void PastFifteenLinesANewPageStartsWithItsNumber()
        {
            using var invoice = NewInvoice();
            for (int i = 0; i < 17; i++)
                invoice.AddInvoiceItem("襪" + i, 1, 100);

            var lines = PrintLines(invoice);
            int next = Array.IndexOf(lines, "\x1b\x1bPB1---------接下頁---------");
            // With 17 items, 15 are printed before the continuation line.
            Assert.Equal(15, lines.Take(next).Count(l => l.Contains("x1   $100T")));
            // The page-feed command comes right after the continuation line.
            Assert.Equal("\x1b\x1bVB", lines[next + 1]);
            // The remaining 2 items go on the second page.
            Assert.Equal(2, lines.Skip(next).Count(l => l.Contains("x1   $100T")));
            Assert.Single(lines, l => l.Contains("接下頁"));
            // Each page carries its own number out of the total of 2.
            Assert.Single(lines.Take(next), l => l.Contains("機:01 頁:1共2"));
            Assert.Single(lines.Skip(next), l => l.Contains("機:01 頁:2共2"));
        }
    }
}
