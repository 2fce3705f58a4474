using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace SerialProgrammer
{
    class UpdateProcess
    {
        List<byte> fwBytes;
        private SerialPort SP;
        private Form1 form;
        private int packetNum;
        private bool isFwUpdateSuccess = false;
        private bool isWarningShown = false;

        BackgroundWorker bw = new BackgroundWorker();

        public UpdateProcess(Form1 MainForm, SerialPort sPort, List<byte> bytes)
        {
            SP = sPort;
            fwBytes = bytes;
            form = MainForm;
        }
        public void _InitializeClass()
        {

            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;
            bw.DoWork += bw_DoWork;
            bw.ProgressChanged += bw_ProgressChanged;
            bw.RunWorkerCompleted += this.bw_RunWorkerCompleted;
            bw.RunWorkerAsync();
        }

        public void _CancelUpload()
        {
            bw.CancelAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Every exit ends in bw_RunWorkerCompleted, including the early
        /// return after a non-NAK reply. That handler closes the port and reports failure unless
        /// isFwUpdateSuccess was set.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!SP.IsOpen)
                    SP.Open();
            }
            catch (Exception)
            {
                e.Cancel = true;
                return;
            }
            var worker = sender as BackgroundWorker;
            XModem XMdm = new XModem(SP);
            List<byte> packetData = new List<byte>();
            Int16 retryCount = 0;
            const Int16 WRITE_TIMEOUT = 500;
            for (int i = 0; i < fwBytes.Count % XModemControl.SIZE; i++)
                fwBytes.Add(XModemControl.FILL_BYTE);
            // Integer division, so only whole 128-byte blocks are counted.
            packetNum = fwBytes.Count / XModemControl.SIZE;
            form.form_SetToolStripStatusLabel("Checking space on device...");
            if (XMdm.ConfirmSize((uint)fwBytes.Count, 500 * 10))
            {
                byte[] Res = new byte[1];
                // The device must answer the size check with NAK to start the transfer. This read
                // still uses the 5000 ms timeout that ConfirmSize set.
                SP.Read(Res, 0, 1);
                if (Res[0] != XModemControl.NAK)
                    return;
                form.form_SetToolStripStatusLabel("Starting firmware upload.");
                // This is a byte, so block numbers wrap from 255 to 0 as XModem numbering does.
                // The first block sent is 1.
                byte packet_number_temp = 0;
                for (int i = 1; i <= packetNum; i++)
                {
                    packet_number_temp++;
                    if (!worker.CancellationPending)
                    {
                        // Send inserts the header and checksum into the list it receives, so each
                        // attempt needs a fresh copy of the block.
                        packetData = new List<byte>(fwBytes.GetRange((i - 1) * XModemControl.SIZE, XModemControl.SIZE));
                        if (XMdm.Send(packetData, packet_number_temp, WRITE_TIMEOUT))
                        {
                            worker.ReportProgress(i);
                        }
                        else
                        {
                            // Both counters are undone so the same block is resent with the same
                            // number. retryCount is never reset, so eleven failures across the
                            // whole upload cancel it.
                            packet_number_temp--;
                            i--;
                            retryCount++;
                            if (retryCount > 10)
                            {
                                e.Cancel = true;
                                break;
                            }
                        }

                    }
                    else
                    {
                        e.Cancel = true;
                        break;
                    }

                }
                // EOT is sent only after every block has been acknowledged.
                if (!e.Cancel && XMdm.SendEOT(1000))
                    isFwUpdateSuccess = true;
                if (SP.IsOpen)
                    SP.Close();
            }
            else
            {
                isWarningShown = true;
                e.Cancel = true;
            }
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SP.IsOpen)
                SP.Close();
            form.form_EndOfUpdateProcess(isFwUpdateSuccess, isWarningShown);
        }

        /// <summary>
        /// ProgressPercentage carries the block index, not a percentage; the form receives it
        /// together with packetNum.
        /// </summary>
        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            form.form_UpdateProgressBar(e.ProgressPercentage, packetNum);
        }




    }
}
