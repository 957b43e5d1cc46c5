/*
 * Runs a firmware update over Bluetooth LE: scan for devices, connect to one, read its version,
 * pick a local firmware file and stream it to the device in numbered frames. Events from the
 * BluetoothLECode instance (device found, connection changed, notify characteristic ready,
 * incoming notifications) drive handlers that fill the labels, toggle the buttons and store the
 * device's version fields. Files come from the saved path list at startup or from the Add button;
 * they are parsed into the static listOtaFile, whose order matches the rows of listViewFile.
 * Partial OTA compares file and device versions, sends the 16-byte header and then every frame.
 * After that timer_download polls until a result notification arrives or its countdown ends, and
 * displayDownloadResult logs the outcome and sends a closing frame. Every log line goes through
 * BleCore_MessAgeChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.IO;
using Windows.Devices;
using System.Diagnostics.Eventing.Reader;
using File = System.IO.File;

namespace BLEOTATool
{
    public partial class FormConnection : Form
    {
        /// <summary>
        /// Created once in the constructor; the same instance keeps being used after the Dispose
        /// calls in stopScan and buttonDisconnect_Click.
        /// </summary>
        BluetoothLECode bluetooth;
        /// <summary>
        /// True while a scan runs; buttonScan_Click uses it to choose between starting and
        /// stopping, and stopScan and timer_scan_Tick clear it.
        /// </summary>
        bool search_start = false;
        /// <summary>
        /// Row i of listViewFile always shows entry i, because AddFileInfoToUiListView rebuilds
        /// every row from this list in order; buttonDel_Click and the selection handlers index into
        /// both by the same number.
        /// </summary>
        public static List<OTAFileInfo> listOtaFile = new List<OTAFileInfo>();
        /// <summary>
        /// Zero until a 10-byte version reply arrives; buttonPartialOTA_Click refuses to start
        /// while either device version is zero.
        /// </summary>
        uint CurrentDevAppVersion;
        uint CurrentDevRomVersion;
        ulong CurrentDevUid;
        /// <summary>
        /// Copied from the selected file row in listViewFile_SelectedIndexChanged and compared
        /// against the device values before a download.
        /// </summary>
        uint CurrentFileAppVersion;
        uint CurrentFileRomVersion;
        ulong CurrentFileUid;
        /// <summary>
        /// Set true by a two-byte notification of two zero bytes, and cleared when a version reply
        /// arrives and before a header is sent.
        /// </summary>
        bool ret_sendHead;
        /// <summary>
        /// Devices found by the current scan, appended under mutex; buttonConnect_Click looks them
        /// up by displayed name.
        /// </summary>
        List<BleDeviceInfo> DeviceInfos = new List<BleDeviceInfo>();
        /// <summary>
        /// Countdown for timer_scan, which ticks every 1000 ms. Starting at 5, the ticks show 5, 4,
        /// 3, 2, 1, 0 and the sixth tick stops the watcher, so a scan lasts about six seconds.
        /// </summary>
        public int bleScanCount = 0;
        string currentDownloadFile = string.Empty;
        /// <summary>
        /// Polls left for timer_download; DownLoadOTAFile sets it to 5 after the last frame.
        /// </summary>
        int downloadFinishTimerCount = 100;
        /// <summary>
        /// One progress window shared by all downloads; it is shown modally and closed through
        /// CloseBar.
        /// </summary>
        ProgressBarForm frm_Progress = new ProgressBarForm();
        /// <summary>
        /// Serialises changes to listBoxMessage from the pool threads used by RunAsync and from the
        /// UI thread.
        /// </summary>
        private static readonly Mutex mutex_listBoxMessage = new Mutex();
        /// <summary>
        /// Guards DeviceInfos and the device rows against the watcher callback running while the
        /// list is read or filled.
        /// </summary>
        private static readonly Mutex mutex = new Mutex();
        public FormConnection()
        {
            // Must come first so every control exists before the handlers and init touch them.
            InitializeComponent();

            // Only shows an error box when no Bluetooth device is found; the constructor goes on
            // either way.
            bluetoothOpenState();

            // Lets handlers raised on BLE callback threads and RunAsync pool threads change
            // controls without WinForms throwing its cross-thread exception.
            CheckForIllegalCrossThreadCalls = false;
            // The three UUID strings are handed to the wrapper unchanged.
            bluetooth = new BluetoothLECode("f000ffc0-0451-4000-b000-000000000000",
                                            "f000ffc1-0451-4000-b000-000000000000",
                                            "f000ffc2-0451-4000-b000-000000000000");
            bluetooth.ValueChanged += Bluetooth_ValueChanged;
            bluetooth.NotifyValueChanged += Bluetooth_NotifyValueChanged;
            bluetooth.WNotifyValueChanged += Bluetooth_WNotifyValueChanged;
            bluetooth.DeviceWatcher_AddedChanged += Bluetooth_DeviceWatcher_AddedChanged;
            bluetooth.ConnectionChanged += Bluetooth_ConnectionChanged;
            bluetooth.GotNotifyCharacteristic += Bluetooth_GotNotifyCharacteristic;

            // Turns off Connect and Disconnect; the next call also turns off OTA and Partial OTA
            // and resets the device labels to "--".
            init();     //初始化
            enableAllButton(false);

            // Restores the file list saved by OperateXML, so files added in an earlier session
            // reappear.
            OpenMultiFileForLoad();
        }


        /// <summary>
        /// Returns true at the first name from Externs.DiviceName that, lowercased, contains
        /// "bluetooth" or "蓝牙"; when none matches, an error box is shown and false is returned.
        /// </summary>
        public bool bluetoothOpenState()
        {
            var deviceNames = Externs.DiviceName();
            bool  found = false;
            foreach (var deviceName in deviceNames)
            {
                if (deviceName.ToLower().Contains("bluetooth") || deviceName.ToLower().Contains("Bluetooth") || deviceName.ToLower().Contains("蓝牙"))
                {
                    found = true;
                    break;
                }
            }

            if(!found)
            {
                MessageBox.Show("Please turn on bluetooth!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;   
            }

            return true;
        }

        /// <summary>
        /// Called by the wrapper for each device found while scanning. The device goes into
        /// DeviceInfos and gets a row holding its name and formatted MAC, both appended in the same
        /// order. Exceptions are logged instead of rethrown, and the mutex is released after the
        /// catch, so a failure still frees it.
        /// </summary>
        private void Bluetooth_DeviceWatcher_AddedChanged(string Id, BluetoothLEDevice DeviceInfo)
        {
            mutex.WaitOne();
            try
            {
                BleDeviceInfo dev = new BleDeviceInfo()
                {
                    Mac = DeviceInfo.BluetoothAddress,
                    DeviceId = Id,
                    DeviceName = DeviceInfo.Name,
                    DeviceInfo = DeviceInfo
                };
                DeviceInfos.Add(dev);

                ListViewItem item = new ListViewItem(DeviceInfo.Name);
                // Prints the address in hex and puts a colon after every two digits.
                // 0xC0FFEE123456 becomes "C0:FF:EE:12:34:56". Leading zeros are padded to 12 digits.
                var MacStr = Regex.Replace(DeviceInfo.BluetoothAddress.ToString("X12"), "(.{2})", "$1:").TrimEnd(':');
                item.SubItems.Add(MacStr);
                this.listViewDevice.Items.Add(item);
                this.listViewDevice.Update();
                // Connect becomes usable as soon as one device is listed, even before the scan
                // ends.
                buttonConnect.Enabled = true;

            }
            catch (Exception ex)
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, ex.ToString(), null);
            }
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// A Disconnected status resets all buttons and device labels and leaves only Connect
        /// enabled. Any other status shows the connected layout with the device name, MAC and
        /// status text. buttonConnect_Click also calls this directly when the device already
        /// reports Connected.
        /// </summary>
        private void Bluetooth_ConnectionChanged(BluetoothLEDevice device)
        {
            if (device.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                enableAllButton(false);
                buttonConnect.Enabled = true;
            }
            else
            {
                buttonConnect.Enabled = false;
                buttonDisconnect.Enabled = true;
                buttonOTA.Enabled = true;

                labelDevName.Text = device.Name;

                var MacStr = Regex.Replace(device.BluetoothAddress.ToString("X12"), "(.{2})", "$1:").TrimEnd(':');
                labelDevAddr.Text = MacStr;
                labelState.Text = device.ConnectionStatus.ToString();
            }
        }

        /// <summary>
        /// Requests the version as soon as the wrapper has the notify characteristic, so the
        /// version labels fill in without pressing OTA.
        /// </summary>
        private void Bluetooth_GotNotifyCharacteristic()
        {
            getVersionCmd();
        }

        /// <summary>
        /// Only the text reaches the log; the type is passed on but not used there, and data is
        /// dropped.
        /// </summary>
        private void Bluetooth_ValueChanged(MsgType type, string str, byte[] data = null)
        {
            BleCore_MessAgeChanged(type, str, null);
        }

        /// <summary>
        /// Decodes a notification by its length. Ten bytes are a version reply, read little-endian:
        /// bytes 0x34 0x12 give app version 0x1234. Two bytes of 00 00 acknowledge the header. Two
        /// bytes ending in 0xFF carry a result: first bytes F0, F1 and F2 become 0xFFF0, 0xFFF1 and
        /// 0xFFF2, and any other first byte becomes 0, which is reported as no result. Other
        /// lengths are ignored.
        /// </summary>
        private void Bluetooth_NotifyValueChanged(byte[] data = null)
        {
            if (data.Length == 10)
            {
                UInt32 appVersion = (UInt32)data[0] + ((UInt32)data[1] << 8);       //app version
                UInt32 resv1 = (UInt32)data[2] + ((UInt32)data[3] << 8);
                // Bytes 4 to 7 read little-endian, so 78 56 34 12 gives 0x12345678; addOTAFileInfo
                // builds the file uid with the same expression, so the two compare alike.
                ulong uid = (ulong)(data[4] + (data[5] << 8) + (data[6] << 16) + (data[7] << 24));
                UInt32 romVersion = (UInt32)data[8] + ((UInt32)data[9] << 8);       //rom version
                CurrentDevAppVersion = appVersion;
                CurrentDevRomVersion = romVersion;
                CurrentDevUid = uid;

                labelDevVer.Text = "0x" + appVersion.ToString("X");        //app version
                labelDevRomVer.Text = "0x" + romVersion.ToString("X");       //rom version
                // Partial OTA is enabled only here, once a version reply has filled the device
                // fields it checks.
                ret_sendHead = false;
                enableDownloadButton(true);
                BleCore_MessAgeChanged(MsgType.NotifyTxt, "Get device version success. ", null);
                return;
            }
            else if (data.Length == 2)
            {

                if (data[0] == 0 && data[1] == 0)
                {
                    ret_sendHead = true;
                    return;
                }
                else if (data[1] == 0xff)
                {
                    int result = 0;
                    switch (data[0])
                    {
                        case 0xF0:
                            result = 0xFFF0;
                            break;
                        case 0xF1:
                            result = 0xFFF1;
                            break;
                        case 0xF2:
                            result = 0xFFF2;
                            break;
                        default:
                            break;
                    }
                    // A result is acted on only while the poll timer runs. Stopping the timer
                    // first keeps its next tick from reporting the same download a second time.
                    if (timer_download.Enabled)
                    {
                        timer_download.Enabled = false;
                        displayDownloadResult(result);
                    }
                }
            }
        }

        /// <summary>
        /// Handles two-byte frames exactly as Bluetooth_NotifyValueChanged does; version replies
        /// are not decoded here and other lengths are ignored.
        /// </summary>
        private void Bluetooth_WNotifyValueChanged(byte[] data = null)
        {
            if (data.Length == 2)
            {

                if (data[0] == 0 && data[1] == 0)
                {
                    ret_sendHead = true;
                    return;
                }
                else if (data[1] == 0xff)
                {
                    int result = 0;
                    switch (data[0])
                    {
                        case 0xF0:
                            result = 0xFFF0;
                            break;
                        case 0xF1:
                            result = 0xFFF1;
                            break;
                        case 0xF2:
                            result = 0xFFF2;
                            break;
                        default:
                            break;
                    }
                    if (timer_download.Enabled)
                    {
                        timer_download.Enabled = false;
                        displayDownloadResult(result);
                    }
                }
            }
        }

        private void init()
        {
            buttonConnect.Enabled = false;
            buttonDisconnect.Enabled = false;
        }

        async private void Fun()
        {
            var adapter = await BluetoothAdapter.GetDefaultAsync();
            var id = adapter.DeviceId;

            var serviceUuid = GattServiceUuids.GenericAccess;
            string deviceSelector = GattDeviceService.GetDeviceSelectorFromUuid(serviceUuid);
            DeviceInformationCollection deviceInformationCollection = await DeviceInformation.FindAllAsync(deviceSelector);
            if (deviceInformationCollection.Count() > 0)
            {
                var current = deviceInformationCollection.Where(x => x.Name == "CPRB-YH-B1234").FirstOrDefault();
                if (current != null && current.IsEnabled)
                {
                    var service = await GattDeviceService.FromIdAsync(current.Id);
                    service.Uuid.ToString();
                }
            }
        }

        /// <summary>
        /// 用线程执行委托
        /// </summary>
        /// <param name="action">欲执行的方法</param>
        public static void RunAsync(Action action)
        {
            new Action(delegate
            {
                action();

            }).BeginInvoke(null, null);
        }

        #region 蓝牙功能
        /// <summary>
        /// Toggles scanning. Starting checks Bluetooth, clears the log, the device rows,
        /// DeviceInfos and the wrapper's device list, starts the watcher and sets a 5-tick
        /// countdown. Stopping goes through stopScan.
        /// </summary>
        private void buttonScan_Click(object sender, EventArgs e)
        {
            if (!search_start)
            {
                if (!bluetoothOpenState())
                    return;

                mutex_listBoxMessage.WaitOne();
                if (listBoxMessage.Items.Count > 0)
                {
                    // DataSource is cleared before Items.Clear because WinForms refuses to change
                    // Items while a data source is bound.
                    listBoxMessage.DataSource = null;
                    listBoxMessage.Items.Clear();
                }
                mutex_listBoxMessage.ReleaseMutex();
                this.listViewDevice.Items.Clear();
                DeviceInfos.Clear();
                bluetooth.ClearDeviceList();
                bluetooth.StartBleDeviceWatcher();
                this.buttonScan.Text = "Stop";
                search_start = true;
                bleScanCount = 5;
                timer_scan.Enabled = true;
            }
            else
            {
                stopScan();
            }
            // stopScan turns every button off, so this re-enables Connect whenever devices from
            // the finished scan are still listed.
            if(listViewDevice.Items.Count > 0)
                buttonConnect.Enabled = true;
        }

        /// <summary>
        /// Disposes the wrapper, turns off every button and resets the device labels, then stops
        /// the countdown and the watcher.
        /// </summary>
        private void stopScan()
        {
            bluetooth.Dispose();
            enableAllButton(false);
            timer_scan.Enabled = false;
            bluetooth.StopBleDeviceWatcher();
            buttonScan.Text = "Scan";
            search_start = false;
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // Stopping the scan first keeps the watcher from adding devices while the connection
            // is made.
            stopScan();
            
            string deviceName = null;
            if (listViewDevice.SelectedIndices != null && listViewDevice.SelectedIndices.Count > 0)
            {
                ListView.SelectedIndexCollection indexes = listViewDevice.SelectedIndices;
                // Takes the name from the first column of the selected row; with no selection the
                // name stays null.
                deviceName = listViewDevice.Items[indexes[0]].SubItems[0].Text;
            }

            // The lookup is by the displayed name, so when several devices share a name the first
            // one found is used. The mutex keeps a late watcher callback from adding meanwhile.
            mutex.WaitOne();
            var DeviceInfo = DeviceInfos.FirstOrDefault(d => d.DeviceName == deviceName);
            mutex.ReleaseMutex();
            if (DeviceInfo != null)
            {
                // The call is not awaited; the connected state reaches the UI later through
                // Bluetooth_ConnectionChanged.
                bluetooth.SelectDeviceFromIdAsync(DeviceInfo.DeviceId);
                buttonConnect.Enabled = false;
                if (DeviceInfo.DeviceInfo.ConnectionStatus == BluetoothConnectionStatus.Connected)
                {
                    // Called directly so the labels and buttons show the connection right away
                    // when the device is already connected.
                    Bluetooth_ConnectionChanged(DeviceInfo.DeviceInfo);
                }
            }
            else
            {
                // No selection, or a name missing from DeviceInfos, lands here; Connect is
                // re-enabled so the user can pick again.
                buttonConnect.Enabled = true;
                BleCore_MessAgeChanged(MsgType.NotifyTxt, "Device name can not be empty.", null);
                return;
            }
        }

        /// <summary>
        /// 消息返回
        /// </summary>
        /// <param name="message"></param>
        private void BleCore_MessAgeChanged(MsgType type, string message, byte[] data)
        {
            RunAsync(() =>
            {
                mutex_listBoxMessage.WaitOne();
                this.listBoxMessage.Items.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " " + message);
                this.listBoxMessage.SelectedIndex = this.listBoxMessage.Items.Count - 1;
                mutex_listBoxMessage.ReleaseMutex();
            });
        }

        /// <summary>
        /// Builds a row whose first column is a 1-based number, then the name, or "Unknown device"
        /// when the name is empty, then the part of DeviceId after its first '-', uppercased; an id
        /// "abc-de:f0" gives "DE:F0". The row is added only when all three columns are non-empty.
        /// </summary>
        private void BleCore_DeviceWatcherChanged(MsgType type, BluetoothLEDevice bluetoothLEDevice)
        {
            RunAsync(() =>
            {
                mutex.WaitOne();
                ListViewItem item = new ListViewItem();
                if (string.IsNullOrEmpty(bluetoothLEDevice.Name)) //判断返回的BluetoothLEDevice（设备名称）是否为空，为空添加"Unknow device"
                {
                    item.SubItems.Add("Unknown device");
                }
                else
                {
                    item.SubItems.Add(bluetoothLEDevice.Name);       //不为空添加该名称
                }
                string str = bluetoothLEDevice.DeviceId;          //获取设备ID
                string MAC = str.Substring(str.IndexOf("-") + 1).ToUpper(); //取出mac地址
                item.SubItems.Add(MAC);                         //添加MAC地址
                item.SubItems[0].Text = (listViewDevice.Items.Count + 1).ToString();
                if (string.IsNullOrEmpty(item.SubItems[0].Text) || string.IsNullOrEmpty(item.SubItems[1].Text)
                   || string.IsNullOrEmpty(item.SubItems[2].Text))             //判断添加进去的名称是否为空
                {
                    return;                                                     //返回为空
                }
                listViewDevice.Items.Add(item);                                 //添加到listview控件中
                buttonConnect.Enabled = true;
                mutex.ReleaseMutex();
            });
        }

        /// <summary>
        /// Resets the scan button and flag from a pool thread.
        /// </summary>
        private void BleCore_DeviceWatcherStop()
        {
            RunAsync(() =>
            {
                buttonScan.Text = "Scan";
                search_start = false;
            });
        }

        private void BleCore_GattDeviceServiceAdded(GattDeviceService gattDeviceService)
        {
            RunAsync(() =>
            {
            });
        }

        private void BleCore_CharacteristicAdded(GattCharacteristic gattCharacteristic)
        {
            RunAsync(() =>
            {
            });
        }
        #endregion 蓝牙功能

        /// <summary>
        /// The version request is a single zero byte sent through Write2;
        /// Bluetooth_NotifyValueChanged decodes the 10-byte reply.
        /// </summary>
        private void getVersionCmd()
        {
            byte[] buf = new byte[1];
            buf[0] = 0;
            bluetooth.Write2(buf);
        }

        /// <summary>
        /// Parses the chosen file, appends it and rebuilds the rows. Nothing stops the same file
        /// being added twice. The list is saved through OperateXML even when the dialog is
        /// cancelled.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "All FIles(*.*)|*.*|Bin Files(*.bin)|*.bin|Hex Files(*.hex)|*.hex";
            openFile.RestoreDirectory = true;
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                FileInfo file = new FileInfo(openFile.FileName);
                addOTAFileInfo(file);
                AddFileInfoToUiListView();
            }

            OperateXML.AddMultiFileInfo(listOtaFile);
        }

        /// <summary>
        /// 按照路径查找指定文件
        /// </summary>
        private void openPathFiles()
        {
            listViewFile.Items.Clear();
            listOtaFile.Clear();
            string path = ".\\OTA_FILE";

            //检查路径是否正确，不正确则创建路径
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            //存储文件路径到目录流
            DirectoryInfo TheFolder = new DirectoryInfo(path);

            //检查此路径是否存在
            if (TheFolder.Exists == false)
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, "The directory is NotFiniteNumberException exits.", null);
                return;
            }

            foreach (FileInfo NextFile in TheFolder.GetFiles())   //获取路径下的所有文件（文件夹里面的文件名称）
            {
                addOTAFileInfo(NextFile);
            }
            AddFileInfoToUiListView();
        }

        /// <summary>
        /// Reads the whole file into memory and appends one entry holding its path, name, size,
        /// header fields and full bytes, which later form the download. A missing file is logged
        /// and skipped. Closing the BinaryReader also closes the FileStream it wraps.
        /// </summary>
        private void addOTAFileInfo(FileInfo file)
        {
            if(!File.Exists(file.FullName))
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, file.FullName + " is not exists!", null);
                return;
            }

            // Header fields are read at fixed offsets: app version at bytes 4-5, uid at 8-11 and
            // ROM version at 14-15. A file shorter than these 16 bytes is logged and left out.
            FileStream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fileStream);

            int fileLen = (int)fileStream.Length;
            byte[] TempData = new byte[fileLen];
            for (int index = 0; index < fileLen; index++)
            {
                TempData[index] = br.ReadByte();
            }
            br.Close();
            if (fileLen < 16)
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, file.FullName + " is shorter than the 16-byte header!", null);
                return;
            }

            // Both versions are little-endian: bytes 4 and 5 of 0x05 0x01 give 0x0105.
            UInt32 AppVersion = (UInt32)TempData[4] + ((UInt32)TempData[5] << 8);
            UInt32 RomVersion = ((UInt32)TempData[14]) + ((UInt32)TempData[15] << 8);
            ulong uid = (ulong)(TempData[8] + (TempData[9] << 8) + (TempData[10] << 16) + (TempData[11] << 24));
            string tmpFilePath = file.FullName;
            // Keeps the text after the last directory separator, so "C:\fw\app.bin" gives "app.bin".
            // LoadFileType holds the same name for display.
            string tmpFileName = tmpFilePath.Substring(tmpFilePath.LastIndexOf(Path.DirectorySeparatorChar)).Substring(1);
            OTAFileInfo tmpOTAFile = new OTAFileInfo();
            tmpOTAFile.FilePath = tmpFilePath;
            tmpOTAFile.FileName = tmpFileName;
            tmpOTAFile.LoadFileType = tmpFileName;
            tmpOTAFile.AppVersion = AppVersion;
            tmpOTAFile.RomVersion = RomVersion;
            tmpOTAFile.uid = uid;
            tmpOTAFile.FileSize = fileLen;
            tmpOTAFile.data = new byte[fileLen];
            TempData.CopyTo(tmpOTAFile.data, 0);
            // Appended with no check for an entry already holding the same path.
            listOtaFile.Add(tmpOTAFile);
        }

        /// <summary>
        /// Rebuilds every row from listOtaFile: a 1-based number, LoadFileType and size. Columns
        /// take 20, 60 and 20 percent of the view width, so a width of 300 gives 60, 180 and 60.
        /// Widths are set inside the loop, so an empty list leaves them unchanged.
        /// </summary>
        private void AddFileInfoToUiListView()
        {
            listViewFile.Items.Clear();
            for (int i = 0; i < listOtaFile.Count; i++)
            {
                OTAFileInfo file = listOtaFile[i];
                ListViewItem item = new ListViewItem();
                item.UseItemStyleForSubItems = false;
                item.SubItems.Add(file.LoadFileType);
                item.SubItems.Add(file.FileSize.ToString());
                item.SubItems[0].Text = (listViewFile.Items.Count + 1).ToString();
                listViewFile.Items.Add(item);
                listViewFile.Columns[0].Width = (int)(listViewFile.Width * 1.0 / 100.0 * 20);
                listViewFile.Columns[1].Width = (int)(listViewFile.Width * 1.0 / 100.0 * 60);
                listViewFile.Columns[2].Width = (int)(listViewFile.Width * 1.0 / 100.0 * 20);
            }
        }

        /// <summary>
        /// Removes the selected file or, when none is selected, the last one, from both the list
        /// and the rows at the same index. The rows are then rebuilt so numbering restarts at 1,
        /// and the list is saved. An empty list removes nothing but is still saved.
        /// </summary>
        private void buttonDel_Click(object sender, EventArgs e)
        {
            int index = -1;
            for (int i = 0; i < listViewFile.Items.Count; i++)
            {
                if (listViewFile.Items[i].Selected)
                {
                    index = i;
                    break;
                }
            }

            if(index == -1 && listViewFile.Items.Count > 0)
            {
                index = listViewFile.Items.Count - 1;
            }

            if (index >= 0)
            {
                listOtaFile.RemoveAt(index);
                listViewFile.Items.RemoveAt(index);
                AddFileInfoToUiListView();
            }
            OperateXML.AddMultiFileInfo(listOtaFile);
        }

        /// <summary>
        /// Reloads the list from the OTA_FILE folder, dropping the current entries; the result is
        /// not saved.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            openPathFiles();
        }

        /// <summary>
        /// Starts a download only when both characteristics exist, both device versions are
        /// non-zero, the file's app version is strictly greater than the device's, and ROM version
        /// and uid match. With device app 0x0102 and ROM 0x0001, a file with app 0x0103, ROM 0x0001
        /// and the same uid passes, while app 0x0102 is rejected. A file row must also be selected.
        /// </summary>
        private void buttonPartialOTA_Click(object sender, EventArgs e)
        {
            if (bluetooth.CurrentWriteCharacteristic == null
                || bluetooth.CurrentNotifyCharacteristic == null)
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, "No Support OTA Function!", null);
                return;
            }

            // Returns without logging when no version reply has arrived yet.
            if (CurrentDevAppVersion == 0 || CurrentDevRomVersion == 0)
                return;

            if (CurrentFileAppVersion <= CurrentDevAppVersion || CurrentFileRomVersion != CurrentDevRomVersion || CurrentFileUid != CurrentDevUid)
            {
                BleCore_MessAgeChanged(MsgType.NotifyTxt, "The Vesion of file is error!", null);
                return;
            }

            int index = 0;
            ListView.SelectedIndexCollection indexes = listViewFile.SelectedIndices;
            if (indexes.Count > 0)
            {
                index = indexes[0];
            }
            else
                return;

            // The header is the file's first 16 bytes sent through Write2; addOTAFileInfo drops
            // shorter files, so the copy always has 16 bytes. The 10 ms sleep runs on the UI
            // thread before the frames start.
            ret_sendHead = false;
            OTAFileInfo file = FormConnection.listOtaFile[index];
            currentDownloadFile = file.FileName;
            byte[] buf = new byte[16];
            Array.Copy(file.data, 0, buf, 0, 16);
            bluetooth.Write2(buf);
            Thread.Sleep(10);
            // DownLoadOTAFile returns to this handler at its first await, so the click finishes
            // while frames are still being sent.
            DownLoadOTAFile(file.data);
        }

        /// <summary>
        /// Sends the whole file, including the 16 header bytes, in frames of a 2-byte little-endian
        /// frame number followed by up to 16 data bytes. A 40-byte file becomes frames 0, 1 and 2,
        /// of 18, 18 and 10 bytes, the last carrying bytes 32 to 39. Only the low 16 bits of the
        /// number are sent, so numbers repeat after 65536 frames, which is 1 MiB of data.
        /// </summary>
        async private void DownLoadOTAFile(byte[] data)
        {
            ShowProgressBar();

            int count = 16;
            int len = count;
            int progressValue = 0;
            uint index = 0;
            for (int tmpLen = 0; tmpLen < data.Length; tmpLen += count)
            {
                if (tmpLen + count > data.Length)
                {
                    len = data.Length - tmpLen;
                }

                byte[] TempDat = new byte[len + 2];
                TempDat[0] = (byte)(index & 0xFF);
                TempDat[1] = (byte)((index >> 8) & 0xFF);
                Array.Copy(data, tmpLen, TempDat, 2, len);
                // Each frame waits for its write; a false result logs the failure, closes the bar
                // and returns before the poll timer starts.
                var ret = await bluetooth.Write(TempDat);
                if (!ret)
                {
                    BleCore_MessAgeChanged(MsgType.BLEData, currentDownloadFile + " downloaded failure!\r\n", null);
                    frm_Progress.CloseBar();
                    return;
                }
                // Progress counts the bytes before this frame: for 40 bytes it shows 0, 40 and 80,
                // and the bar is closed without reaching 100.
                progressValue = (int)(100.0 * (tmpLen * 1.0 / data.Length));
                frm_Progress.SetProgress(100, progressValue);
                // Spins for 15 ms on the calling thread between frames.
                delayMs(15);
                index++;
            }
            frm_Progress.CloseBar();
            // Five polls begin after the last frame; a result notification or the countdown ends
            // them.
            timer_download.Enabled = true;
            downloadFinishTimerCount = 5;
        }

        private delegate void dShowForm();
        /// <summary>
        /// Starts a thread that calls ShowForm, which posts the dialog back to the UI thread,
        /// resets the bar's values and waits 10 ms.
        /// </summary>
        private void ShowProgressBar()
        {
            Thread th = new Thread(ShowForm);//创建一个线程
            th.Start();//此线程用来显示进度条窗口体
            frm_Progress.SetAllProgress();             //将所有的进度信息初始为
            Thread.Sleep(10);                                  //让线程进行一个适当的操作
        }

        /// <summary>
        /// When called from the helper thread, InvokeRequired is true, so the call is posted to the
        /// UI thread and ShowDialog runs there once the current handler yields. The dialog is modal
        /// to this form until CloseBar.
        /// </summary>
        private void ShowForm()
        {
            if (this.InvokeRequired)//判断ShowForm()方法中是否需要Invoke()方法
            {
                this.BeginInvoke(new dShowForm(ShowForm));
                return;
            }
            this.frm_Progress.ShowDialog(this);//在当前绘画上显示窗体
        }

        /// <summary>
        /// Fills the device labels from the wrapper's CurrentDevice, showing "Connected" only for
        /// that exact status.
        /// </summary>
        private void displayDeviceInfo()
        {
            labelDevName.Text = bluetooth.CurrentDevice.Name;

            var MacStr = Regex.Replace(bluetooth.CurrentDevice.BluetoothAddress.ToString("X12"), "(.{2})", "$1:").TrimEnd(':');
            labelDevAddr.Text = MacStr;
            labelState.Text = bluetooth.CurrentDevice.ConnectionStatus == BluetoothConnectionStatus.Connected?"Connected":"Disconnected";
        }

        private void findService()
        {

        }

        /// <summary>
        /// Shows the count, then stops the watcher on the tick where the count was already 0; the
        /// post-decrement leaves it at -1.
        /// </summary>
        private void timer_scan_Tick(object sender, EventArgs e)
        {
            buttonScan.Text = "Stop(" + bleScanCount + ")";
            if (bleScanCount-- == 0)
            {
                bluetooth.StopBleDeviceWatcher();
                buttonScan.Text = "Scan";
                timer_scan.Enabled = false;
                search_start = false;
            }
        }

        /// <summary>
        /// Clearing the selection also raises this event; it then returns and the previous file
        /// values and labels stay as they were.
        /// </summary>
        private void listViewFile_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = 0;
            ListView.SelectedIndexCollection indexes = listViewFile.SelectedIndices;
            if (indexes.Count > 0)
            {
                index = indexes[0];
            }
            else
                return;

            // These values feed the version check in buttonPartialOTA_Click.
            OTAFileInfo file = FormConnection.listOtaFile[index];
            CurrentFileAppVersion = file.AppVersion;
            CurrentFileRomVersion = file.RomVersion;
            CurrentFileUid = file.uid;
            labelFileVer.Text = "0x" + file.AppVersion.ToString("X");        //app version
            labelFileRomVer.Text = "0x" + file.RomVersion.ToString("X");       //rom version
        }

        /// <summary>
        /// Disposes the wrapper and resets the UI but keeps the device rows, so Connect can be used
        /// again without a new scan.
        /// </summary>
        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            bluetooth.Dispose();
            enableAllButton(false);
            buttonConnect.Enabled = true;
            BleCore_MessAgeChanged(MsgType.NotifyTxt, "Disconnect the device.", null);
        }

        /// <summary>
        /// True enables the four buttons and nothing else; false disables them and resets the five
        /// device labels to "--". The file version labels are never touched.
        /// </summary>
        private void enableAllButton(bool enable)
        {
            if (enable)
            {
                buttonConnect.Enabled = true;
                buttonDisconnect.Enabled = true;
                buttonOTA.Enabled = true;
                buttonPartialOTA.Enabled = true;
                return;
            }
            buttonConnect.Enabled = false;
            buttonDisconnect.Enabled = false;
            buttonOTA.Enabled = false;
            buttonPartialOTA.Enabled = false;
            labelDevName.Text = "--";
            labelDevAddr.Text = "--";
            labelState.Text = "--";
            labelDevVer.Text = "--";
            labelDevRomVer.Text = "--";
        }

        /// <summary>
        /// Affects only Partial OTA and the device version labels, so connection details stay on
        /// screen.
        /// </summary>
        private void enableDownloadButton(bool enable)
        {
            if (enable)
            {
                buttonPartialOTA.Enabled = true;
                return;
            }
            buttonPartialOTA.Enabled = false;
            labelDevVer.Text = "--";
            labelDevRomVer.Text = "--";
        }

        /// <summary>
        /// Each 1000 ms tick sends the A5 5A poll while the count is non-zero. From 5, ticks one to
        /// five poll and the sixth stops the timer and reports 0, which means no result.
        /// </summary>
        private void timer_download_Tick(object sender, EventArgs e)
        {
            if (downloadFinishTimerCount-- != 0)
            {
                byte[] txData = new byte[2];
                txData[0] = 0xA5;
                txData[1] = 0x5A;
                bluetooth.Write2(txData);
            }
            else
            {
                timer_download.Enabled = false;
                displayDownloadResult(0);
            }
        }

        /// <summary>
        /// Logs the text for the code, with any unknown code logged as no result, then always sends
        /// the 5A A5 frame, whatever the outcome.
        /// </summary>
        private void displayDownloadResult(int ret_download)
        {
            switch (ret_download)
            {
                case 0xFFF0:
                    BleCore_MessAgeChanged(MsgType.BLEData, currentDownloadFile + " downloaded successfully!\r\n", null);
                    break;
                case 0xFFF1:
                    BleCore_MessAgeChanged(MsgType.BLEData, currentDownloadFile + " downloaded failure!\r\n", null);
                    break;
                case 0xFFF2:
                    BleCore_MessAgeChanged(MsgType.BLEData, currentDownloadFile + " downloaded timeout, please reset MCU and BLE!\r\n", null);
                    break;
                default:
                    BleCore_MessAgeChanged(MsgType.BLEData, currentDownloadFile + " downloaded failure, No results is returned!\r\n", null);
                    break;
            }
            byte[] txData = new byte[2];
            txData[0] = 0x5A;
            txData[1] = 0xA5;
            bluetooth.Write2(txData);
        }
        /// <summary>
        /// Busy-waits on the calling thread until the Stopwatch passes the requested time and
        /// returns the elapsed milliseconds. In DownLoadOTAFile this runs on the UI thread between
        /// writes.
        /// </summary>
        public static double delayMs(double time)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (stopwatch.Elapsed.TotalMilliseconds < time)
            {//当值大于所设的时间二退出
                //doing nothing; 
            }
            stopwatch.Stop();
            return stopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Asks for the version again; its reply re-enables Partial OTA and refreshes the device
        /// version labels.
        /// </summary>
        private void buttonOTA_Click(object sender, EventArgs e)
        {
            getVersionCmd();
        }

        /// <summary>
        /// With no saved paths the current list is left as is. Otherwise the list is cleared and
        /// every path whose uppercased name ends in HEX, BIN, S19 or SREC is loaded; "app.bin"
        /// gives "BIN" and is loaded. A name of fewer than three characters makes Substring throw;
        /// that path is logged and the loop continues.
        /// </summary>
        public void OpenMultiFileForLoad()
        {
            List<string> litLoadFilePath = new List<string>();
            OperateXML.GetMultiFileInfo(ref litLoadFilePath);
            if (litLoadFilePath.Count == 0)
            {
                return;
            }
            listOtaFile.Clear();
            for (int i = 0; i < litLoadFilePath.Count; i++)
            {
                try
                {
                    string tempPath = litLoadFilePath[i];
                    string tmpFileName = tempPath.Substring(tempPath.LastIndexOf(Path.DirectorySeparatorChar)).Substring(1);
                    string FileType = tmpFileName.ToUpper();
                    if (FileType.Substring(FileType.Length - 3, 3) == "HEX" ||
                        FileType.Substring(FileType.Length - 3, 3) == "BIN" ||
                        FileType.Substring(FileType.Length - 3, 3) == "S19" ||
                        FileType.Substring(FileType.Length - 4, 4) == "SREC")
                    {
                        FileInfo file = new FileInfo(tempPath);
                        addOTAFileInfo(file);
                    }
                }
                catch (Exception ex)
                {
                    BleCore_MessAgeChanged(MsgType.NotifyTxt, ex.ToString(), null);
                }
            }
            AddFileInfoToUiListView();
        }

        /// <summary>
        /// Resets every row to black text, a white background and a regular font, then colours the
        /// selected row sky blue.
        /// </summary>
        private void listViewDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            listViewDevice.FullRowSelect = true; //单击后被选择 
            if (listViewDevice.SelectedItems.Count == 1)
            {
                //第一列字体变色
                listViewDevice.SelectedItems[0].SubItems[0].ForeColor = Color.Blue;

                foreach (ListViewItem item in listViewDevice.Items)
                {
                    item.ForeColor = Color.Black;
                }
                //点击整行被选中颜色变化
                foreach (ListViewItem item in listViewDevice.Items)
                {
                    item.BackColor = Color.White;
                    Font newfont = new System.Drawing.Font(Control.DefaultFont, FontStyle.Regular);
                    item.Font = newfont;
                }
                listViewDevice.SelectedItems[0].BackColor = Color.SkyBlue;
            }
        }

        /// <summary>
        /// Clears the log from its context menu under the same mutex that RunAsync writers take,
        /// unbinding any data source first.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            mutex_listBoxMessage.WaitOne();
            if (listBoxMessage.Items.Count > 0)
            {
                listBoxMessage.DataSource = null;
                listBoxMessage.Items.Clear();
            }
            mutex_listBoxMessage.ReleaseMutex();
        }
    }
}
