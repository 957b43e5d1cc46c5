/*
 * Runs the real FormConnection against the boards served by stubs/, one window per test. OnForm
 * queues each test body to a single background STA thread that has a Windows Forms synchronization
 * context, so the form's awaits resume there, and it rethrows any failure on the test thread.
 * Waiting is done by polling with Application.DoEvents in Pump and WaitFor, which lets posted
 * callbacks, timers and modal loops run while a test waits. MakeImage writes image files with the
 * header fields the board checks, and SaveFileList seeds the XML file list that the window
 * restores when it opens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BLEOTATool.Tests
{
    /// <summary>
    /// Drives the real window on one STA thread for all tests (Mono's
    /// WindowsFormsSynchronizationContext posts to the first thread that used it), with the stand-in boards of stubs/:
    /// OTA-Board-A (app 0x102, ROM 0x110, uid 0x12345678) and OTA-Board-B (app 0x200, ROM 0x3,
    /// uid 0xCAFE0001). Only the update test changes a board: B.
    /// </summary>
    public class FormConnectionTests
    {
        /// <summary>
        /// One folder under the temp path for all tests; MakeImage overwrites a file of the same
        /// name.
        /// </summary>
        static readonly string ImageFolder = Path.Combine(Path.GetTempPath(), "BLEOTATool.Tests");
        /// <summary>
        /// Work for the UI thread, which runs the items one at a time in the order they were added.
        /// </summary>
        static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();

        static FormConnectionTests()
        {
            // The thread never ends on its own; it waits on the queue for the life of the process.
            Thread ui = new Thread(() =>
            {
                // Installed before any form exists, so awaits inside the window resume on this
                // thread and not on the pool.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action work in UiWork.GetConsumingEnumerable())
                    work();
            });
            // A background thread does not keep the process alive once the tests are done.
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        FormConnection form;

        /// <summary>
        /// Bytes 0 to 15 are the header, zero except the low 16 bits of app at 4 and 5, uid at 8 to
        /// 11, and the low 16 bits of rom at 14 and 15, in machine byte order. Bytes from 16 on
        /// hold the low byte of their index. For example, app 0x0201 on a little-endian machine
        /// gives image[4] = 0x01 and image[5] = 0x02.
        /// </summary>
        static string MakeImage(string name, uint app, uint rom, uint uid, int length = 100)
        {
            Directory.CreateDirectory(ImageFolder);
            byte[] image = new byte[length];
            for (int i = 16; i < length; i++)
                image[i] = (byte)i;
            BitConverter.GetBytes((ushort)app).CopyTo(image, 4);
            BitConverter.GetBytes(uid).CopyTo(image, 8);
            BitConverter.GetBytes((ushort)rom).CopyTo(image, 14);
            string path = Path.Combine(ImageFolder, name);
            File.WriteAllBytes(path, image);
            return path;
        }

        /// <summary>
        /// Saves the file list as the window does, so the window restores it at start.
        /// </summary>
        static void SaveFileList(params string[] paths)
        {
            // Empties the window's static file list, so the next window holds only the paths saved
            // here; with no paths it starts with an empty list.
            FormConnection.listOtaFile.Clear();
            OperateXML.AddMultiFileInfo(paths.Select(p => new OTAFileInfo { FilePath = p }).ToList());
        }

        /// <summary>
        /// Sets the field form and runs body on the UI thread, then waits up to 60 s. A failed
        /// assert or any other exception inside is captured and rethrown here with its stack, so
        /// xUnit reports it against the test.
        /// </summary>
        void OnForm(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                try
                {
                    using (form = new FormConnection())
                    {
                        form.Show();
                        body();
                        // One process runs all tests: stop the scan and drop the link before the
                        // window goes, so no callback reaches a closed window.
                        if (Text("buttonScan") != "Scan")
                            Click("buttonScan");
                        // Disconnect only when the button is enabled, that is, while a link is up.
                        if (Get<Button>("buttonDisconnect").Enabled)
                            Click("buttonDisconnect");
                        // Gives callbacks already posted half a second to run before the window is
                        // disposed.
                        Pump(500);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Set after the catch, so a failing body does not make the test thread wait the
                // full 60 s.
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the window did not finish within 60 s");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Pumps messages for the given time, sleeping 10 ms between rounds.
        /// </summary>
        static void Pump(int milliseconds)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(10))
                Application.DoEvents();
        }

        /// <summary>
        /// Checks the condition before each pump. Once the limit (10 s by default) passes, Assert
        /// throws, and OnForm forwards the error.
        /// </summary>
        static void WaitFor(Func<bool> done, string what, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Searches all nested controls; Single throws when no control or more than one has the
        /// name.
        /// </summary>
        T Get<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        string Text(string name) => Get<Control>(name).Text;

        void Click(string name) => Get<Button>(name).PerformClick();

        List<string> Log() => Get<ListBox>("listBoxMessage").Items.Cast<string>().ToList();

        /// <summary>
        /// Counts log lines ending with the text; count 2 needs the line logged twice, for example
        /// once at connect and once after OTA.
        /// </summary>
        void WaitForLog(string line, int count = 1) => WaitFor(() => Log().Count(l => l.EndsWith(line)) >= count, "log \"" + line + "\"");

        void Select(string listView, int row)
        {
            Get<ListView>(listView).Items[row].Selected = true;
            // Pumps once so the form's selection handlers run before the next step.
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks Add and, from a timer inside the file dialog's modal loop, types the path and
        /// presses Open.
        /// </summary>
        void AddThroughTheDialog(string path)
        {
            // A Windows Forms timer made on this thread still ticks inside the modal loop of the
            // file dialog, which is what lets it answer while Click is blocked.
            using (var answer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                answer.Tick += (o, e) =>
                {
                    // Takes the first visible form other than the main window as the dialog.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (dialog == null)
                        return;
                    // Stopped before answering, so the dialog is filled only once.
                    answer.Stop();
                    // Looks two levels deep: the dialog's controls and their children.
                    Control[] all = dialog.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToArray();
                    all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    all.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                };
                answer.Start();
                Click("buttonAdd");
            }
        }

        /// <summary>
        /// Waits for the row by its name, then for the version reply, so the link is up and the
        /// versions are read when it returns.
        /// </summary>
        void ScanAndConnect(string board)
        {
            Click("buttonScan");
            ListView devices = Get<ListView>("listViewDevice");
            WaitFor(() => devices.Items.Cast<ListViewItem>().Any(i => i.Text == board), board + " in the device list");
            Select("listViewDevice", devices.Items.Cast<ListViewItem>().First(i => i.Text == board).Index);
            Click("buttonConnect");
            WaitForLog("Get device version success. ");
        }

        [Fact]
        public void Start_OpensLaidOutWindowAndFindsTheRadio()
        {
            SaveFileList();
            OnForm(() =>
            {
                Assert.True(form.bluetoothOpenState());
                Assert.Equal("Scan", Text("buttonScan"));
                Assert.Equal("Partial OTA", Text("buttonPartialOTA"));
                Assert.Equal("Device ROM Ver:", Text("label13"));
                Assert.Equal("--", Text("labelDevName"));
                Assert.True(Get<Button>("buttonScan").Enabled);
                Assert.False(Get<Button>("buttonConnect").Enabled);
                Assert.False(Get<Button>("buttonPartialOTA").Enabled);
                // The log box has to fit inside the client area.
                Assert.True(Get<Control>("listBoxMessage").Bottom <= form.ClientSize.Height);
            });
        }

        [Fact]
        public void Scan_CountsDownListsEachBoardOnceAndStopsOnTheSixthTickOrAtOnce()
        {
            OnForm(() =>
            {
                // A line added beforehand shows that starting a scan empties the log.
                Get<ListBox>("listBoxMessage").Items.Add("old line");
                Click("buttonScan");
                Assert.Empty(Log());
                Assert.Equal("Stop", Text("buttonScan"));
                var captions = new HashSet<string>();
                // HashSet.Add is true only for a caption not seen before. Each poll records the
                // caption, and the wait ends when Scan first shows after the Stop captions, within
                // 9 s.
                WaitFor(() => captions.Add(Text("buttonScan")) && Text("buttonScan") == "Scan", "the scan to stop", 9000);
                Assert.Contains("Stop(5)", captions);
                Assert.Contains("Stop(1)", captions);

                var rows = Get<ListView>("listViewDevice").Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text).OrderBy(r => r).ToList();
                // Rows are sorted so the order of discovery does not matter.
                Assert.Equal(new[] { "OTA-Board-A C0:FF:EE:12:34:56", "OTA-Board-B D4:E5:F6:A1:B2:C3" }, rows);
                Assert.True(Get<Button>("buttonConnect").Enabled);

                // A click during a finished scan empties the device list and starts again; the
                // next click stops at once.
                Click("buttonScan");
                Assert.Empty(Get<ListView>("listViewDevice").Items);
                Click("buttonScan");
                Assert.Equal("Scan", Text("buttonScan"));
            });
        }

        [Fact]
        public void PickBoard_HighlightsTheRow()
        {
            OnForm(() =>
            {
                Click("buttonScan");
                WaitFor(() => Get<ListView>("listViewDevice").Items.Count == 2, "two boards");
                Select("listViewDevice", 1);
                Assert.Equal(Color.SkyBlue, Get<ListView>("listViewDevice").Items[1].BackColor);
                Assert.Equal(Color.White, Get<ListView>("listViewDevice").Items[0].BackColor);
            });
        }

        [Fact]
        public void Connect_ShowsTheBoardAndItsVersions_OrRefusesWithNoRowPicked()
        {
            OnForm(() =>
            {
                Click("buttonScan");
                WaitFor(() => Get<ListView>("listViewDevice").Items.Count == 2, "two boards");
                // No row is picked yet, so Connect only logs a refusal.
                Click("buttonConnect");
                WaitForLog("Device name can not be empty.");

                ScanAndConnect("OTA-Board-A");
                WaitFor(() => Text("labelState") == "Connected", "Connected");
                Assert.Equal("OTA-Board-A", Text("labelDevName"));
                Assert.Equal("C0:FF:EE:12:34:56", Text("labelDevAddr"));
                Assert.Equal("0x102", Text("labelDevVer"));
                Assert.Equal("0x110", Text("labelDevRomVer"));
                Assert.True(Get<Button>("buttonPartialOTA").Enabled);
                Assert.True(Get<Button>("buttonDisconnect").Enabled);
            });
        }

        [Fact]
        public void Ota_AsksTheBoardForItsVersionsAgain()
        {
            OnForm(() =>
            {
                ScanAndConnect("OTA-Board-A");
                // Overwriting the label means only a fresh version reply can put 0x102 back.
                Get<Label>("labelDevVer").Text = "--";
                Click("buttonOTA");
                WaitForLog("Get device version success. ", 2);
                Assert.Equal("0x102", Text("labelDevVer"));
            });
        }

        [Fact]
        public void FileList_RestoresImageFilesOnlyShowsTheirRowsAndVersionsAndLeavesOutAShortAddedFile()
        {
            string image = MakeImage("app.bin", 0x0123, 0x0045, 0x12345678, 40);
            // Same bytes as app.bin, but with a .txt name; the restored list is expected to hold
            // app.bin alone.
            string text = MakeImage("notes.txt", 0x0123, 0x0045, 0x12345678, 40);
            SaveFileList(image, text);
            OnForm(() =>
            {
                ListView files = Get<ListView>("listViewFile");
                Assert.Single(files.Items);
                // Columns are the row number, the file name and the size in bytes.
                Assert.Equal(new[] { "1", "app.bin", "40" }, files.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                Select("listViewFile", 0);
                Assert.Equal("0x123", Text("labelFileVer"));
                Assert.Equal("0x45", Text("labelFileRomVer"));

                // A file shorter than the 16-byte header is logged and left out.
                string shortFile = Path.Combine(ImageFolder, "short.bin");
                File.WriteAllBytes(shortFile, new byte[10]);
                AddThroughTheDialog(shortFile);
                WaitForLog(shortFile + " is shorter than the 16-byte header!");
                Assert.Single(files.Items);
            });
        }

        [Fact]
        public void Del_RemovesThePickedRowElseTheLast_AndSavesTheList()
        {
            string[] paths = { MakeImage("one.hex", 1, 1, 1), MakeImage("two.s19", 2, 1, 1), MakeImage("three.srec", 3, 1, 1) };
            SaveFileList(paths);
            OnForm(() =>
            {
                // With no row picked, Del removes the last row, three.srec. Removing row 0,
                // one.hex, then leaves two.s19.
                Click("buttonDel");
                Select("listViewFile", 0);
                Click("buttonDel");
                Assert.Equal(new[] { "two.s19" }, Get<ListView>("listViewFile").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            });
            List<string> saved = new List<string>();
            OperateXML.GetMultiFileInfo(ref saved);
            Assert.Equal(new[] { paths[1] }, saved);
            // A new window restores the saved list of one file.
            OnForm(() => Assert.Equal("two.s19", Get<ListView>("listViewFile").Items[0].SubItems[1].Text));
        }

        [Fact]
        public void PartialOta_RefusesAFileThatIsNotNewerOrOfAnotherRomOrUid()
        {
            // Board A reports app 0x102, ROM 0x110 and uid 0x12345678. same.bin is not newer,
            // rom.bin has another ROM and uid.bin another uid, so each is refused.
            SaveFileList(MakeImage("same.bin", 0x0102, 0x0110, 0x12345678),
                         MakeImage("rom.bin", 0x0103, 0x0111, 0x12345678),
                         MakeImage("uid.bin", 0x0103, 0x0110, 0x12345679));
            OnForm(() =>
            {
                ScanAndConnect("OTA-Board-A");
                for (int row = 0; row < 3; row++)
                {
                    Select("listViewFile", row);
                    Click("buttonPartialOTA");
                    // Each refusal adds one more line, so row r needs r + 1 of them.
                    WaitForLog("The Vesion of file is error!", row + 1);
                }
                // The board still reports 0x102 after the refusals.
                Click("buttonOTA");
                WaitForLog("Get device version success. ", 2);
                Assert.Equal("0x102", Text("labelDevVer"));
            });
        }

        [Fact]
        public void PartialOta_SendsTheImageUnderTheProgressDialogAndTheBoardTakesTheNewVersion()
        {
            // For board B (app 0x200, ROM 0x3, uid 0xCAFE0001): app 0x201 is newer and ROM and uid
            // match, so the board takes the image.
            SaveFileList(MakeImage("update.bin", 0x0201, 0x0003, 0xCAFE0001, 500));
            OnForm(() =>
            {
                ScanAndConnect("OTA-Board-B");
                Select("listViewFile", 0);
                // The dialog's own modal loop runs the frames; a timer ticks inside it.
                bool dialogSeen = false;
                using (var watch = new System.Windows.Forms.Timer { Interval = 10 })
                {
                    // Ticks inside the progress dialog's modal loop and records whether the dialog
                    // was ever visible.
                    watch.Tick += (o, e) => dialogSeen |= Application.OpenForms.OfType<ProgressBarForm>().Any(f => f.Visible);
                    watch.Start();
                    Click("buttonPartialOTA");
                    WaitFor(() => Log().Any(l => l.Contains("update.bin downloaded")), "the download result");
                }
                Assert.True(dialogSeen);
                // The success line ends with CRLF, so EndsWith includes it.
                Assert.Contains(Log(), l => l.EndsWith("update.bin downloaded successfully!\r\n"));
                Assert.DoesNotContain(Application.OpenForms.OfType<ProgressBarForm>(), f => f.Visible);

                Click("buttonOTA");
                WaitForLog("Get device version success. ", 2);
                // After the update the board answers with the version from the image header.
                Assert.Equal("0x201", Text("labelDevVer"));
            });
        }

        [Fact]
        public void Disconnect_DropsTheLinkAndResetsTheWindow()
        {
            OnForm(() =>
            {
                ScanAndConnect("OTA-Board-A");
                Click("buttonDisconnect");
                WaitForLog("Disconnect the device.");
                Assert.Equal("--", Text("labelState"));
                Assert.Equal("--", Text("labelDevVer"));
                Assert.True(Get<Button>("buttonConnect").Enabled);
                Assert.False(Get<Button>("buttonDisconnect").Enabled);
                Assert.False(Get<Button>("buttonPartialOTA").Enabled);
            });
        }

        [Fact]
        public void ClearLog_EmptiesTheLog()
        {
            OnForm(() =>
            {
                Get<ListBox>("listBoxMessage").Items.Add("a line");
                // The first item of the log's context menu empties it.
                Get<ListBox>("listBoxMessage").ContextMenuStrip.Items[0].PerformClick();
                Assert.Empty(Log());
            });
        }
    }
}
