using Windows.Devices.Bluetooth;

namespace BLEOTATool
{
    /// <summary>
    /// A device found by the scan, kept beside its row in the device list.
    /// </summary>
    public class BleDeviceInfo
    {
        public ulong Mac { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public BluetoothLEDevice DeviceInfo { get; set; }
    }
}
