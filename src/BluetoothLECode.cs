/*
 * Holds one Bluetooth LE link at a time and reports everything through events.
 * StartBleDeviceWatcher scans and raises DeviceWatcher_AddedChanged once per device id until
 * ClearDeviceList runs. SelectDeviceFromIdAsync first drops any earlier link through Dispose. It
 * then opens the device, finds the service by its GUID and turns on notifications of the write and
 * then the notify characteristic. GotNotifyCharacteristic fires only when both succeed; until then
 * Write and Write2 return false. Progress and failures go out as text through ValueChanged, and
 * incoming notifications as byte arrays through NotifyValueChanged and WNotifyValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;

namespace BLEOTATool
{
    public enum MsgType
    {
        /// <summary>
        /// The kind of every message raised in this class: a status line with null bytes.
        /// </summary>
        NotifyTxt,
        BLEData
    }

    /// <summary>
    /// The link to one Bluetooth LE board: the scan, the connection, the OTA service with its
    /// write and notify characteristics, and their notifications.
    /// </summary>
    public class BluetoothLECode : IDisposable
    {
        /// <summary>
        /// Carries a kind, a text and bytes; each raise in this class passes NotifyTxt, a status
        /// line and null.
        /// </summary>
        public event Action<MsgType, string, byte[]> ValueChanged;
        /// <summary>
        /// Raised with the payload of each notification from the notify characteristic.
        /// </summary>
        public event Action<byte[]> NotifyValueChanged;
        /// <summary>
        /// Raised with the payload of each notification from the write characteristic, which is
        /// subscribed to as well.
        /// </summary>
        public event Action<byte[]> WNotifyValueChanged;
        /// <summary>
        /// Raised with the device id and the opened device, at most once per id until
        /// ClearDeviceList empties the list.
        /// </summary>
        public event Action<string, BluetoothLEDevice> DeviceWatcher_AddedChanged;
        public event Action<BluetoothLEDevice> ConnectionChanged;
        /// <summary>
        /// Raised only when both characteristics were found and their notifications turned on.
        /// </summary>
        public event Action GotNotifyCharacteristic;

        /// <summary>
        /// Set once the device opens. The two characteristics stay null when their lookup fails,
        /// and all three go back to null in Dispose.
        /// </summary>
        public BluetoothLEDevice CurrentDevice { get; private set; }
        public GattCharacteristic CurrentWriteCharacteristic { get; private set; }
        public GattCharacteristic CurrentNotifyCharacteristic { get; private set; }

        readonly Guid ServiceGuid;
        readonly Guid WriteCharacteristicGuid;
        readonly Guid NotifyCharacteristicGuid;
        /// <summary>
        /// The first service that matches ServiceGuid; Dispose releases it.
        /// </summary>
        GattDeviceService CurrentService;
        DeviceWatcher deviceWatcher;
        // Ids of the devices reported by this scan, so each is reported once.
        readonly List<string> DeviceList = new List<string>();

        /// <summary>
        /// new Guid throws FormatException for a string that is not a GUID, so a bad UUID fails
        /// here rather than at connect.
        /// </summary>
        public BluetoothLECode(string serviceUuid, string writeCharacteristicUuid, string notifyCharacteristicUuid)
        {
            ServiceGuid = new Guid(serviceUuid);
            WriteCharacteristicGuid = new Guid(writeCharacteristicUuid);
            NotifyCharacteristicGuid = new Guid(notifyCharacteristicUuid);
        }

        public void StartBleDeviceWatcher()
        {
            // Each call builds a new watcher that reports only devices matching the Bluetooth LE
            // selector.
            deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelector());
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Start();
        }

        public void StopBleDeviceWatcher()
        {
            // Returns at once when no scan runs, so a second Stop does nothing.
            if (deviceWatcher == null)
                return;
            // Taking the handler off before Stop keeps later reports from reaching
            // DeviceWatcher_Added once the scan is over.
            deviceWatcher.Added -= DeviceWatcher_Added;
            deviceWatcher.Stop();
            deviceWatcher = null;
        }

        public void ClearDeviceList()
        {
            // Uses the same lock as DeviceWatcher_Added, which runs on the watcher's threads.
            // After clearing, the next scan reports the same devices again.
            lock (DeviceList)
                DeviceList.Clear();
        }

        /// <summary>
        /// The check and the add sit under one lock, so two overlapping reports of one id give one
        /// event. The id is recorded before FromIdAsync, so a device that fails to open is not
        /// tried again until ClearDeviceList.
        /// </summary>
        private async void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            lock (DeviceList)
            {
                if (DeviceList.Contains(args.Id))
                    return;
                DeviceList.Add(args.Id);
            }
            BluetoothLEDevice device = await BluetoothLEDevice.FromIdAsync(args.Id);
            if (device != null)
                DeviceWatcher_AddedChanged?.Invoke(device.DeviceId, device);
        }

        public async Task SelectDeviceFromIdAsync(string id)
        {
            // Drops the earlier link first, so handlers of the previous device and characteristics
            // no longer fire.
            Dispose();
            BluetoothLEDevice device = await BluetoothLEDevice.FromIdAsync(id);
            if (device == null)
            {
                ValueChanged?.Invoke(MsgType.NotifyTxt, "Can not open the device " + id + ".", null);
                return;
            }
            // Kept before the service lookup, so a later failure still leaves the device for
            // Dispose to release.
            CurrentDevice = device;
            CurrentDevice.ConnectionStatusChanged += CurrentDevice_ConnectionStatusChanged;
            ValueChanged?.Invoke(MsgType.NotifyTxt, "Connecting to " + device.Name + "...", null);

            // Asking for the services brings the link up. A status other than Success, or an empty
            // list, ends the connect with the device still held.
            GattDeviceServicesResult result = await device.GetGattServicesForUuidAsync(ServiceGuid);
            if (result.Status != GattCommunicationStatus.Success || result.Services.Count == 0)
            {
                ValueChanged?.Invoke(MsgType.NotifyTxt, "No service " + ServiceGuid + " found: " + result.Status + ".", null);
                return;
            }
            // Only the first matching service is used.
            CurrentService = result.Services[0];
            ValueChanged?.Invoke(MsgType.NotifyTxt, "Service " + ServiceGuid + " found.", null);

            // The notify lookup runs even when the write lookup failed, so both failures are
            // logged; either result being null keeps GotNotifyCharacteristic silent.
            CurrentWriteCharacteristic = await GetNotifyingCharacteristic(WriteCharacteristicGuid, WriteCharacteristic_ValueChanged);
            CurrentNotifyCharacteristic = await GetNotifyingCharacteristic(NotifyCharacteristicGuid, NotifyCharacteristic_ValueChanged);
            if (CurrentWriteCharacteristic != null && CurrentNotifyCharacteristic != null)
                GotNotifyCharacteristic?.Invoke();
        }

        /// <summary>
        /// Finds the characteristic in the current service and turns its notifications on.
        /// </summary>
        private async Task<GattCharacteristic> GetNotifyingCharacteristic(Guid uuid, TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> handler)
        {
            // Needs CurrentService, which SelectDeviceFromIdAsync sets before calling here.
            GattCharacteristicsResult result = await CurrentService.GetCharacteristicsForUuidAsync(uuid);
            if (result.Status != GattCommunicationStatus.Success || result.Characteristics.Count == 0)
            {
                ValueChanged?.Invoke(MsgType.NotifyTxt, "No characteristic " + uuid + " found: " + result.Status + ".", null);
                return null;
            }
            GattCharacteristic characteristic = result.Characteristics[0];
            // The handler goes on before notifications are turned on, so a value sent right after
            // the descriptor write is not missed. On failure it comes off again and null is
            // returned.
            characteristic.ValueChanged += handler;
            GattCommunicationStatus status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify);
            if (status != GattCommunicationStatus.Success)
            {
                characteristic.ValueChanged -= handler;
                ValueChanged?.Invoke(MsgType.NotifyTxt, "Can not turn on the notifications of " + uuid + ": " + status + ".", null);
                return null;
            }
            ValueChanged?.Invoke(MsgType.NotifyTxt, "Characteristic " + uuid + " found, notifications on.", null);
            return characteristic;
        }

        private void CurrentDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Logs the device name followed by its new state, Connected or Disconnected.
            ValueChanged?.Invoke(MsgType.NotifyTxt, sender.Name + " " + sender.ConnectionStatus + ".", null);
            ConnectionChanged?.Invoke(sender);
        }

        private void NotifyCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Copies the buffer into a new array, so each notification hands out its own bytes.
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out byte[] data);
            NotifyValueChanged?.Invoke(data);
        }

        private void WriteCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out byte[] data);
            WNotifyValueChanged?.Invoke(data);
        }

        /// <summary>
        /// Writes to the write characteristic; true when the write succeeded.
        /// </summary>
        public Task<bool> Write(byte[] data)
        {
            // Sends through the characteristic found for the write UUID.
            return Write(CurrentWriteCharacteristic, data);
        }

        /// <summary>
        /// Writes to the notify characteristic.
        /// </summary>
        public Task<bool> Write2(byte[] data)
        {
            return Write(CurrentNotifyCharacteristic, data);
        }

        private async Task<bool> Write(GattCharacteristic characteristic, byte[] data)
        {
            // A missing characteristic, from no link or a failed lookup, gives false with no log
            // line.
            if (characteristic == null)
                return false;
            GattCommunicationStatus status = await characteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(data));
            if (status != GattCommunicationStatus.Success)
                ValueChanged?.Invoke(MsgType.NotifyTxt, "Write failed: " + status + ".", null);
            // Only Success counts; any other status was already logged just above.
            return status == GattCommunicationStatus.Success;
        }

        /// <summary>
        /// Drops the link, if there is one.
        /// </summary>
        public void Dispose()
        {
            // Handlers come off first, so nothing reaches this object from a link that is being
            // closed.
            if (CurrentWriteCharacteristic != null)
                CurrentWriteCharacteristic.ValueChanged -= WriteCharacteristic_ValueChanged;
            if (CurrentNotifyCharacteristic != null)
                CurrentNotifyCharacteristic.ValueChanged -= NotifyCharacteristic_ValueChanged;
            CurrentService?.Dispose();
            if (CurrentDevice != null)
            {
                CurrentDevice.ConnectionStatusChanged -= CurrentDevice_ConnectionStatusChanged;
                CurrentDevice.Dispose();
            }
            // Clearing every reference makes later Write calls return false and a second Dispose
            // do nothing.
            CurrentService = null;
            CurrentDevice = null;
            CurrentWriteCharacteristic = null;
            CurrentNotifyCharacteristic = null;
        }
    }
}
