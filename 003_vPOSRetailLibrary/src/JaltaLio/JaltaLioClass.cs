/*
 * Runs one card sale or refund by exchanging files with an external executable. BusCardSale or
 * BusCardRefund writes a request TransactionRecord to IN.DAT under C:\vPOSR\CTBC\, then CallECR
 * removes the old OUT.DAT and starts the program without waiting for it. When the process exits,
 * CompleteTransaction sets IsComplete, archives both files into a dated folder, parses OUT.DAT and
 * passes the result to the delegate given at construction. The constructor must run first because
 * it creates the folder, places the executable and writes ECR.DAT. Every run uses the same three
 * file paths, so a second call made before the first process exits overwrites IN.DAT.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace vPOSRetailLibrary.JaltaLio
{
    public class JaltaLioClass
    {
        private const string CTBCPath = @"C:\vPOSR\CTBC\";
        private const string ECRDATFileName = "ECR.DAT";
        private const string ECRApiFileName = "ECRApi_CTCB_1.1.exe";
        private const string INDATFileName = "IN.DAT";
        private const string OUTDATFileName = "OUT.DAT";
        private const string ECRApiFullFileName = CTBCPath + ECRApiFileName;
        private const string INDATFullFileName = CTBCPath + INDATFileName;
        private const string OUTDATFullFileName = CTBCPath + OUTDATFileName;

        public bool IsComplete { get; set; } = false;

        public delegate void DelegateCompleteTransaction(TransactionRecord Context);

        public DelegateCompleteTransaction delegateCompleteTransaction { get; set; } = default!;

        private string ComPortName { get; set; } = "COM1";

        public JaltaLioClass(string ComPortName,
            DelegateCompleteTransaction delegateCompleteTransaction = default!)
        {
            this.ComPortName = ComPortName;
            if (!Directory.Exists(CTBCPath))
                Directory.CreateDirectory(CTBCPath);
            // The source is the JaltaLio\CTBC folder under the application's base directory. The
            // copy happens only when the target is missing, so an executable already in place is
            // never replaced by this code.
            var ECRApiSourceFileName = AppDomain.CurrentDomain.BaseDirectory + "\\JaltaLio\\CTBC\\" + ECRApiFileName;
            if (!File.Exists(ECRApiFullFileName))
                File.Copy(ECRApiSourceFileName, ECRApiFullFileName);
            // ECR.DAT gets only the port's number, e.g. "com3" becomes "3" after ToUpper and
            // removing "COM", followed by four fixed lines. The file is rewritten on every
            // construction.
            File.WriteAllText(Path.Combine(CTBCPath, ECRDATFileName), $"{this.ComPortName.ToUpper().Replace("COM", "")}\r\n90\r\n9600\r\n7ES1\r\n3");
            this.delegateCompleteTransaction = delegateCompleteTransaction;
        }

        public void BusCardSale(int TransAmt, string StoreID)
        {
            // A sale is TransType "01" on HostID "01". Appending "00" turns whole units into cents
            // without decimal math, e.g. 25 becomes "2500".
            var transactionRecord = new TransactionRecord()
            {
                TransType = "01",
                HostID = "01",
                TransAmt = TransAmt + "00",
                StoreID = StoreID
            };
            transactionRecord.SaveFile(INDATFullFileName);
            CallECR();

        }

        public void BusCardRefund(int TransAmt, string StoreID)
        {
            // This is the same request as the sale except that TransType is "02".
            var transactionRecord = new TransactionRecord()
            {
                TransType = "02",
                HostID = "01",
                TransAmt = TransAmt + "00",
                StoreID = StoreID
            };
            transactionRecord.SaveFile(INDATFullFileName);
            CallECR();
        }

        private void CallECR()
        {
            // IsComplete is cleared before the process starts, so a caller polling IsComplete
            // waits for this run's exit and not for the previous run's exit.
            IsComplete = false;
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ECRApiFullFileName,
                    WorkingDirectory = CTBCPath,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };

            // Exited is raised only because EnableRaisingEvents is set. Without a
            // SynchronizingObject the handler runs on a thread-pool thread, so CompleteTransaction
            // and the delegate do not run on the caller's thread.
            process.Exited += (s, e) => { process.Dispose(); CompleteTransaction(); };

            // The last transaction's OUT.DAT goes first, so that only this run's answer is read.
            File.Delete(OUTDATFullFileName);
            // Start returns once the process is launched, so BusCardSale and BusCardRefund return
            // before the transaction has finished.
            process.Start();
        }

        private void CompleteTransaction()
        {
            DateTime nowTime = DateTime.Now;
            // IsComplete is set before archiving and parsing. A poller can therefore see true
            // while the delegate has not yet run, and also when the delegate will not run at all.
            IsComplete = true;
            string todayFolder = CTBCPath + $@"{nowTime:yyyyMMdd}" + @"\";
            // 若當日資料夾不存在則建立
            if (!Directory.Exists(todayFolder))
                Directory.CreateDirectory(todayFolder);

            // Copy In Data
            if (File.Exists(INDATFullFileName))
            {
                // The archive names carry only HHmmss. Two runs that finish in the same second
                // share a name, and the overwrite flag keeps the later copy.
                string InFileName = todayFolder + "IN_" + nowTime.ToString("HHmmss") + ".DAT";
                File.Copy(INDATFullFileName, InFileName, true);
            }

            // Copy Out Data
            if (File.Exists(OUTDATFullFileName))
            {
                string OutFileName = todayFolder + "OUT_" + nowTime.ToString("HHmmss") + ".DAT";
                File.Copy(OUTDATFullFileName, OutFileName, true);
            }

            // Without a readable OUT.DAT the bridge gave no answer, and the delegate is not called.
            TransactionRecord transactionRecord;
            try
            {
                // FromPath throws when OUT.DAT is missing or is not exactly 400 characters long,
                // and in either case the catch returns.
                transactionRecord = TransactionRecord.FromPath(OUTDATFullFileName);
            }
            catch (Exception)
            {
                return;
            }
            if (delegateCompleteTransaction != null)
            {
                delegateCompleteTransaction(transactionRecord);
            }

        }
    }
}
