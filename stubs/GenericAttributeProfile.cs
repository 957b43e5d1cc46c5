// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile: the GATT services and
// characteristics of the boards of SimulatedBoard. Writes reach the board in the order they are
// made; its answers come back as notifications after the write. Not the real API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// Only two values in this stub; Windows also has ProtocolError and AccessDenied.
    /// </summary>
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable
    }

    /// <summary>
    /// Only Notify in this stub; Windows also has None and Indicate, and None turns notifications
    /// off.
    /// </summary>
    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify
    }

    public static class GattServiceUuids
    {
        public static Guid GenericAccess => SimulatedBoard.GenericAccess;
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; private set; }
        public IReadOnlyList<GattDeviceService> Services { get; private set; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; private set; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; private set; }
    }

    public class GattDeviceService : IDisposable
    {
        readonly SimulatedBoard board;

        internal GattDeviceService(SimulatedBoard board, Guid uuid)
        {
            this.board = board;
            Uuid = uuid;
        }

        public Guid Uuid { get; private set; }

        public static string GetDeviceSelectorFromUuid(Guid serviceUuid) => "GattService:" + serviceUuid;

        public static Task<GattDeviceService> FromIdAsync(string deviceId) =>
            SimulatedBoard.Later(() =>
            {
                SimulatedBoard board = SimulatedBoard.InRange.FirstOrDefault(b => deviceId.StartsWith(b.Id + "#"));
                return board == null ? null : new GattDeviceService(board, new Guid(deviceId.Substring(board.Id.Length + 1)));
            });

        /// <summary>
        /// Reports Success in this stub whether or not the board is connected, where Windows can
        /// report Unreachable.
        /// </summary>
        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid) =>
            SimulatedBoard.Later(() => new GattCharacteristicsResult(GattCommunicationStatus.Success,
                board.Characteristics(Uuid).Where(c => c == characteristicUuid).Select(c => new GattCharacteristic(board, c)).ToList()));

        /// <summary>The link belongs to the BluetoothLEDevice, which drops it when disposed.</summary>
        public void Dispose()
        {
        }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(byte[] value)
        {
            CharacteristicValue = CryptographicBuffer.CreateFromByteArray(value);
        }

        public IBuffer CharacteristicValue { get; private set; }
    }

    public class GattCharacteristic
    {
        readonly SimulatedBoard board;
        readonly Guid uuid;
        bool notify;
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal GattCharacteristic(SimulatedBoard board, Guid uuid)
        {
            this.board = board;
            this.uuid = uuid;
        }

        GattCommunicationStatus Status => board.Connected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) =>
            SimulatedBoard.Later(() =>
            {
                notify = board.Connected && clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify;
                return Status;
            });

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            GattCommunicationStatus status = Status;
            CryptographicBuffer.CopyToByteArray(value, out byte[] data);
            byte[] answer = status == GattCommunicationStatus.Success ? board.Write(uuid, data) : null;
            Task<GattCommunicationStatus> write = SimulatedBoard.Later(() => status);
            if (answer != null && notify)
                write.ContinueWith(_ => SimulatedBoard.Later(() =>
                {
                    ValueChanged?.Invoke(this, new GattValueChangedEventArgs(answer));
                    return answer;
                }));
            return write;
        }
    }
}
