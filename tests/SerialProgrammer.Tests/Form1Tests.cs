/*
 * xUnit tests that open Form1 and drive its controls while python stub processes, one per device
 * path, play the serial device. A single background STA thread, started when the class loads, runs
 * the message loop every test form lives on, and helpers marshal reads and clicks onto it with
 * Invoke. Device wraps one stub process, waits for its ready line, can freeze it with signals, and
 * resumes and terminates it on dispose. Tests poll with WaitFor for asynchronous results, read
 * message box text by reflection, and write random firmware files whose contents depend only on
 * their size.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SerialProgrammer.Tests
{
    // Drives Form1 against stubs/device.py; needs MONO_REGISTRY_PATH and LD_PRELOAD as the README sets them.
    public class Form1Tests
    {
        /// <summary>
        /// Five levels up from the test binary directory, the root from which stubs/device.py is
        /// run.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        sealed class Device : IDisposable
        {
            readonly Process process;
            /// <summary>
            /// Random temp path the stub receives as its flash image; tests compare it after an
            /// upload and expect it absent when nothing was written.
            /// </summary>
            public readonly string Image = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            public Device(string port, int flash = 65536)
            {
                // Arguments are port path, image path and flash size in bytes; stdout is
                // redirected so the constructor can wait for the ready line.
                process = Process.Start(new ProcessStartInfo("python3", string.Format("stubs/device.py {0} {1} {2}", port, Image, flash))
                    { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
                // Blocks until the stub prints its first line, so the test does not continue
                // before the stub reports it is up.
                Assert.StartsWith("device on", process.StandardOutput.ReadLine());
            }

            public void Signal(string signal)
            {
                // Sends a signal by name through kill; STOP freezes the stub so it stops
                // answering.
                Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
            }

            public void Dispose()
            {
                // A stopped process does not act on TERM until continued, so CONT is sent first.
                Signal("CONT");
                Signal("TERM");
                process.WaitForExit();
            }
        }

        static T On<T>(Form1 form, Func<T> read)
        {
            // Runs the read on the form's UI thread and casts the boxed result back.
            return (T)form.Invoke(read);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 50 ms, about 15 seconds, then asserts once more so a
            // timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        // Mono posts every BackgroundWorker event to the first UI thread, so this one starts first and lives on.
        static readonly Control Ui = StartUi();

        static Control StartUi()
        {
            Control ui = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                // The control is created on this thread so Invoke on it runs code here; ready
                // releases the caller only once its handle exists.
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                // Application.Run without a form keeps the loop alive for the whole run, and
                // IsBackground lets the process exit regardless.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return ui;
        }

        static Form1 Open()
        {
            // Forms are built on the shared UI thread so their events land on a running loop.
            return (Form1)Ui.Invoke(new Func<Form1>(() =>
            {
                var form = new Form1();
                form.Show();
                return form;
            }));
        }

        static void Close(Form form)
        {
            form.Invoke(new Action(form.Close));
        }

        static string CloseMessageBox()
        {
            Form box = null;
            // The box is matched by type name and retried until the asynchronous update shows it.
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null);
            // Reads the non-public msgbox_text field to get the text that was shown.
            var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke(new Action(box.Close));
            return text;
        }

        static string Upload(Form1 form, string file, bool cancel = false)
        {
            // Load, click and optional cancel run within one UI-thread call, so Cancel is clicked
            // before the UI thread handles anything the update posts.
            return On(form, () =>
            {
                form.LoadFirmware(file);
                form.buttonUpload.PerformClick();
                if (cancel)
                    form.buttonCancel.PerformClick();
                // Returns the status text as it stands right after the clicks, before asynchronous
                // updates change it.
                return form.toolStripStatusLabel1.Text;
            });
        }

        static string Firmware(int size)
        {
            var file = Path.GetTempFileName();
            var bytes = new byte[size];
            // Seeding Random with the size makes the content repeatable for a given size.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        [Fact]
        public void Start_OpensForm1ListingTheDevicesPort()
        {
            using (new Device("/dev/ttyUSB0"))
            {
                // Runs the program's entry point on its own STA thread, as a normal start would.
                var main = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
                main.SetApartmentState(ApartmentState.STA);
                // Touching Ui makes the shared UI thread exist before Main starts its own loop,
                // per the note above.
                GC.KeepAlive(Ui);
                // Forms already open from other tests are excluded when looking for the new one.
                var others = Application.OpenForms.OfType<Form1>().ToList();
                main.Start();
                Form1 form = null;
                // Also waits for a non-empty status, which the load-time scan sets.
                WaitFor(() => (form = Application.OpenForms.OfType<Form1>().FirstOrDefault(f => !others.Contains(f))) != null && form.toolStripStatusLabel1.Text != "");
                Assert.Equal(new object[] { "/dev/ttyUSB0" }, On(form, () => form.comboBoxPorts.Items.Cast<object>().ToArray()));
                Close(form);
                // Closing the main form ends its Application.Run, so the entry point returns and
                // the thread can join.
                main.Join();
            }
        }

        [Fact]
        public void Scan_ListsOnlyThisDevicesPorts_AndSaysWhenNoneIsFound()
        {
            // Registers a USB entry with a different vendor ID in Mono's file-backed registry, to
            // show that non-matching ports are left out of the list.
            var other = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
                "LocalMachine/system/currentcontrolset/enum/usb/vid_1234&pid_0001/ttyusb2/device parameters");
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "values.xml"), "<values><value name=\"PortName\" type=\"string\">/dev/ttyUSB2</value></values>");
            // ttyUSB2 is made to exist so only the ID mismatch can exclude it.
            Process.Start("ln", "-sf /dev/null /dev/ttyUSB2").WaitForExit();
            Form1 form;
            using (new Device("/dev/ttyUSB0"))
            using (new Device("/dev/ttyUSB1"))
            {
                form = Open();
                // Sorted so the assertion does not depend on scan order.
                Assert.Equal(new object[] { "/dev/ttyUSB0", "/dev/ttyUSB1" }, On(form, () => form.comboBoxPorts.Items.Cast<object>().OrderBy(p => p).ToArray()));
            }
            // With both stubs disposed, Refresh must clear the list and report that no device was
            // found.
            Assert.Equal("0 No device found.", On(form, () =>
            {
                form.buttonRefresh.PerformClick();
                return form.comboBoxPorts.Items.Count + " " + form.toolStripStatusLabel1.Text;
            }));
            Close(form);
            File.Delete("/dev/ttyUSB2");
            Directory.Delete(Path.GetDirectoryName(other), true);
        }

        [Fact]
        public void LastPortUsed_IsSelectedAgainAtNextStart()
        {
            // Clears the saved port so the first entry is selected by default and choosing index 1
            // is a real change.
            Properties.Settings.Default._PreviousPortName = "";
            Properties.Settings.Default.Save();
            using (new Device("/dev/ttyUSB0"))
            using (new Device("/dev/ttyUSB1"))
            {
                var form = Open();
                // The assignment expression yields the chosen item, kept for comparison later.
                var port = On(form, () => form.comboBoxPorts.SelectedItem = form.comboBoxPorts.Items[1]);
                Upload(form, Firmware(128));
                Assert.Equal("The firmware was updated.", CloseMessageBox());
                Close(form);
                // A fresh Settings instance loads from storage, showing Save persisted the name.
                Assert.Equal(port, new Properties.Settings()._PreviousPortName);
                Assert.Equal(port, On(form = Open(), () => form.comboBoxPorts.SelectedItem));
                Close(form);
            }
        }

        [Fact]
        public void Upload_SaysWhatIsMissing_AndSendsNothingWhenTheDeviceDoesNotAnswer()
        {
            using (var device = new Device("/dev/ttyUSB0"))
            {
                var form = Open();
                Assert.Equal("No firmware file chosen.", On(form, () =>
                {
                    form.buttonUpload.PerformClick();
                    return form.toolStripStatusLabel1.Text;
                }));
                // STOP freezes the stub so the XModem probe gets no reply.
                device.Signal("STOP");
                Assert.Equal("The device does not answer on /dev/ttyUSB0.", Upload(form, Firmware(128)));
                // The failed probe returns before the buttons are swapped, so Upload stays
                // enabled.
                Assert.True(On(form, () => form.buttonUpload.Enabled));
                Close(form);
            }
        }

        [Fact]
        public void Upload_SendsTheImagePaddedToWholePackets_AndReportsProgressAndEnd()
        {
            using (var device = new Device("/dev/ttyUSB0"))
            {
                var form = Open();
                var file = Firmware(1000);
                Upload(form, file);
                // Right after the click, Upload is disabled and Cancel enabled while the transfer
                // runs.
                Assert.False(On(form, () => form.buttonUpload.Enabled || !form.buttonCancel.Enabled));
                Assert.Equal("The firmware was updated.", CloseMessageBox());
                // 1000 bytes become 1024: eight 128-byte packets, with the last 24 bytes filled
                // with 0xFF.
                Assert.Equal(File.ReadAllBytes(file).Concat(Enumerable.Repeat((byte)0xFF, 24)), File.ReadAllBytes(device.Image));
                // Progress ends at 8 of 8 and both buttons are back in their idle state.
                Assert.Equal("8/8 Firmware updated. True False", On(form, () => string.Format("{0}/{1} {2} {3} {4}", form.progressBar1.Value,
                    form.progressBar1.Maximum, form.toolStripStatusLabel1.Text, form.buttonUpload.Enabled, form.buttonCancel.Enabled)));
                Close(form);
            }
        }

        [Fact]
        public void CancelledUpload_IsReportedAsNotDone()
        {
            using (var device = new Device("/dev/ttyUSB0"))
            {
                var form = Open();
                // 60000 bytes span about 469 packets of 128 bytes, so the transfer is far from
                // done when Cancel is clicked.
                Upload(form, Firmware(60000), cancel: true);
                Assert.Equal("The firmware update failed. Please check the device and try again.", CloseMessageBox());
                Assert.Equal("Firmware update failed.", On(form, () => form.toolStripStatusLabel1.Text));
                // A cancelled transfer leaves no image behind on the stub.
                Assert.False(File.Exists(device.Image));
                Close(form);
            }
        }

        [Fact]
        public void SizeRefusedByTheDevice_ShowsOnlyXModemsWarning()
        {
            // A 512-byte flash is smaller than the 640-byte file, so the device refuses the size.
            using (var device = new Device("/dev/ttyUSB0", flash: 512))
            {
                var form = Open();
                Upload(form, Firmware(640));
                Assert.Equal("File is too large for the device. Please check if a proper file was selected.", CloseMessageBox());
                WaitFor(() => form.toolStripStatusLabel1.Text == "Firmware update failed.");
                // Gives any second message box time to appear, since the generic failure box is
                // expected to stay hidden after the size warning.
                Thread.Sleep(500);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "MessageBoxForm");
                Assert.False(File.Exists(device.Image));
                Close(form);
            }
        }
    }
}
