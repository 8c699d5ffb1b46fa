/*
 * Drives a receipt printer over a serial port by sending fixed command bytes and encoded text
 * frames that end in 0x0D. The constructor picks the output sink once. With DebugMode off it opens
 * the named port and sends a reset. With it on, frames are appended to a local file, which is
 * deleted at construction so each instance starts empty. Text methods encode with the chosen
 * encoding (Big5 by default), lay out a 24-byte line and pass it to Print(byte[]), which adds the
 * font command.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace JalmeRel.UtilityLayer
{
    public  class utilTP3688Printer : JalmeRel.ParentSys, IDisposable
    {
        /// <summary>
        /// Stays null in debug mode, because only the non-debug constructor path creates it.
        /// </summary>
        private SerialPort serialPort;
        private bool DebugMode;

        /// <summary>
        /// Big5中文編碼; 
        /// </summary>
        private Encoding encoding;

        #region "Debug only"
        private const string DebugPath = @"C:\temp\TP3688.txt";
        #endregion
        
        public utilTP3688Printer(string ComPortName, Encoding encoding = null, bool DebugMode = false)
        {
            try
            {
                this.DebugMode = DebugMode;
                // Line layout below counts encoded bytes, so the 24-byte width assumes two bytes
                // per Chinese character as in Big5.
                this.encoding = (encoding == null) ? Encoding.GetEncoding("big5") : encoding;
                if (this.DebugMode == false) { 
                    serialPort = new SerialPort(ComPortName);
                    serialPort.Open();
                    // The reset is sent right after opening, so the printer buffer is cleared
                    // before the first frame.
                    ResetPrinter();
                }
                else {
                    FileInfo DebugPathInfo = new FileInfo(DebugPath);
                    if (!Directory.Exists(DebugPathInfo.DirectoryName)) { 
                        Directory.CreateDirectory(DebugPathInfo.DirectoryName);
                    }
                    if (File.Exists(DebugPath)) {
                        File.Delete(DebugPath);
                    }
                }                
            }
            catch (Exception ex) { throw ex; }
        }
        
        /// <summary>
        /// All commands and text frames pass through here, so DebugMode switches every output
        /// alike. In debug mode the file is opened and closed on each call.
        /// </summary>
        private void SerialPortWrite(byte[] buffer, int offset, int count) { 
            if (DebugMode == false) { 
                serialPort.Write(buffer, offset, count); 
            }
            else { 
                using (var fs = new FileStream(DebugPath, FileMode.Append)) { 
                    fs.Write(buffer, offset, count);
                }
            }
        }

        public void Dispose() { 
            try { 
                // In debug mode serialPort is null, so Dispose does nothing there.
                if (serialPort != null) { 
                    serialPort.Close();                
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 印發票請在store transaction之後才能使用
        /// </summary>
        public void PrintInvoice() { 
            // Written as one raw frame with no font prefix, unlike text sent through
            // Print(byte[]).
            byte[] buffer = new Byte[] { 0x1B, 0x1B, 0x56, 0x42, 0x0D };
            SerialPortWrite(buffer, 0, buffer.Length);  
        }

        public void PrintCenter(string text) { 
            byte[] dataToPrinter = TextToBytes(text, encoding);
            // Centering applies only below 24 bytes, the full line width; longer text prints
            // unpadded.
            if (dataToPrinter.Length < (24)) { 
                // Worked example: 6 text bytes give 12 - 3 = 9 leading spaces. Integer division
                // drops the odd byte, so 5 bytes give 12 - 2 = 10 spaces.
                int LPaddingWord = 12 - (dataToPrinter.Length / 2);
                // 2 Byte可以打一個中文字, 一行能列印12個中文字
                byte[] dataToPrinterWithPadding = new byte[LPaddingWord + dataToPrinter.Length];
                for (int i = 0; i < LPaddingWord; i++) {
                    dataToPrinterWithPadding[i] = 0x20;
                }
                dataToPrinter.CopyTo(dataToPrinterWithPadding, LPaddingWord);
                Print(dataToPrinterWithPadding);
            }
            else { 
                Print(dataToPrinter);
            }
        }
       
        public void Print(string text) { 
            Print(TextToBytes(text, encoding));
        }

        public void Print(string ltext, string rtext) {
            byte[] ldataToPrinter = TextToBytes(ltext, encoding);
            byte[] rdataToPrinter = TextToBytes(rtext, encoding);
            // The buffer is at least 24 bytes, so the left and right parts can sit at opposite
            // ends of one line.
            byte[] dataToPrinterWithPadding = new byte[Math.Max(24, ldataToPrinter.Length + rdataToPrinter.Length)];            
            int PaddingBytes = 0;
            // Worked example: 6 left bytes and 8 right bytes leave 24 - 14 = 10 spaces between
            // them. At 24 bytes or more, the two parts are joined with no gap.
            if ((ldataToPrinter.Length + rdataToPrinter.Length) < 24) {
                PaddingBytes = 24 - (ldataToPrinter.Length + rdataToPrinter.Length);
            }            
            Buffer.BlockCopy(ldataToPrinter, 0, dataToPrinterWithPadding, 0, ldataToPrinter.Length);
            for (int i = 0; i < PaddingBytes; i++) {
                dataToPrinterWithPadding[ldataToPrinter.Length + i] = 0x20;
            }
            Buffer.BlockCopy(rdataToPrinter, 0, dataToPrinterWithPadding, ldataToPrinter.Length + PaddingBytes, rdataToPrinter.Length);
            Print(dataToPrinterWithPadding);
        }

        /// <summary>
        /// This flag is per instance and shared by every text method, since they all end in
        /// Print(byte[]). Only the first text frame after construction gets the 0x30 font byte.
        /// </summary>
        bool FirstPrint = true;
        public void Print(byte[] byData) {
            // char_12_quai: 字型配製, 0x30 表示12/24字型 0x31 表示24/24字型;            
            byte[] bypCommand = { 0x1B, 0x1B, 0x50, 0x42, (byte)(FirstPrint ? 0x30 : 0x31) };
            FirstPrint = false; // 第一次印12/24字型 之後為24/24

            // Frame layout is 5 command bytes, then the data, then a trailing 0x0D, so 10 data
            // bytes make a 16-byte frame.
            byte[] output = new byte[byData.Length + bypCommand.Length + 1];
            for (int i = 0; i < bypCommand.Length; i++) { 
                output[i] = bypCommand[i];
            }
            for (int i = 0; i < byData.Length; i++) { 
                output[i + bypCommand.Length] = byData[i];
            }
            output[output.Length - 1] = 0x0D;            
            SerialPortWrite(output, 0, output.Length);
        }

        /// <summary>
        /// 開錢櫃
        /// </summary>
        public void OpenCashDrawer() { 
            // Like PrintInvoice and ResetPrinter, this fixed frame is written directly and does
            // not change FirstPrint.
            byte[] buffer = new Byte[] { 0x1B, 0x1B, 0x47, 0x0D };
            SerialPortWrite(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 清除印表機Buffer
        /// </summary>
        public void ResetPrinter() {
            // The constructor also calls this before any text is sent.
            byte[] resetBuffer = new byte[] { 0x1B, 0x1B, 0x52, 0x0D };
            SerialPortWrite(resetBuffer, 0, resetBuffer.Length);
        }
    }
}
