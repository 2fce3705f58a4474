/*
 * A Windows Forms front end that scans for serial ports belonging to one USB vendor and product
 * ID, loads a firmware image into memory, and hands it with an opened port to an UpdateProcess
 * once XModem finds the device answering. The scan runs at load and on Refresh. Upload needs both
 * a chosen port and loaded bytes; it saves the port in application settings and disables Upload in
 * favour of Cancel until form_EndOfUpdateProcess restores them. The three form_ methods are the
 * callbacks through which the update reports status, progress and its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace SerialProgrammer
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Vendor and product IDs handed to the port scan so it can pick out this device's ports.
        /// </summary>
        const string VID = "0483";
        const string PID = "5740";
        /// <summary>
        /// Whole firmware image, null until a file is loaded; Upload refuses to start while it is
        /// null.
        /// </summary>
        List<byte> fwBytes;
        /// <summary>
        /// The running update, replaced on each successful Upload click; Cancel calls into it.
        /// </summary>
        UpdateProcess updateProcess;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Runs the same scan as Refresh so the port list is filled when the form first shows.
            buttonRefresh_Click(sender, e);
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Clearing first means a scan that finds nothing leaves the list empty rather than
            // stale.
            comboBoxPorts.Items.Clear();
            List<string> ports = new SerialClass().ScanForSerialPort(VID, PID);
            if (ports == null)
            {
                form_SetToolStripStatusLabel("No device found.");
                return;
            }
            comboBoxPorts.Items.AddRange(ports.ToArray());
            // IndexOf gives -1 when the saved port is absent, so Max falls back to the first
            // entry; a saved /dev/ttyUSB1 among [/dev/ttyUSB0, /dev/ttyUSB1] selects index 1.
            comboBoxPorts.SelectedIndex = Math.Max(0, ports.IndexOf(Properties.Settings.Default._PreviousPortName));
            form_SetToolStripStatusLabel(ports.Count + " device(s) found.");
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                LoadFirmware(openFileDialog1.FileName);
        }

        internal void LoadFirmware(string fileName)
        {
            // The whole file is read at once and later passed to UpdateProcess as the upload
            // source.
            fwBytes = new List<byte>(File.ReadAllBytes(fileName));
            labelFile.Text = Path.GetFileName(fileName);
        }

        private void buttonUpload_Click(object sender, EventArgs e)
        {
            if (comboBoxPorts.SelectedItem == null || fwBytes == null)
            {
                // fwBytes is checked first, so with neither a file nor a port chosen the missing
                // file is reported.
                form_SetToolStripStatusLabel(fwBytes == null ? "No firmware file chosen." : "No port chosen.");
                return;
            }
            // Opens at 115200 baud; other line settings stay at the SerialPort defaults.
            SerialPort port = new SerialPort((string)comboBoxPorts.SelectedItem, 115200);
            try
            {
                port.Open();
            }
            catch (Exception) { }
            // XModem probes the opened port; a silent device ends here with the port closed and
            // the buttons left as they were.
            if (!new XModem(port).SearchForDevice())
            {
                port.Close();
                form_SetToolStripStatusLabel("The device does not answer on " + port.PortName + ".");
                return;
            }
            // The port is saved only after the device answered, so the next start's scan
            // preselects it.
            Properties.Settings.Default._PreviousPortName = port.PortName;
            Properties.Settings.Default.Save();
            buttonUpload.Enabled = false;
            buttonCancel.Enabled = true;
            // The handler returns while the update carries on, and form_EndOfUpdateProcess later
            // re-enables Upload.
            updateProcess = new UpdateProcess(this, port, fwBytes);
            updateProcess._InitializeClass();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            updateProcess._CancelUpload();
        }

        public void form_SetToolStripStatusLabel(string text)
        {
            // Callable from any thread: off the UI thread it re-enters itself through Invoke.
            if (InvokeRequired)
                Invoke(new Action<string>(form_SetToolStripStatusLabel), text);
            else
                toolStripStatusLabel1.Text = text;
        }

        public void form_UpdateProgressBar(int packet, int packetCount)
        {
            // Maximum is set before Value because Value may not exceed Maximum; 8 of 8 packets
            // fills the bar.
            progressBar1.Maximum = packetCount;
            progressBar1.Value = packet;
        }

        public void form_EndOfUpdateProcess(bool isFwUpdateSuccess, bool isWarningShown)
        {
            buttonUpload.Enabled = true;
            buttonCancel.Enabled = false;
            if (isFwUpdateSuccess)
            {
                form_SetToolStripStatusLabel("Firmware updated.");
                MessageBox.Show("The firmware was updated.", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            form_SetToolStripStatusLabel("Firmware update failed.");
            // isWarningShown skips the generic failure box when the update has already shown its
            // own message.
            if (!isWarningShown)
                MessageBox.Show("The firmware update failed. Please check the device and try again.",
                    "Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
