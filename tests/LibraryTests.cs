/*
 * Checks the ParentSys conversions and the TransactionRecord format. A record is 400 characters
 * with fields at fixed offsets. The tests cover a round trip through text, refusal of wrong
 * lengths and bad fields, and amounts formatted as cents.
 */
using System.Text;
using JalmeRel;
using vPOSRetailLibrary;
using Xunit;

namespace vPOSRetail.Tests
{
    public class ParentSysTests
    {
        [Fact]
        public void ConversionsGiveTheValueOrTheDefault()
        {
            // Unparsable text gives MinValue, and null or DBNull gives the supplied default of 7.
            // A value beyond long's range gives long.MinValue, and null text gives an empty byte
            // array.
            Assert.Equal(42, ParentSys.ToInt32("42"));
            Assert.Equal(int.MinValue, ParentSys.ToInt32("4x2"));
            Assert.Equal(7, ParentSys.ToInt32(null!, 7));
            Assert.Equal(7, ParentSys.ToInt32(DBNull.Value, 7));
            Assert.Equal(long.MinValue, ParentSys.ToInt64("99999999999999999999"));
            Assert.Empty(ParentSys.TextToBytes(null!, Encoding.ASCII));
        }
    }

    public class TransactionRecordTests
    {
        [Fact]
        public void FieldsKeepTheirPlacesThroughTheRecord()
        {
            // TransAmt is given as "15000" but is read back right-aligned in 12 characters
            // starting at offset 33.
            var record = new TransactionRecord { TransType = "01", HostID = "02", InvoiceNo = "000123", TransAmt = "15000", RespCode = "0000", StoreID = "S1", Reserved = "END" };
            string text = record.ToString();

            Assert.Equal(400, text.Length);
            Assert.Equal("       15000", text.Substring(33, 12));
            var back = TransactionRecord.FromString(text);
            Assert.Equal(("01", "02", "000123", "       15000", "0000", "S1", "END"),
                (back.TransType, back.HostID, back.InvoiceNo, back.TransAmt, back.RespCode, back.StoreID, back.Reserved));
            // Writing the parsed record gives exactly the original text.
            Assert.Equal(text, back.ToString());
        }

        [Fact]
        public void WrongLengthsAreRefused()
        {
            // A HostID longer than its field throws when the record is serialised.
            Assert.Throws<InvalidOperationException>(() => new TransactionRecord { HostID = "123" }.ToByteArray());
            // One character short of 400 is refused.
            Assert.Throws<ArgumentException>(() => TransactionRecord.FromString(new string(' ', 399)));
            // 400 spaces plus CRLF makes 402 characters, which FromPath refuses.
            File.WriteAllText("record.DAT", new string(' ', 400) + "\r\n");
            Assert.Throws<ArgumentException>(() => TransactionRecord.FromPath("record.DAT"));
        }

        [Fact]
        public void ValidateRefusesBadFields()
        {
            // TransType and HostID alone are enough to pass.
            new TransactionRecord { TransType = "01", HostID = "01" }.Validate();
            // A missing TransType throws ArgumentException, while non-digits in it throw
            // FormatException.
            Assert.Throws<ArgumentException>(() => new TransactionRecord { HostID = "01" }.Validate());
            Assert.Throws<FormatException>(() => new TransactionRecord { TransType = "0A", HostID = "01" }.Validate());
            // A four-character TransDate has the wrong length.
            Assert.Throws<ArgumentException>(() => new TransactionRecord { TransType = "01", HostID = "01", TransDate = "2501" }.Validate());
            // A 19-character StoreID is too long for its field.
            Assert.Throws<ArgumentException>(() => new TransactionRecord { TransType = "01", HostID = "01", StoreID = new string('1', 19) }.Validate());
            Assert.Throws<FormatException>(() => new TransactionRecord { TransType = "01", HostID = "01", RespCode = "00A0" }.Validate());
            // A value of "2" for this flag is refused as a format error.
            Assert.Throws<FormatException>(() => new TransactionRecord { TransType = "01", HostID = "01", ActiveEInvoiceIssuer = "2" }.Validate());
        }

        [Fact]
        public void SetTransAmtGivesZeroPaddedCents()
        {
            var record = new TransactionRecord();
            // 12.345 is 1234.5 cents, the half rounds up to 1235, and the result is zero-padded to
            // 12 characters. The same text sits at offset 33 of the bytes.
            record.SetTransAmt(12.345m);
            Assert.Equal("000000001235", record.TransAmt);
            Assert.Equal("000000001235", Encoding.ASCII.GetString(record.ToByteArray(), 33, 12));
        }
    }
}
