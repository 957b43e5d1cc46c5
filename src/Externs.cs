/*
 * Lists the names of all devices the system enumeration reports, blocking the calling thread until
 * FindAllAsync completes.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;

namespace BLEOTATool
{
    public static class Externs
    {
        /// <summary>
        /// 获取系统设备名称
        /// </summary>
        public static List<string> DiviceName()
        {
            DeviceInformationCollection devices = DeviceInformation.FindAllAsync().GetAwaiter().GetResult();
            return devices.Select(d => d.Name).ToList();
        }
    }
}
