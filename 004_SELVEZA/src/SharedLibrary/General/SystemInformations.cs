/*
 * Reads identifying values from the local machine through WMI: a volume serial, the first
 * IP-enabled adapter's MAC address, the first processor ID, total installed memory, a dump of
 * operating system properties, baseboard serials, and disk drive details. Every method is static
 * and independent, so there is no shared state and no required call order. The text-building
 * methods append to a string inside a loop over a WMI collection, so an empty collection leaves
 * only their fixed text.
 */
#region Using

using System;
using System.IO;
using System.Management;

#endregion

namespace SELVEZA.SharedLibrary.General
{
	/// <summary>
	/// Reads hardware and operating system information through WMI.
	/// </summary>
	public static class SystemInformations
    {
        /// <summary>
        /// Takes a bare drive letter with no colon. When the letter is null or empty, the first
        /// fixed drive that DriveInfo reports is used instead.
        /// </summary>
        public static string GetVolumeSerial(string strDriveLetter)
        {
            if (string.IsNullOrEmpty(strDriveLetter))
                foreach (DriveInfo d in DriveInfo.GetDrives())
                    if (d.DriveType == DriveType.Fixed)
                    {
                        // Turns a name like "C:\" into "C", because the WMI path below adds its
                        // own colon.
                        strDriveLetter = d.Name.Replace(@":\", "");
                        break;
                    }
            string strSerialNo;
            ManagementObject disk;
            try
            {
                // The object path selects the Win32_LogicalDisk instance whose DeviceID is the
                // letter plus a colon, e.g. "C" becomes deviceid="C:".
                disk = new ManagementObject(
                    "win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
                // Get binds the object and loads its properties, so an unknown drive fails here
                // and is caught below.
                disk.Get();
                if (disk["VolumeSerialNumber"] != null)
                    strSerialNo = (disk["VolumeSerialNumber"].ToString());
                else
                    return "";
            }
            catch
            {
                // Any failure returns an empty string, the same result as a drive with no serial,
                // so callers cannot tell the two apart.
                return "";
            }
            return strSerialNo;
        }

        public static string GetMACAddress()
        {
            //create the manager class
            ManagementClass manager = new ManagementClass("Win32_NetworkAdapterConfiguration");

            //get information about the network adapter
            ManagementObjectCollection moc = manager.GetInstances();

            string address = string.Empty;
            foreach (ManagementObject mo in moc)
            {
                // Once an address is found, later adapters are skipped but still disposed on the
                // next line.
                if (address == string.Empty) // only return MAC Address from first card
                    if ((bool)mo["IPEnabled"] == true)
                        address = mo["MacAddress"].ToString();
                mo.Dispose();
            }
            // Colons are removed, so "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF"; an empty result
            // means no IP-enabled adapter was found.
            address = address.Replace(":", "");
            return address;
        }

        /// <summary>
        /// Returns the ProcessorId of the first processor enumerated; on a machine with several
        /// processors only that first one counts.
        /// </summary>
        public static string GetCPUId()
        {
            string cpuInfo = string.Empty;

            //create the manager class
            ManagementClass manager = new ManagementClass("Win32_Processor");

            //get information about the processors
            ManagementObjectCollection moc = manager.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == string.Empty)
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
            }
            return cpuInfo;
        }

        /// <summary>
        /// Sums the Capacity in bytes of every Win32_PhysicalMemory module, e.g. two 8 GiB modules
        /// give 17179869184 bytes, 16777216 KiloBytes, 16384 MegaBytes and 16 GigaBytes.
        /// </summary>
        public static string PhysicalMemory()
        {
            string mem = string.Empty;
            double memSize = 0;

            ObjectQuery query = new ObjectQuery("select * from Win32_PhysicalMemory");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();

            foreach (ManagementObject mo in moc)
                memSize = memSize + Convert.ToDouble(mo.GetPropertyValue("Capacity"));

            // The divisors are powers of 1024 (1024, 1024², 1024³), and the double values are
            // formatted with the current culture.
            mem = "Total Machine Memory = " + memSize.ToString() + " Bytes\n";
            mem = mem + "Total Machine Memory = " + (memSize / 1024).ToString() + " KiloBytes\n";
            mem = mem + "Total Machine Memory = " + (memSize / 1048576).ToString() + "    MegaBytes\n";
            mem = mem + "Total Machine Memory = " + (memSize / 1073741824).ToString() + " GigaBytes\n";

            return mem;
        }

