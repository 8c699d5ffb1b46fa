/*
 * Lays out and prints a paged receipt through utilTP3688Printer, using Big5 bytes in rows 24 bytes
 * wide. The constructor stores the header data and loads the Big5 encoding after registering the
 * code-pages provider that supplies it. AddInvoiceItem turns each item into one or two ready-made
 * rows and adds to the running quantity and amount. PrintInvoice calls ComputePages to split all
 * rows into pages of at most 15, then prints each page under a header, with a continuation line
 * between pages and the totals at the end. ComputePages must run before any header is printed,
 * because PrintTitle reads PageCount and only ComputePages sets it.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using JalmeRel;
using JalmeRel.UtilityLayer;

namespace vPOSRetailLibrary.UtilityLayer
{
    public class utilTP3688Invoice : IDisposable
    {
        private Encoding encode = default!;

        private string ComPortName { get; set; } = default!;

        private string CmpyName { get; set; } = default!;
        private string TaxID { get; set; } = default!;
        private string Address { get; set; } = default!;
        private string Tel { get; set; } = default!;
        private DateTime InvoiceTime { get; set; } = DateTime.Now;
        private string Store { get; set; } = default!;
        private string Device { get; set; } = default!;
        private Collection<InvoiceItem> InvoiceItems { get; set; } = new Collection<InvoiceItem>();
        /// <summary>
        /// The structure is pages, then rows, then bytes. ComputePages rebuilds it from
        /// InvoiceItems on every call, and PageLinesAdd grows it one page at a time.
        /// </summary>
        private byte[][][] PageLines = new byte[1][][];

        private int TotalQty { get; set; } = default!;
        private int Amount { get; set; } = default!;
        private int Discount { get; set; } = default!;

        private int PrintItemCount { get; set; } = default!;
        private int PageCount { get; set; } = default!;

        public utilTP3688Invoice(string ComPortName,
            string CmpyName,
            string TaxID,
            string Address,
            string Tel,
            DateTime InvoiceTime,
            string Store,
            string Device)
        {
            // Register provider of enconding 
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            this.ComPortName = ComPortName;

            this.CmpyName = CmpyName;
            this.TaxID = TaxID;
            this.Address = Address;
            this.Tel = Tel;
            this.InvoiceTime = InvoiceTime;
            this.Store = Store;
            this.Device = Device;

            // 定义编码
            encode = Encoding.GetEncoding("big5");
        }

        public void Dispose() { }

        public void AddInvoiceItem(string ItemName,
            int Qty,
            int Price)
        {
            // 新增一筆商品項目
            var item = new InvoiceItem();
            item.ItemName = ItemName;
            item.Qty = Qty;
            item.Price = Price;

            // 取得商品名稱與價格的byte陣列
            var ItemNameBytes = ParentSys.TextToBytes(ItemName, encode);
            // For example, quantity 3 gives "x3" (2 bytes) and price 3000 gives " $3000T" (7
            // bytes). These are right-aligned to 3 and 8 bytes below, and values longer than that
            // keep their full length.
            var QtyBytes = ParentSys.TextToBytes("x" + Qty.ToString(), encode);
            var PriceBytes = ParentSys.TextToBytes(" $" + Price.ToString() + "T", encode);
            // Price is the whole line's price (the app passes x3 at 3000), so TotalQty
            // accumulates quantities and Amount the line prices.
            TotalQty += Qty;
            Amount += Price;
            // 將QtyByte轉換為長度為3的byte陣列，若長度小於3則前方補空白
            // 0x20代表空白
            if (QtyBytes.Length < 3)
            {
                byte[] temp = new byte[3];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = 0x20;
                }
                // Copying to offset 3 minus the length right-aligns the bytes, so "x3" becomes "
                // x3".
                Buffer.BlockCopy(QtyBytes, 0, temp, 3 - QtyBytes.Length, QtyBytes.Length);
                QtyBytes = temp;
            }

            // 將PriceByte轉換為長度為8的byte陣列，若長度小於8則前方補空白
            // 補足後的 bytes陣列內容為0x20,0x20,0x20,0x20,0x20,0x20,0x20,0x20
            // 0x20代表空白
            if (PriceBytes.Length < 8)
            {
                byte[] temp = new byte[8];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = 0x20;
                }
                Buffer.BlockCopy(PriceBytes, 0, temp, 8 - PriceBytes.Length, PriceBytes.Length);
                PriceBytes = temp;
            }

            // 每頁最多15列，每欄24個字。
            if (ItemNameBytes.Length + QtyBytes.Length + PriceBytes.Length > 24)
            {
                // 分兩列列印：第一列為商品名稱，第二列為QtyBytes與PriceBytes，補滿24個字。補位以0x20(空白)處理。
                // 第二列的 bytes陣列內容為 0x20(0~24-QtyBytes-PriceBytes) QtyBytes PriceBytes
                byte[] tempBytes2 = new byte[24];
                // The two-row layout is used when the name needs more than 13 bytes (24 minus the
                // padded 3 and 8). The name row is stored as it is, without padding, and the
                // second row right-aligns the quantity and price.
                for (int i = 0; i < 24 - QtyBytes.Length - PriceBytes.Length; i++)
                {
                    tempBytes2[i] = 0x20;
                }
                Buffer.BlockCopy(QtyBytes, 0, tempBytes2, 24 - QtyBytes.Length - PriceBytes.Length, QtyBytes.Length);
                Buffer.BlockCopy(PriceBytes, 0, tempBytes2, 24 - PriceBytes.Length, PriceBytes.Length);
                item.LineBytes = new byte[][] { ItemNameBytes, tempBytes2 };
                PrintItemCount += 2;
            }
            else
            {
                // 將ItemNameBytes合併QtyBytes與PriceBytes的byte陣列，補滿24個字。補位以0x20(空白)處理。
                // 轉換後的 bytes陣列內容為 ItemNameBytes 0x20(ItemNameBytes~24-QtyBytes-PriceBytes) QtyBytes PriceBytes
                byte[] tempBytes = new byte[24];
                // Only the gap between the name and the quantity needs spaces, because the name is
                // copied over the start right after. For example, a 6-byte name leaves bytes 6 to
                // 12 as spaces, " x3" goes at 13 and the price fills 16 to 23.
                for (int i = ItemNameBytes.Length; i < 24 - QtyBytes.Length - PriceBytes.Length; i++)
                {
                    tempBytes[i] = 0x20;
                }
                Buffer.BlockCopy(ItemNameBytes, 0, tempBytes, 0, ItemNameBytes.Length);
                Buffer.BlockCopy(QtyBytes, 0, tempBytes, 24 - QtyBytes.Length - PriceBytes.Length, QtyBytes.Length);
                Buffer.BlockCopy(PriceBytes, 0, tempBytes, 24 - PriceBytes.Length, PriceBytes.Length);

                item.LineBytes = new byte[][] { tempBytes };
                PrintItemCount++;

            }
            // 將商品項目加入商品清單
            InvoiceItems.Add(item);

        }

        /// <summary>
        /// 列印發票
        /// </summary>
        /// <param name="Debug"></param>
        /// <exception cref="Exception"></exception>
        public bool PrintInvoice(bool Debug = false)
        {
            try
            {
                // This rebuilds the pages from every item added so far and sets PageCount before
                // the first header is printed.
                ComputePages();
                using var printer = new utilTP3688Printer(ComPortName, encode, Debug);
                // 列印每頁商品清單
                PrintTitle(printer, 1);
                // The header for page 1 is printed before this loop. Each later page gets its
                // header after the page break inside the loop.
                for (int i = 0; i < PageLines.Length; i++)
                {
                    // 列印商品明細
                    for (int j = 0; j < PageLines[i].Length; j++)
                        printer.Print(PageLines[i][j]);

                    // 判斷是否須接下頁
                    if (i < PageLines.Length - 1)
                    {
                        // 列印接下頁
                        printer.Print("---------接下頁---------");
                        // 列印換頁
                        printer.PrintInvoice();
                        // The argument is i + 2 because i is zero-based and the page that follows
                        // is page i + 2.
                        PrintTitle(printer, i + 2);
                    }
                }
                //列印統計
                printer.Print("-".PadLeft(24, '-'));
                // The subtotal, the total and the card line all print the same accumulated Amount.
                printer.Print("交易小計:", $"${Amount}T");
                printer.Print("折扣:", $"${Discount}T");
                printer.Print($"合計{TotalQty}項:", $"${Amount}T");
                printer.Print("信用卡:", $"${Amount}T");
                printer.Print("卡號:", "1234");
                // 列印空白
                printer.Print("--------以下空白--------");
                // 列印換頁
                printer.PrintInvoice();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 計算頁數與商品清單
        /// </summary>
        public void ComputePages()
        {
            // 依每頁最多15列，每欄24個字進行分頁
            PageLines = new byte[][][] { new byte[0][] };
            // Each item's rows are placed whole, so a two-row item is never split across pages.
            for (int i = 0; i < InvoiceItems.Count; i++)
            {
                var item = InvoiceItems[i];
                byte[][] CurrPageLine = PageLines[PageLines.Length - 1];
                // 最後一項需預留空間給最後一頁統計用
                if (i == InvoiceItems.Count - 1 && CurrPageLine.Length + item.LineBytes.Length > 9)
                {
                    // 分頁
                    Array.Resize(ref PageLines, PageLines.Length + 1);
                    // For the last item only, the page is closed early when its rows would take
                    // the page past 9 rows, which leaves room below for the totals. For example, 8
                    // rows plus a 2-row item gives 10, so that item moves to a new page.
                    CurrPageLine = PageLines[PageLines.Length - 1] = new byte[0][];
                }
                // 將item.LineBytes加入到目前頁面
                PageLinesAdd(CurrPageLine, item.LineBytes);
            }
            // PrintTitle reads PageCount for the "共N" part of every header.
            PageCount = PageLines.Length;

        }


        /// <summary>
        /// 若每頁已滿15列，換頁
        /// </summary>
        /// <param name="CurrPageLine"></param>
        /// <param name="AddBytes"></param>
        public void PageLinesAdd(byte[][] CurrPageLine, byte[][] AddBytes)
        {
            // A new page starts when the rows would exceed 15. For example, 14 rows plus a 2-row
            // item opens a new page and puts both rows on it.
            if (CurrPageLine.Length + AddBytes.Length > 15)
            {
                // 分頁
                Array.Resize(ref PageLines, PageLines.Length + 1);
                CurrPageLine = PageLines[PageLines.Length - 1] = new byte[0][];
            }
            // 將AddBytes加入到目前頁面
            Array.Resize(ref CurrPageLine, CurrPageLine.Length + AddBytes.Length);
            for (int i = 0; i < AddBytes.Length; i++)
            {
                CurrPageLine[CurrPageLine.Length - AddBytes.Length + i] = AddBytes[i];
            }
            // Array.Resize produced a new array, so the result has to be written back to the last
            // page slot. Without this step the rows added above would be lost.
            PageLines[PageLines.Length - 1] = CurrPageLine;
        }

        /// <summary>
        /// 列印發票首列
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="Page">頁次</param>
        private void PrintTitle(utilTP3688Printer printer, int Page)
        {
            // 列印公司名稱
            printer.PrintCenter(CmpyName);
            printer.PrintCenter(TaxID);
            printer.PrintCenter(Address);
            printer.PrintCenter(Tel);
            printer.PrintCenter("");
            // 列印日期、店名
            printer.Print(InvoiceTime.ToString("yyyy/MM/dd HH:mm"), "店:" + Store);
            // 填滿為"-"的行
            byte[] temp = new byte[24];
            for (int i = 0; i < 24; i++)
            {
                temp[i] = 0x2D; //"-"
            }
            byte[] DeviceText = ParentSys.TextToBytes("機:" + Device + $" 頁:{Page}共{PageCount}", encode);
            // This centres the device and page text over the dashes by starting it half its length
            // before byte 12. For example, 16 bytes start at byte 4 and end at byte 19.
            Buffer.BlockCopy(DeviceText, 0, temp, 12 - DeviceText.Length / 2, DeviceText.Length);

            printer.Print(temp);
        }
        /// <summary>
        /// 商品項目
        /// </summary>
        public class InvoiceItem
        {
            public string ItemName { get; set; } = default!;
            public int Qty { get; set; } = default!;
            public int Price { get; set; } = default!;
            public byte[][] LineBytes { get; set; } = default!;
        }
    }
}
