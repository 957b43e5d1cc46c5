using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BLEOTATool
{
    /// <summary>
    /// Saves the paths of the file list to an XML file beside the program and reads them back.
    /// </summary>
    public static class OperateXML
    {
        static readonly string XmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OTAFileList.xml");

        public static void AddMultiFileInfo(List<OTAFileInfo> files)
        {
            new XElement("Files", files.Select(f => new XElement("File", f.FilePath))).Save(XmlPath);
        }

        /// <summary>
        /// Leaves the list empty when nothing was saved yet.
        /// </summary>
        public static void GetMultiFileInfo(ref List<string> paths)
        {
            if (!File.Exists(XmlPath))
                return;
            paths.AddRange(XElement.Load(XmlPath).Elements("File").Select(e => e.Value));
        }
    }
}
