// Stand-in for Windows.Devices.Enumeration: lists the radio and the boards of SimulatedBoard
// instead of the system's devices. Selectors are the stand-in's own strings. Not the real API.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Always true in this stub, unlike Windows, where it reflects whether the device is
        /// enabled.
        /// </summary>
        public bool IsEnabled => true;
        string selector;

        static IEnumerable<DeviceInformation> All()
        {
            if (SimulatedBoard.RadioName != null)
                yield return new DeviceInformation { Id = SimulatedBoard.RadioId, Name = SimulatedBoard.RadioName, selector = "Radio" };
            foreach (SimulatedBoard board in SimulatedBoard.InRange)
            {
                yield return new DeviceInformation { Id = board.Id, Name = board.Name, selector = BluetoothLEDevice.GetDeviceSelector() };
                foreach (var service in board.Services)
                    yield return new DeviceInformation { Id = board.Id + "#" + service, Name = board.Name, selector = GattDeviceService.GetDeviceSelectorFromUuid(service) };
            }
        }

        internal static List<DeviceInformation> Find(string aqsFilter) => All().Where(d => aqsFilter == null || d.selector == aqsFilter).ToList();

        public static Task<DeviceInformationCollection> FindAllAsync() => FindAllAsync(null);

        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter) =>
            SimulatedBoard.Later(() => new DeviceInformationCollection(Find(aqsFilter)));

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher(aqsFilter);
    }

    public class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> list) : base(list)
        {
        }
    }

    /// <summary>Reports each device in range once, one advertising interval after the other.</summary>
    public class DeviceWatcher
    {
        readonly string aqsFilter;
        volatile bool started;
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        internal DeviceWatcher(string aqsFilter)
        {
            this.aqsFilter = aqsFilter;
        }

        public void Start()
        {
            started = true;
            Task.Run(async () =>
            {
                foreach (DeviceInformation device in DeviceInformation.Find(aqsFilter))
                {
                    await Task.Delay(200);
                    if (!started)
                        return;
                    Added?.Invoke(this, device);
                }
            });
        }

        /// <summary>
        /// Only clears a flag in this stub; Windows also moves the watcher's Status on and raises
        /// its Stopped event.
        /// </summary>
        public void Stop()
        {
            started = false;
        }
    }
}
