/*
 * Maps one fixed-width 400-character record to 34 string properties and back again. ToString pads
 * each field to its width in a fixed order, left-padding TransAmt and right-padding every other
 * field, and both ToByteArray and SaveFile emit that string. FromString, FromPath and
 * FromByteArray require exactly 400 characters and cut the record with Slice using the same widths
 * in the same order, trimming trailing spaces. The Set helpers write amounts as zero-padded cents
 * and write dates and times as digit strings, and Validate checks lengths and digit codes. No step
 * truncates, so a property longer than its width changes the record length instead of being cut.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace vPOSRetailLibrary
{
    /// <summary>
    /// Every property starts as an empty string, so a new record serializes to 400 spaces until its
    /// fields are set.
    /// </summary>
    public sealed class TransactionRecord
    {
        // ===================== 欄位定義 =====================

        // 1 交易類別 (2)
        public string TransType { get; set; } = "";
        // 2 交換機代碼 (2)
        public string HostID { get; set; } = "";
        // 3 發票序號 (6)
        public string InvoiceNo { get; set; } = "";
        // 4 卡號 (19)
        public string CardNo { get; set; } = "";
        // 5 卡片有效日期 MM/YY (4)
        public string CardExpDate { get; set; } = "";
        // 6 交易金額 (12)
        public string TransAmt { get; set; } = "";
        // 7 交易日期 (6)
        public string TransDate { get; set; } = "";
        // 8 交易時間 (6)
        public string TransTime { get; set; } = "";
        // 9 授權碼 (9)
        public string ApprovalCode { get; set; } = "";
        // 10 預先停車金額 / 換域轉址金額1 (12)
        public string Amount1 { get; set; } = "";
        // 11 回應碼 (4)
        public string RespCode { get; set; } = "";
        // 12 端末機代號 (8)
        public string TerminalID { get; set; } = "";
        // 13 調閱編號 (12)
        public string RefNo { get; set; } = "";
        // 14 換域轉址金額2 (12)
        public string Amount2 { get; set; } = "";
        // 15 機器商代號 (18)
        public string StoreID { get; set; } = "";

        // 16 換域轉址金額3 (12)
        public string Amount3 { get; set; } = "";
        // 17 換域轉址金額4 (12)
        public string Amount4 { get; set; } = "";
        // 18 查詢類別 (2)
        public string InquiryType { get; set; } = "";
        // 19 產品代號 (2)
        public string ProductCode { get; set; } = "";
        // 20 (續19碼) (50)
        public string ShaCardNo { get; set; } = "";
        // 21 電子發票發行機關 (1)
        public string ActiveEInvoiceIssuer { get; set; } = "";

        // 22 收據端末自編編號 (8)
        public string TicketStoreID { get; set; } = "";
        // 23 收據商店代號 (9)
        public string TicketBranchID { get; set; } = "";
        // 24 收據機台代號 (20)
        public string TicketEquipID { get; set; } = "";
        // 25 收據調閱編號 (14)
        public string TicketRRN { get; set; } = "";
        // 26 收據交易核准號碼 (8)
        public string TicketRespCode { get; set; } = "";
        // 27 收據端末機代 (10)
        public string TicketPOSID { get; set; } = "";
        // 28 收據卡號 (19)
        public string TicketPrintCardNo { get; set; } = "";
        // 29 收據餘額狀況 (1)
        public string TicketBalanceStatus { get; set; } = "";
        // 30 收據自動加值金額 (12)
        public string TicketAutoLoadAmt { get; set; } = "";
        // 31 收據發卡銀行 (2)
        public string TicketBankCode { get; set; } = "";
        // 32 收據批次號碼 (8)
        public string TicketBatchNo { get; set; } = "";
        // 33 收據卡片序號 (12)
        public string TicketCardSerialNo { get; set; } = "";
        // 34 備用欄位 (66)
        public string Reserved { get; set; } = "";

        // ===================== 序列化 / 解析 =====================

        private const int L1_TransType = 2;
        /// <summary>
        /// These widths, together with L1_TransType's 2, sum to 400. ToString, FromString and
        /// Validate all walk them in the same order, so a change to any width or to the order must
        /// be made in all three.
        /// </summary>
        private const int L2_HostID = 2;
        private const int L3_InvoiceNo = 6;
        private const int L4_CardNo = 19;
        private const int L5_CardExpDate = 4;
        private const int L6_TransAmt = 12;
        private const int L7_TransDate = 6;
        private const int L8_TransTime = 6;
        private const int L9_ApprovalCode = 9;
        private const int L10_Amount1 = 12;
        private const int L11_RespCode = 4;
        private const int L12_TerminalID = 8;
        private const int L13_RefNo = 12;
        private const int L14_Amount2 = 12;
        private const int L15_StoreID = 18;
        private const int L16_Amount3 = 12;
        private const int L17_Amount4 = 12;
        private const int L18_InquiryType = 2;
        private const int L19_ProductCode = 2;
        private const int L20_ShaCardNo = 50;
        private const int L21_ActiveEInvoiceIssuer = 1;
        private const int L22_TicketStoreID = 8;
        private const int L23_TicketBranchID = 9;
        private const int L24_TicketEquipID = 20;
        private const int L25_TicketRRN = 14;
        private const int L26_TicketRespCode = 8;
        private const int L27_TicketPOSID = 10;
        private const int L28_TicketPrintCardNo = 19;
        private const int L29_TicketBalanceStatus = 1;
        private const int L30_TicketAutoLoadAmt = 12;
        private const int L31_TicketBankCode = 2;
        private const int L32_TicketBatchNo = 8;
        private const int L33_TicketCardSerialNo = 12;
        private const int L34_Reserved = 66;
        /// <summary>
        /// 依固定側長串回整筆電文（共 400 字）
        /// </summary>
        public byte[] ToByteArray()
        {
            // The length check relies on ToString and catches any property longer than its width,
            // because the padding helpers never shorten a value.
            string record = this.ToString();
            if (record.Length != 400)
                throw new InvalidOperationException($"電文字串長度不符：{record.Length}（預期 400）");
            // The check above counts characters. An all-ASCII record gives exactly 400 bytes, but
            // any character outside ASCII takes more than one UTF-8 byte, and the resulting array
            // is then longer than FromByteArray accepts.
            return Encoding.UTF8.GetBytes(record);
        }

        /// <summary>
        /// 依固定長度串回整筆電文（共 400 字）
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(400);

            // A field that is short enough takes exactly its width, e.g. TransType "1" becomes "1
            // " and null becomes two spaces. A value longer than its width is appended whole and
            // shifts every later field to the right.
            sb.Append(PadRight(TransType, L1_TransType));
            sb.Append(PadRight(HostID, L2_HostID));
            sb.Append(PadRight(InvoiceNo, L3_InvoiceNo));
            sb.Append(PadRight(CardNo, L4_CardNo));
            sb.Append(PadRight(CardExpDate, L5_CardExpDate));
            // TransAmt holds cents, as SetTransAmt and FromString give it, e.g. "15000" is padded
            // left with spaces to 12.
            sb.Append(PadLeft(TransAmt, L6_TransAmt));
            sb.Append(PadRight(TransDate, L7_TransDate));
            sb.Append(PadRight(TransTime, L8_TransTime));
            sb.Append(PadRight(ApprovalCode, L9_ApprovalCode));
            sb.Append(PadRight(Amount1, L10_Amount1));
            sb.Append(PadRight(RespCode, L11_RespCode));
            sb.Append(PadRight(TerminalID, L12_TerminalID));
            sb.Append(PadRight(RefNo, L13_RefNo));
            sb.Append(PadRight(Amount2, L14_Amount2));
            sb.Append(PadRight(StoreID, L15_StoreID));
            sb.Append(PadRight(Amount3, L16_Amount3));
            sb.Append(PadRight(Amount4, L17_Amount4));
            sb.Append(PadRight(InquiryType, L18_InquiryType));
            sb.Append(PadRight(ProductCode, L19_ProductCode));
            sb.Append(PadRight(ShaCardNo, L20_ShaCardNo));
            sb.Append(PadRight(ActiveEInvoiceIssuer, L21_ActiveEInvoiceIssuer));
            sb.Append(PadRight(TicketStoreID, L22_TicketStoreID));
            sb.Append(PadRight(TicketBranchID, L23_TicketBranchID));
            sb.Append(PadRight(TicketEquipID, L24_TicketEquipID));
            sb.Append(PadRight(TicketRRN, L25_TicketRRN));
            sb.Append(PadRight(TicketRespCode, L26_TicketRespCode));
            sb.Append(PadRight(TicketPOSID, L27_TicketPOSID));
            sb.Append(PadRight(TicketPrintCardNo, L28_TicketPrintCardNo));
            sb.Append(PadRight(TicketBalanceStatus, L29_TicketBalanceStatus));
            sb.Append(PadRight(TicketAutoLoadAmt, L30_TicketAutoLoadAmt));
            sb.Append(PadRight(TicketBankCode, L31_TicketBankCode));
            sb.Append(PadRight(TicketBatchNo, L32_TicketBatchNo));
            sb.Append(PadRight(TicketCardSerialNo, L33_TicketCardSerialNo));
            sb.Append(PadRight(Reserved, L34_Reserved));

            return sb.ToString();
        }
        /// <summary>
        /// 儲存至檔案
        /// </summary>
        public void SaveFile(string filePath)
        {
            try
            {
                // Unlike ToByteArray, this method makes no length check, so the file holds
                // whatever length ToString produced. File.WriteAllText replaces any existing file
                // and writes UTF-8 without a byte-order mark.
                string record = this.ToString();
                File.WriteAllText(filePath, record);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 依固定長度字元陣列轉出一筆測資
        /// </summary>
        public static TransactionRecord FromByteArray(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Length != 400)
                throw new ArgumentException($"資料長度不符：{data.Length}（預期 400）");

            // The byte count is checked before decoding. FromString then checks the decoded
            // character count again, and that count matches only when every byte decodes to a
            // single character.
            string record = Encoding.UTF8.GetString(data);
            return FromString(record);
        }
        /// <summary>
        /// 依固定長度串轉出一筆測資
        /// </summary>
        public static TransactionRecord FromPath(string OutDATPath)
        {
            // ReadAllText throws if the file is missing. Because it drops a byte-order mark while
            // decoding, the length check below compares characters of the text itself.
            string record = File.ReadAllText(OutDATPath);
            if (record == null) throw new ArgumentNullException("data");
            if (record.Length != 400)
                throw new ArgumentException($"資料長度不符：{record.Length}（預期 400）");
            return FromString(record);
        }

        /// <summary>
        /// 依固定長度字元陣列轉出一筆測資
        /// </summary>
        public static TransactionRecord FromString(string record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (record.Length != 400)
                throw new ArgumentException($"電文字串長度不符：{record.Length}（預期 400）");

            var t = new TransactionRecord();
            // index is a cursor shared by all the Slice calls below. Each call reads at the cursor
            // and advances it by the field width, so these calls must stay in the same order as
            // the appends in ToString.
            int index = 0;

            t.TransType = Slice(record, ref index, L1_TransType);
            t.HostID = Slice(record, ref index, L2_HostID);
            t.InvoiceNo = Slice(record, ref index, L3_InvoiceNo);
            t.CardNo = Slice(record, ref index, L4_CardNo);
            t.CardExpDate = Slice(record, ref index, L5_CardExpDate);
            // On read TransAmt keeps the full 12-character cents value with leading spaces.
            t.TransAmt = Slice(record, ref index, L6_TransAmt);
            t.TransDate = Slice(record, ref index, L7_TransDate);
            t.TransTime = Slice(record, ref index, L8_TransTime);
            t.ApprovalCode = Slice(record, ref index, L9_ApprovalCode);
            t.Amount1 = Slice(record, ref index, L10_Amount1);
            t.RespCode = Slice(record, ref index, L11_RespCode);
            t.TerminalID = Slice(record, ref index, L12_TerminalID);
            t.RefNo = Slice(record, ref index, L13_RefNo);
            t.Amount2 = Slice(record, ref index, L14_Amount2);
            t.StoreID = Slice(record, ref index, L15_StoreID);
            t.Amount3 = Slice(record, ref index, L16_Amount3);
            t.Amount4 = Slice(record, ref index, L17_Amount4);
            t.InquiryType = Slice(record, ref index, L18_InquiryType);
            t.ProductCode = Slice(record, ref index, L19_ProductCode);
            t.ShaCardNo = Slice(record, ref index, L20_ShaCardNo);
            t.ActiveEInvoiceIssuer = Slice(record, ref index, L21_ActiveEInvoiceIssuer);
            t.TicketStoreID = Slice(record, ref index, L22_TicketStoreID);
            t.TicketBranchID = Slice(record, ref index, L23_TicketBranchID);
            t.TicketEquipID = Slice(record, ref index, L24_TicketEquipID);
            t.TicketRRN = Slice(record, ref index, L25_TicketRRN);
            t.TicketRespCode = Slice(record, ref index, L26_TicketRespCode);
            t.TicketPOSID = Slice(record, ref index, L27_TicketPOSID);
            t.TicketPrintCardNo = Slice(record, ref index, L28_TicketPrintCardNo);
            t.TicketBalanceStatus = Slice(record, ref index, L29_TicketBalanceStatus);
            t.TicketAutoLoadAmt = Slice(record, ref index, L30_TicketAutoLoadAmt);
            t.TicketBankCode = Slice(record, ref index, L31_TicketBankCode);
            t.TicketBatchNo = Slice(record, ref index, L32_TicketBatchNo);
            t.TicketCardSerialNo = Slice(record, ref index, L33_TicketCardSerialNo);
            t.Reserved = Slice(record, ref index, L34_Reserved);

            // Because the widths sum to 400, the cursor always stops here. The guard trips only if
            // a width or the list of slices is changed without the other.
            if (index != 400)
                throw new InvalidOperationException($"解析游標停在 {index}，預期 400。");

            return t;
        }

        // ===================== 便捷設定方法 =====================

        // 2.4 交易金額：依位數左右補零
        public void SetTransAmt(decimal amount)
        {
            // FormatCents fills all 12 places, e.g. 150.5m becomes "000000015050", so the left
            // padding in ToString adds nothing.
            TransAmt = FormatCents(amount, L6_TransAmt);
        }

        // 2.7 行外自動加值金額
        public void SetAmount1(decimal amount)
        {
            // ToString right-pads Amount1, but that padding does nothing here because FormatCents
            // already fills all 12 places.
            Amount1 = FormatCents(amount, L10_Amount1);
        }

        // 2.13 限額扣款
        public void SetAmount2(decimal amount)
        {
            Amount2 = FormatCents(amount, L14_Amount2);
        }

        // 2.26 收據 自動加值金額
        public void SetTicketAutoLoadAmt(decimal amount)
        {
            TicketAutoLoadAmt = FormatCents(amount, L30_TicketAutoLoadAmt);
        }

        /// <summary>
        /// This produces six digits with a two-digit year first. The invariant culture keeps the
        /// calendar and digits independent of the machine's locale.
        /// </summary>
        public void SetTransDate(DateTime dt)
            => TransDate = dt.ToString("yyMMdd", CultureInfo.InvariantCulture);

        /// <summary>
        /// HH is the 24-hour clock, so the result is always six digits with no AM/PM marker.
        /// </summary>
        public void SetTransTime(DateTime dt)
            => TransTime = dt.ToString("HHmmss", CultureInfo.InvariantCulture);

        public void SetActiveEInvoiceIssuer(bool active)
            => ActiveEInvoiceIssuer = active ? "1" : "0"; // 預設 false → '0'；true → '1'

        /// <summary>
        /// 在發送前做基本長度與數值常見檢查（可自行擴充）
        /// </summary>
        public void Validate()
        {
            // 基本長度對齊（若由呼叫端較早左/右補齊亦可略）
            RequireLen(TransType, L1_TransType, nameof(TransType));
            // This check and the TransType check above use RequireLen, which rejects null and
            // empty, so both fields must be exactly two characters. The later IsDigits checks on
            // these two fields rely on this, because IsDigits would fail on null.
            RequireLen(HostID, L2_HostID, nameof(HostID));
            // RequireMaxLen accepts null and empty and only caps the length, e.g. InvoiceNo may be
            // "" or anything up to 6 characters.
            RequireMaxLen(InvoiceNo, L3_InvoiceNo, nameof(InvoiceNo));
            RequireMaxLen(CardNo, L4_CardNo, nameof(CardNo));
            RequireMaxLen(CardExpDate, L5_CardExpDate, nameof(CardExpDate));
            RequireMaxLen(TransAmt, L6_TransAmt, nameof(TransAmt));
            // An empty value passes and is later sent as spaces. Any other value must be exactly
            // the width, so "0930" fails for TransTime.
            RequireLenOrPad(TransDate, L7_TransDate, nameof(TransDate));   // yyMMdd 可補齊
            RequireLenOrPad(TransTime, L8_TransTime, nameof(TransTime));   // HHmmss 可補齊
            RequireMaxLen(ApprovalCode, L9_ApprovalCode, nameof(ApprovalCode));
            RequireMaxLen(Amount1, L10_Amount1, nameof(Amount1));
            RequireLenOrPad(RespCode, L11_RespCode, nameof(RespCode));
            RequireMaxLen(TerminalID, L12_TerminalID, nameof(TerminalID));
            RequireMaxLen(RefNo, L13_RefNo, nameof(RefNo));
            RequireMaxLen(Amount2, L14_Amount2, nameof(Amount2));
            RequireMaxLen(StoreID, L15_StoreID, nameof(StoreID));
            RequireMaxLen(Amount3, L16_Amount3, nameof(Amount3));
            RequireMaxLen(Amount4, L17_Amount4, nameof(Amount4));
            RequireMaxLen(InquiryType, L18_InquiryType, nameof(InquiryType));
            RequireMaxLen(ProductCode, L19_ProductCode, nameof(ProductCode));
            RequireMaxLen(ShaCardNo, L20_ShaCardNo, nameof(ShaCardNo));
            RequireLenOrPad(ActiveEInvoiceIssuer, L21_ActiveEInvoiceIssuer, nameof(ActiveEInvoiceIssuer));
            RequireMaxLen(TicketStoreID, L22_TicketStoreID, nameof(TicketStoreID));
            RequireMaxLen(TicketBranchID, L23_TicketBranchID, nameof(TicketBranchID));
            RequireMaxLen(TicketEquipID, L24_TicketEquipID, nameof(TicketEquipID));
            RequireMaxLen(TicketRRN, L25_TicketRRN, nameof(TicketRRN));
            RequireMaxLen(TicketRespCode, L26_TicketRespCode, nameof(TicketRespCode));
            RequireMaxLen(TicketPOSID, L27_TicketPOSID, nameof(TicketPOSID));
            RequireMaxLen(TicketPrintCardNo, L28_TicketPrintCardNo, nameof(TicketPrintCardNo));
            RequireMaxLen(TicketBalanceStatus, L29_TicketBalanceStatus, nameof(TicketBalanceStatus));
            RequireMaxLen(TicketAutoLoadAmt, L30_TicketAutoLoadAmt, nameof(TicketAutoLoadAmt));
            RequireMaxLen(TicketBankCode, L31_TicketBankCode, nameof(TicketBankCode));
            RequireMaxLen(TicketBatchNo, L32_TicketBatchNo, nameof(TicketBatchNo));
            RequireMaxLen(TicketCardSerialNo, L33_TicketCardSerialNo, nameof(TicketCardSerialNo));
            RequireMaxLen(Reserved, L34_Reserved, nameof(Reserved));

            // 代碼/狀態值檢查（可依needs增加）
            if (!IsDigits(TransType))
                throw new FormatException("TransType 必須為數字代碼（見 2.1）。");
            // IsDigits returns true for an empty string. These two checks are meaningful only
            // because RequireLen has already demanded two characters.
            if (!IsDigits(HostID))
                throw new FormatException("HostID 必須為數字代碼（見 2.2）。");
            if (!string.IsNullOrEmpty(TransDate) && !IsDigits(TransDate))
                throw new FormatException("TransDate 必須為 yyMMdd 數字。");
            if (!string.IsNullOrEmpty(TransTime) && !IsDigits(TransTime))
                throw new FormatException("TransTime 必須為 HHmmss 數字。");
            if (!string.IsNullOrEmpty(RespCode) && !IsDigits(RespCode))
                throw new FormatException("RespCode 必須為數字代碼（見 2.3）。");
            // Only "0" and "1" pass, which is what SetActiveEInvoiceIssuer writes. An empty value
            // skips this check and is sent as one space.
            if (!string.IsNullOrEmpty(ActiveEInvoiceIssuer) && !new[] { "0", "1" }.Contains(ActiveEInvoiceIssuer))
                throw new FormatException("ActiveEInvoiceIssuer 必須為 '0' 或 '1'。");
        }
        // ===================== 編輯/序列化輔助 =====================
        private static string PadLeft(string? input, int length)
        {
            // Null becomes empty, so an unset field serializes as all spaces. For example "15000"
            // in a width of 12 becomes seven spaces followed by the digits.
            var s = input ?? string.Empty;
            if (s.Length > length) return s; // 不截斷
            return s.PadLeft(length, ' ');
        }

        private static string PadRight(string? input, int length)
        {
            var s = input ?? string.Empty;
            // An over-long value is returned unchanged, which keeps its data but lengthens the
            // record. ToByteArray's 400-character check reports that case, while SaveFile writes
            // it as is.
            if (s.Length > length) return s; // 不截斷
            return s.PadRight(length, ' ');
        }


        /// <summary>
        /// 依長度讀取一段並推進游標。會去除右側空白。
        /// </summary>
        private static string Slice(string record, ref int index, int length)
        {
            // Substring throws if the cursor plus the width passes the end of the record.
            // FromString has already ensured 400 characters before any slice is taken.
            string raw = record.Substring(index, length);
            index += length;
            // Only trailing spaces are removed, so a right-padded field round-trips ("01  " gives
            // back "01") and an all-space field comes back empty.
            return raw.TrimEnd(' ');
        }

        private static void RequireLen(string s, int len, string name)
        {
            if (string.IsNullOrEmpty(s) || s.Length != len)
                throw new ArgumentException($"{name} 必須為固定 {len} 字元。");
        }

        private static void RequireLenOrPad(string s, int len, string name)
        {
            if (string.IsNullOrEmpty(s)) return;
            if (s.Length != len)
                throw new ArgumentException($"{name} 若提供，必須為 {len} 字元。");
        }

        private static void RequireMaxLen(string s, int len, string name)
        {
            // Null counts as length zero, so unset properties pass.
            if ((s?.Length ?? 0) > len)
                throw new ArgumentException($"{name} 長度不可超過 {len} 字元。");
        }

        private static bool IsDigits(string s)
        {
            // Only the ASCII digits 0-9 pass, so a sign, a decimal point or a full-width digit
            // fails. An empty string loops zero times and returns true.
            foreach (var c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }

        private static string FormatCents(decimal amount, int fieldLen)
        {
            // 轉換為整數「分」，前置補 0 到欄位長度
            long cents = (long)decimal.Round(amount * 100m, 0, MidpointRounding.AwayFromZero);
            // The amount is rounded half away from zero before the cast, e.g. 1.005m gives 100.5,
            // then 101 cents, then "000000000101". A value of more than 12 digits is not cut, so
            // Validate's max-length check then rejects it.
            return cents.ToString(CultureInfo.InvariantCulture).PadLeft(fieldLen, '0');
        }
    }


}
