// Stand-in: the Bluetooth radio and the OTA target boards that the WinRT stand-in of this folder
// serves. They come from BluetoothDevices.txt beside the program; this is not part of the real API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Devices
{
    public class SimulatedBoard
    {
        public static readonly Guid OtaService = new Guid("f000ffc0-0451-4000-b000-000000000000");
        public static readonly Guid ImageCharacteristic = new Guid("f000ffc1-0451-4000-b000-000000000000");
        public static readonly Guid CommandCharacteristic = new Guid("f000ffc2-0451-4000-b000-000000000000");
        public static readonly Guid GenericAccess = new Guid("00001800-0000-1000-8000-00805f9b34fb");

        public const string RadioId = "Radio#0";
        public static string RadioName { get; private set; }
        public static readonly List<SimulatedBoard> Boards = new List<SimulatedBoard>();

        public string Name { get; private set; }
        public ulong Address { get; private set; }
        public string Id => "BluetoothLE#" + Address.ToString("x12");
        public uint AppVersion { get; private set; }
        public uint RomVersion { get; private set; }
        public uint Uid { get; private set; }
        public bool Connected { get; private set; }
        public event Action StatusChanged;

        byte[] header;
        bool headerAccepted;
        bool blocksInOrder;
        int nextBlock;
        readonly List<byte> image = new List<byte>();

        static SimulatedBoard()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BluetoothDevices.txt");
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => !l.StartsWith("#")))
            {
                if (line.StartsWith("radio="))
                    RadioName = line.Substring(6);
                else if (line.StartsWith("board="))
                {
                    string[] f = line.Substring(6).Split(',');
                    Boards.Add(new SimulatedBoard
                    {
                        Name = f[0],
                        Address = Convert.ToUInt64(f[1], 16),
                        AppVersion = Convert.ToUInt32(f[2], 16),
                        RomVersion = Convert.ToUInt32(f[3], 16),
                        Uid = Convert.ToUInt32(f[4], 16)
                    });
                }
            }
        }

        /// <summary>The boards are in range only while there is a radio.</summary>
        public static IEnumerable<SimulatedBoard> InRange => RadioName == null ? Enumerable.Empty<SimulatedBoard>() : Boards;

        public static SimulatedBoard FromId(string id) => InRange.FirstOrDefault(b => b.Id == id);

        /// <summary>Completes on a pool thread a moment later, as an answer over the air does.</summary>
        public static async Task<T> Later<T>(Func<T> answer)
        {
            await Task.Delay(1).ConfigureAwait(false);
            return answer();
        }

        public IEnumerable<Guid> Services => new[] { GenericAccess, OtaService };

        public IEnumerable<Guid> Characteristics(Guid service) =>
            service == OtaService ? new[] { ImageCharacteristic, CommandCharacteristic } : new Guid[0];

        public void SetConnected(bool connected)
        {
            if (Connected == connected)
                return;
            Connected = connected;
            StatusChanged?.Invoke();
        }

        /// <summary>
        /// Takes a write to one of the OTA characteristics and returns the notification it answers
        /// with, or null.
        /// </summary>
        public byte[] Write(Guid characteristic, byte[] data)
        {
            lock (image)
            {
                if (characteristic == ImageCharacteristic)
                {
                    blocksInOrder &= (data[0] | (data[1] << 8)) == (nextBlock & 0xFFFF);
                    nextBlock++;
                    image.AddRange(data.Skip(2));
                    return null;
                }
                if (data.Length == 1 && data[0] == 0x00)
                    return new byte[] { (byte)AppVersion, (byte)(AppVersion >> 8), 0, 0,
                        (byte)Uid, (byte)(Uid >> 8), (byte)(Uid >> 16), (byte)(Uid >> 24),
                        (byte)RomVersion, (byte)(RomVersion >> 8) };
                if (data.Length == 16)
                {
                    header = data;
                    image.Clear();
                    nextBlock = 0;
                    blocksInOrder = true;
                    headerAccepted = HeaderApp(data) > AppVersion
                        && (uint)(data[14] | (data[15] << 8)) == RomVersion
                        && BitConverter.ToUInt32(data, 8) == Uid;
                    return headerAccepted ? new byte[] { 0x00, 0x00 } : null;
                }
                if (data.Length == 2 && data[0] == 0xA5 && data[1] == 0x5A)
                {
                    bool good = headerAccepted && blocksInOrder && image.Take(16).SequenceEqual(header);
                    if (good)
                        AppVersion = HeaderApp(header);
                    return new byte[] { (byte)(good ? 0xF0 : 0xF1), 0xFF };
                }
                if (data.Length == 2 && data[0] == 0x5A && data[1] == 0xA5)
                {
                    header = null;
                    headerAccepted = false;
                    image.Clear();
                }
                return null;
            }
        }

        static uint HeaderApp(byte[] data) => (uint)(data[4] | (data[5] << 8));
    }
}
