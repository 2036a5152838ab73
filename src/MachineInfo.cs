/*
 * Identifies the current computer by reading the processor ID, disk serial and BIOS serial through
 * WMI, plus the machine name, and compares identities by the three hardware values alone.
 * CurrentMachine runs one WMI query per value, and a value is null when its query fails or finds
 * no such property. GetMachineInfoOrFailString returns the hardware string when at least one value
 * is present. Otherwise it returns a GUID stored in a file under the common application data
 * folder, writing the file on first use so later calls get the same text.
 */
using System;
using System.IO;
using System.Management;

namespace AT.Helpers
{
    /// <summary>
    /// Identification for the current computer
    /// </summary>
    /// <example>
    /// var info = MachineInfo.CurrentMachine();
    /// info.CPUId;
    /// info.BiosSerialNumber;
    /// info.HardDriveSerialNumber;
    /// info.MachineName;
    /// </example>
    public class MachineInfo
    {
        /// <summary>
        /// MachineName is filled in but plays no part in IsValid, ToString, equality or hashing.
        /// </summary>
        public string CPUId, HardDriveSerialNumber, BiosSerialNumber, MachineName;
        public bool IsValid()
        {
            // One non-empty value is enough; the instance is invalid only when all three values
            // are null or empty.
            return !string.IsNullOrEmpty(CPUId)
              || !string.IsNullOrEmpty(HardDriveSerialNumber)
              || !string.IsNullOrEmpty(BiosSerialNumber);
        }

        public override string ToString()
        {
            // Null values print as empty: CPUId "A" with the other two null gives "CPUId=A,
            // HardDriveSerialNumber=, BiosSerialNumber=".
            return string.Format("CPUId={0}, HardDriveSerialNumber={1}, BiosSerialNumber={2}",
              CPUId, HardDriveSerialNumber, BiosSerialNumber);
        }

        /// <summary>
        /// see http://www.codeproject.com/KB/cs/Embed_a_Custom_Method.aspx
        /// </summary>
        public bool Equals(MachineInfo obj)
        {
            // Casting to object bypasses the overloaded ==, which would call back into Equals.
            if ((object)obj == null) return false;
            return CPUId == obj.CPUId
                && HardDriveSerialNumber == obj.HardDriveSerialNumber
                && BiosSerialNumber == obj.BiosSerialNumber;
        }

        /// <summary>
        /// see http://www.codeproject.com/KB/cs/Embed_a_Custom_Method.aspx
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as MachineInfo);
        }

        /// <summary>
        /// see http://www.codeproject.com/KB/cs/Embed_a_Custom_Method.aspx
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the same three fields that Equals compares, so equal instances hash
            // alike.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// see http://www.codeproject.com/KB/cs/Embed_a_Custom_Method.aspx
        /// </summary>
        public static bool operator ==(MachineInfo m1, MachineInfo m2)
        {
            // Two nulls are equal and exactly one null is not; otherwise the field comparison
            // decides.
            if ((object)m1 == null || (object)m2 == null) return (object)m1 == (object)m2;
            return m1.Equals(m2);
        }

        /// <summary>
        /// see http://www.codeproject.com/KB/cs/Embed_a_Custom_Method.aspx
        /// </summary>
        public static bool operator !=(MachineInfo m1, MachineInfo m2)
        {
            return !(m1 == m2);
        }

        /// <summary>
        /// gets the current machines info
        /// </summary>
        public static MachineInfo CurrentMachine()
        {
            var machine = new MachineInfo
            {
                CPUId = GetCPUId(),
                BiosSerialNumber = GetBiosSerialNumber(),
                HardDriveSerialNumber = GetHardDriveSerialNumber(),
                MachineName = Environment.MachineName
            };
            return machine;
        }

        private static string GetCPUId()
        {
            return GetManagementObjectValue("Win32_Processor", "ProcessorId");
        }

        private static string GetHardDriveSerialNumber()
        {
            return GetManagementObjectValue("Win32_DiskDrive", "SerialNumber");
        }

        private static string GetBiosSerialNumber()
        {
            return GetManagementObjectValue("Win32_Bios", "SerialNumber");
        }

        private static string GetManagementObjectValue(string group, string item)
        {
            try
            {
                using var mos = new ManagementObjectSearcher("SELECT * FROM " + group);
                using var mc = mos.Get();
                // The first instance that carries the property wins: with several disks, the first
                // disk's serial is returned.
                foreach (var mo in mc)
                {
                    foreach (var pd in mo.Properties)
                    {
                        if (pd.Name == item)
                        {
                            // A property whose value is null throws here; the empty catch turns
                            // that, and any WMI error, into null.
                            return pd.Value.ToString().Trim();
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public static string GetMachineInfoOrFailString()
        {
            var machineInfo = MachineInfo.CurrentMachine();
            if (machineInfo.IsValid())
            {
                return machineInfo.ToString();
            }
            else
            {
                var filepath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Microsoft.System.Core.GRL");

                if (!File.Exists(filepath))
                {
                    // Written only when the file is absent, so the GUID stays the same across
                    // calls and restarts.
                    File.WriteAllText(filepath, Guid.NewGuid().ToString());
                }

                return File.ReadAllText(filepath);
            }
        }
    }
}
