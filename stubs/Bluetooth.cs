// Stand-in for Windows.Devices.Bluetooth: the radio and the boards of SimulatedBoard. The link to
// a board is up once a GATT service is asked for and down when the device is disposed.
// Not the real API.
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public class BluetoothAdapter
    {
        public string DeviceId { get; private set; }

        public static Task<BluetoothAdapter> GetDefaultAsync() =>
            SimulatedBoard.Later(() => SimulatedBoard.RadioName == null ? null : new BluetoothAdapter { DeviceId = SimulatedBoard.RadioId });
    }

    public class BluetoothLEDevice : IDisposable
    {
        readonly SimulatedBoard board;
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        BluetoothLEDevice(SimulatedBoard board)
        {
            this.board = board;
            board.StatusChanged += Board_StatusChanged;
        }

        public string Name => board.Name;
        public string DeviceId => board.Id;
        public ulong BluetoothAddress => board.Address;
        public BluetoothConnectionStatus ConnectionStatus =>
            board.Connected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        /// <summary>
        /// Gives a fixed short string in this stub, unlike Windows, which gives an AQS filter
        /// string.
        /// </summary>
        public static string GetDeviceSelector() => "BluetoothLE";

        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId) =>
            SimulatedBoard.Later(() =>
            {
                SimulatedBoard board = SimulatedBoard.FromId(deviceId);
                return board == null ? null : new BluetoothLEDevice(board);
            });

        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid) =>
            SimulatedBoard.Later(() =>
            {
                board.SetConnected(true);
                return new GattDeviceServicesResult(GattCommunicationStatus.Success,
                    board.Services.Where(s => s == serviceUuid).Select(s => new GattDeviceService(board, s)).ToList());
            });

        void Board_StatusChanged()
        {
            ConnectionStatusChanged?.Invoke(this, null);
        }

        public void Dispose()
        {
            board.SetConnected(false);
            board.StatusChanged -= Board_StatusChanged;
        }
    }
}