        public static string OperatingSystemInfo()
        {
            string buffer = string.Empty;
            ManagementClass mClass = new ManagementClass("Win32_OperatingSystem");
            // Amended qualifiers such as Description are only retrieved when this option is set
            // before the properties are read.
            mClass.Options.UseAmendedQualifiers = true;

            PropertyDataCollection properties = mClass.Properties;
            // This label goes to the console and is not part of the returned text.
            Console.WriteLine("Property Name: ");

            foreach (PropertyData property in properties)
            {
                buffer += "---------------------------------------\r\n";
                buffer += property.Name + "\r\n";

                buffer += "Description: " + property.Qualifiers["Description"].Value + "\r\n";
                buffer += "\r\n";

                buffer += "Type: \r\n";
                buffer += property.Type + "\r\n";
                buffer += "\r\n";

                buffer += "Qualifiers: \r\n";
                foreach (QualifierData qualifier in property.Qualifiers)
                    buffer += qualifier.Name + "\r\n";
                buffer += "\r\n";

                // GetInstances runs again for each property, and each instance's value for that
                // property is appended.
                foreach (ManagementObject mObject in mClass.GetInstances())
                {
                    buffer += "Value: \r\n";
                    buffer += mObject.Properties[property.Name.ToString()].Value + "\r\n";
                    buffer += "\r\n";
                }
            }
            return buffer;
        }

        /// <summary>
        /// Baseboard is also known as motherboard or system board.
        /// Gets the serial numbers of the baseboards.
        /// </summary>
        public static string MotherBoardInfo()
        {
            // Produces one "Serial Number : ..." line per baseboard, each ending in "\n".
            string mybInfo = string.Empty;

            // define query
            ObjectQuery query = new ObjectQuery("select SerialNumber from Win32_BaseBoard");

            //create object searcher
            ManagementObjectSearcher searcher =
                            new ManagementObjectSearcher(query);

            //get a collection of wmi objects
            ManagementObjectCollection boards = searcher.Get();

            //enumerate the collection.
            foreach (ManagementObject board in boards)
            {
                mybInfo = mybInfo + "Serial Number : " + board["SerialNumber"].ToString() + "\n";
                
            }
            return mybInfo;
        }

        /// <summary>
        /// Runs two queries: first four fields for each Win32_DiskDrive, then the serial of each
        /// Win32_PhysicalMedia entry whose SerialNumber is not null.
        /// </summary>
        public static string DiskDriveInfo()
        {
            string buffer = string.Empty;
            ObjectQuery query = new ObjectQuery("select * from Win32_DiskDrive");

            //create object searcher
            ManagementObjectSearcher searcher =
                                            new ManagementObjectSearcher(query);

            //get collection of WMI objects
            ManagementObjectCollection drives = searcher.Get();

            foreach (ManagementObject drive in drives)
            {
                buffer = buffer + "DeviceID : " + drive["DeviceID"].ToString() + "\n";
                buffer = buffer + "Model : " + drive["Model"].ToString() + "\n";
                buffer = buffer + "InterfaceType : " + drive["InterfaceType"].ToString() + "\n";
                buffer = buffer + "PNPDeviceID : " + drive["PNPDeviceID"].ToString() + "\n";
            }

            // The first collection and searcher are disposed before the same variables are reused
            // for the second query.
            drives.Dispose();
            searcher.Dispose();

            //create object searcher
            searcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

            //get collection of WMI objects
            drives = searcher.Get();

            // The serial lines are appended after all drive blocks, not interleaved with the drive
            // they belong to.
            foreach (ManagementObject drive in drives)
                if (drive["SerialNumber"] != null)
                    buffer = buffer + "SerialNumber : " + drive["SerialNumber"].ToString() + "\n";
            drives.Dispose();
            searcher.Dispose();

            return buffer;
        }
    }
}
