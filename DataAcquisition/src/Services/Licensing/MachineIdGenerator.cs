/*
 * Builds a per-machine identifier of the form XXXX-XXXX-XXXX-XXXX from hardware and registry data,
 * and separately guesses whether the process runs in a virtual machine. Generate computes the ID
 * once under a lock and caches it for the rest of the process. The hardware path reads the machine
 * GUID and the board, BIOS, CPU, fixed-disk and PCI network adapter values through WMI and the
 * registry, joins them with labels, hashes them twice with SHA-256 and keeps 16 hex digits. Each
 * reader swallows its own errors and returns a fixed marker, and a name-based fallback ID is used
 * only if the hashing step itself throws.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DataAcquisition.Services.Licensing
{
    public static class MachineIdGenerator
    {
        /// <summary>
        /// _lock serialises access to _cachedMachineId; both are static, so one ID is shared by
        /// every caller for the life of the process.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _cachedMachineId = null;

        public static string Generate()
        {
            // The lock is held while the hardware queries run, so concurrent first callers wait
            // and then reuse the single computed ID instead of each querying.
            lock (_lock)
            {
                // Retourner l'ID en cache s'il existe déjà
                if (!string.IsNullOrEmpty(_cachedMachineId))
                {
                    return _cachedMachineId;
                }

                // No path of GenerateFromHardware returns null or empty, so the cache is filled on
                // the first call, and hardware changes made later are not seen until the process
                // restarts.
                _cachedMachineId = GenerateFromHardware();
                return _cachedMachineId;
            }
        }

        /// <summary>
        /// Tries four sources in turn (computer system, BIOS, disk drives, then network adapters)
        /// and returns true at the first match. Each value is lowercased before matching because
        /// ContainsAny is case-sensitive and every term is lowercase. Matches are substrings, so a
        /// model of "Virtual Machine" becomes "virtual machine" and hits "virtual".
        /// </summary>
        public static bool IsVirtualMachine()
        {
            try
            {
                // 🔧 VMWARE/HYPER-V DETECTION
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var manufacturer = obj["Manufacturer"]?.ToString()?.ToLower() ?? "";
                        var model = obj["Model"]?.ToString()?.ToLower() ?? "";

                        if (ContainsAny(manufacturer, "vmware", "virtualbox", "hyper-v",
                                       "xen", "parallels", "qemu", "bochs", "innotek", "microsoft corporation"))
                        {
                            return true;
                        }

                        if (ContainsAny(model, "virtual", "vmware", "virtualbox", "hyperv", "xen"))
                        {
                            return true;
                        }
                    }
                }

                // 🔧 BIOS VERSION VM DETECTION
                using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Version FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var manufacturer = obj["Manufacturer"]?.ToString()?.ToLower() ?? "";
                        var version = obj["Version"]?.ToString()?.ToLower() ?? "";

                        if (ContainsAny(manufacturer, "vmware", "virtualbox", "xen", "qemu", "bochs", "seabios", "innotek"))
                        {
                            return true;
                        }

                        if (ContainsAny(version, "vmware", "virtualbox", "vbox", "xen", "qemu"))
                        {
                            return true;
                        }
                    }
                }

                // 🔧 DISK MODEL VM DETECTION
                using (var searcher = new ManagementObjectSearcher("SELECT Model FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var model = obj["Model"]?.ToString()?.ToLower() ?? "";
                        if (ContainsAny(model, "vmware", "virtualbox", "vbox", "virtual", "qemu", "msft"))
                        {
                            return true;
                        }
                    }
                }

                // 🔧 NETWORK ADAPTER VM DETECTION
                foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Any adapter whose description contains one of these terms, including the
                    // plain word "virtual", makes the method return true even when the earlier
                    // checks found nothing.
                    var description = nic.Description?.ToLower() ?? "";
                    if (ContainsAny(description, "vmware", "virtualbox", "hyper-v", "virtual", "tap-windows"))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                // If detection fails, assume physical machine to avoid false positives
                return false;
            }
        }

        /// <summary>
        /// Builds the labelled string GUID:…||MB:…||BIOS:…||CPU:…||DISK:…||MAC:… in this fixed
        /// order and hashes it. Changing any reader's output format, a label, the order or the
        /// separator changes the ID on every machine.
        /// </summary>
        private static string GenerateFromHardware()
        {
            try
            {
                var components = new System.Collections.Generic.List<string>();

                // 🔧 MACHINE GUID (most stable identifier)
                var machineGuid = GetMachineGuid();
                components.Add($"GUID:{machineGuid}");

                // 🔧 MOTHERBOARD SERIAL (physical ID)
                var motherboardId = GetMotherboardId();
                components.Add($"MB:{motherboardId}");

                // 🔧 BIOS SERIAL (physical ID)
                var biosSerial = GetBiosSerial();
                components.Add($"BIOS:{biosSerial}");

                // 🔧 CPU ID (hardware-based)
                var cpuId = GetCpuIdRobust();
                components.Add($"CPU:{cpuId}");

                // 🔧 DISK SERIAL (fixed drives only)
                var diskSerial = GetDiskSerialRobust();
                components.Add($"DISK:{diskSerial}");

                // 🔧 MAC ADDRESS (first physical adapter only)
                var macAddresses = GetStableMacAddresses();
                if (macAddresses.Count > 0)
                {
                    // Sorting before taking the first entry makes the choice independent of WMI
                    // enumeration order. For example, ["F0DE12345678", "001A2B3C4D5E"] yields
                    // "001A2B3C4D5E", and only the smallest address affects the ID.
                    macAddresses.Sort();
                    components.Add($"MAC:{macAddresses[0]}");
                }
                else
                {
                    // A fixed marker keeps the component list the same shape when no qualifying
                    // adapter is found.
                    components.Add("MAC:NONE");
                }

                var combined = string.Join("||", components);

                using (var sha256 = SHA256.Create())
                {
                    var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined));

                    // The first SHA-256 digest is 32 bytes, and the 8 extra bytes are filled by
                    // the salt below, which fits only because it encodes to exactly 8 UTF-8 bytes.
                    // A longer salt would make Array.Copy throw and send the method to the
                    // fallback ID; a shorter one would leave trailing zero bytes.
                    var finalBytes = new byte[hashBytes.Length + 8];
                    Array.Copy(hashBytes, finalBytes, hashBytes.Length);

                    var salt = Encoding.UTF8.GetBytes("TEE_2024");
                    Array.Copy(salt, 0, finalBytes, hashBytes.Length, salt.Length);

                    // Second SHA-256 over the digest plus salt. BitConverter gives uppercase pairs
                    // like "AB-CD", the dashes are stripped to leave 64 hex digits, and only the
                    // first 16 are kept, that is, the first 8 bytes of the digest.
                    var hashStr = BitConverter.ToString(sha256.ComputeHash(finalBytes))
                        .Replace("-", "").ToUpper().Substring(0, 16);

                    // Groups the 16 digits in fours, so "0123456789ABCDEF" becomes
                    // "0123-4567-89AB-CDEF".
                    return $"{hashStr.Substring(0, 4)}-{hashStr.Substring(4, 4)}-{hashStr.Substring(8, 4)}-{hashStr.Substring(12, 4)}";
                }
            }
            catch
            {
                // Every reader above catches its own errors and returns a marker such as
                // "MB-UNKNOWN", so a failed query only changes the hashed string; this fallback is
                // reached only if encoding or hashing throws.
                return GenerateFallbackId();
            }
        }

        /// <summary>
        /// Reads MachineGuid from HKLM\SOFTWARE\Microsoft\Cryptography; the first attempt accepts
        /// only values longer than 10 characters.
        /// </summary>
        private static string GetMachineGuid()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var guid = key?.GetValue("MachineGuid")?.ToString();
                    if (!string.IsNullOrEmpty(guid) && guid.Length > 10)
                    {
                        return guid;
                    }
                }

                // A second read of the same key, opened explicitly read-only, accepts any
                // non-empty value, so a short value is returned here rather than discarded.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    var guid = key?.GetValue("MachineGuid")?.ToString();
                    if (!string.IsNullOrEmpty(guid))
                    {
                        return guid;
                    }
                }
            }
            catch { }

            // Returned when the key or value is missing or reading throws.
            return "GUID-UNKNOWN";
        }

        /// <summary>
        /// Walks the processors in WMI order and returns a result for the first one that yields
        /// either a usable ProcessorId or a name, so on multi-processor machines only one processor
        /// counts.
        /// </summary>
        private static string GetCpuIdRobust()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ProcessorId, Name, NumberOfCores, MaxClockSpeed FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var id = obj["ProcessorId"]?.ToString()?.Trim();
                        // Besides the generic placeholders in IsDefaultValue, two specific
                        // ProcessorId values are also rejected and fall through to the name-based
                        // form.
                        if (!IsDefaultValue(id) && id != "0000000000000000" && id != "BFEBFBFF00000000")
                        {
                            return id;
                        }

                        // The fallback key is name, core count and maximum clock joined with '|',
                        // such as "Some CPU|8|3600"; missing cores or speed leave empty fields.
                        var name = obj["Name"]?.ToString()?.Trim() ?? "";
                        var cores = obj["NumberOfCores"]?.ToString() ?? "";
                        var speed = obj["MaxClockSpeed"]?.ToString() ?? "";

                        if (!string.IsNullOrEmpty(name))
                        {
                            return $"{name}|{cores}|{speed}";
                        }
                    }
                }
            }
            catch { }

            return "CPU-UNKNOWN";
        }

        /// <summary>
        /// Collects one entry per disk that passes the filters, then returns the alphabetically
        /// first, so the result does not depend on WMI enumeration order.
        /// </summary>
        private static string GetDiskSerialRobust()
        {
            try
            {
                var diskInfos = new System.Collections.Generic.List<string>();

                using (var searcher = new ManagementObjectSearcher(
                    "SELECT SerialNumber, Model, Size, MediaType FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var model = obj["Model"]?.ToString()?.Trim() ?? "";
                        var mediaType = obj["MediaType"]?.ToString()?.ToLower() ?? "";

                        // A disk is skipped when its lowercased model or its media type mentions
                        // any removable marker; a media type containing "unknown" is skipped too.
                        if (ContainsAny(model.ToLower(), "usb", "external", "removable", "flash", "card reader") ||
                            ContainsAny(mediaType, "removable", "external", "unknown"))
                        {
                            continue;
                        }

                        var serial = obj["SerialNumber"]?.ToString()?.Trim();
                        // Serials of three characters or fewer are treated as missing, and the
                        // entry then becomes model|size, such as "DiskModel|512110190592".
                        if (!string.IsNullOrEmpty(serial) && serial.Length > 3)
                        {
                            diskInfos.Add($"{serial}|{model}");
                        }
                        else if (!string.IsNullOrEmpty(model))
                        {
                            var size = obj["Size"]?.ToString() ?? "";
                            diskInfos.Add($"{model}|{size}");
                        }
                    }
                }

                if (diskInfos.Count > 0)
                {
                    // For example, entries "B123|ModelX" and "A999|ModelY" sort so that
                    // "A999|ModelY" is returned.
                    diskInfos.Sort();
                    return diskInfos[0];
                }
            }
            catch { }

            return "DISK-UNKNOWN";
        }

        /// <summary>
        /// Returns the 12-digit addresses of PCI-attached adapters whose description matches none
        /// of the excluded terms; if a query fails part way, the addresses gathered so far are
        /// returned.
        /// </summary>
        private static System.Collections.Generic.List<string> GetStableMacAddresses()
        {
            var macAddresses = new System.Collections.Generic.List<string>();

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT MACAddress, PNPDeviceID, Description FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // WMI reports the address with colons, so "00:1A:2B:3C:4D:5E" becomes
                        // "001A2B3C4D5E", which then passes the 12-character check.
                        var mac = obj["MACAddress"]?.ToString()?.Replace(":", "").Trim();
                        var pnpId = obj["PNPDeviceID"]?.ToString()?.ToUpper() ?? "";
                        var description = obj["Description"]?.ToString()?.ToLower() ?? "";

                        // The PNP ID is uppercased before the prefix test, so only devices
                        // enumerated under PCI qualify and USB adapters are left out. The
                        // description terms are matched as substrings of the lowercased text, so
                        // "wan" excludes any description containing those letters.
                        if (pnpId.StartsWith(@"PCI\") &&
                            !ContainsAny(description, "vmware", "virtualbox", "hyper-v", "virtual", "tap-windows", "loopback", "bluetooth", "mobile", "broadband", "wan", "tunnel") &&
                            !string.IsNullOrEmpty(mac) && mac != "000000000000" && mac.Length == 12)
                        {
                            macAddresses.Add(mac);
                        }
                    }
                }
            }
            catch { }

            return macAddresses;
        }

        /// <summary>
        /// Returns serial|product for the first board whose serial is not a placeholder; a null
        /// product leaves the form "serial|".
        /// </summary>
        private static string GetMotherboardId()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT SerialNumber, Product FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var serial = obj["SerialNumber"]?.ToString()?.Trim();
                        var product = obj["Product"]?.ToString()?.Trim();

                        if (!IsDefaultValue(serial))
                        {
                            return $"{serial}|{product}";
                        }
                    }
                }
            }
            catch { }

            return "MB-UNKNOWN";
        }

        /// <summary>
        /// Same pattern as the board reader, pairing the first non-placeholder BIOS serial with its
        /// release date.
        /// </summary>
        private static string GetBiosSerial()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT SerialNumber, ReleaseDate FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var serial = obj["SerialNumber"]?.ToString()?.Trim();
                        var releaseDate = obj["ReleaseDate"]?.ToString()?.Trim();

                        if (!IsDefaultValue(serial))
                        {
                            return $"{serial}|{releaseDate}";
                        }
                    }
                }
            }
            catch { }

            return "BIOS-UNKNOWN";
        }

        private static string GetDiskSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT SerialNumber, Model FROM Win32_DiskDrive WHERE Index=0"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var serial = obj["SerialNumber"]?.ToString()?.Trim();
                        var model = obj["Model"]?.ToString()?.Trim();

                        if (!string.IsNullOrEmpty(serial))
                        {
                            return $"{serial}|{model}";
                        }
                    }
                }
            }
            catch { }

            return "DISK-UNKNOWN";
        }

        private static System.Collections.Generic.List<string> GetAllMacAddresses()
        {
            var macAddresses = new System.Collections.Generic.List<string>();

            try
            {
                foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback ||
                        nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    if (ContainsAny(nic.Description?.ToLower() ?? "", "vmware", "virtualbox", "hyper-v", "virtual", "tap-windows", "loopback"))
                    {
                        continue;
                    }

                    var mac = nic.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(mac) && mac != "000000000000" && mac.Length == 12)
                    {
                        macAddresses.Add(mac);
                    }
                }
            }
            catch { }

            if (macAddresses.Count == 0)
            {
                macAddresses.Add("MAC-UNKNOWN");
            }

            return macAddresses;
        }

        private static string GetWindowsProductId()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    var productId = key?.GetValue("ProductId")?.ToString();
                    if (!string.IsNullOrEmpty(productId))
                    {
                        return productId;
                    }
                }
            }
            catch { }

            return "WIN-UNKNOWN";
        }

        /// <summary>
        /// Hashes only the machine name with fixed text, so this ID stays the same across hardware
        /// changes but changes if the computer is renamed.
        /// </summary>
        internal static string GenerateFallbackId()
        {
            try
            {
                var fallbackData = $"FALLBACK|{Environment.MachineName}|TEE";
                using (var sha256 = SHA256.Create())
                {
                    // A single SHA-256, cut to the first 16 hex digits and grouped in fours like
                    // the hardware ID.
                    var hash = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(fallbackData)))
                        .Replace("-", "").Substring(0, 16).ToUpper();

                    return $"{hash.Substring(0, 4)}-{hash.Substring(4, 4)}-{hash.Substring(8, 4)}-{hash.Substring(12, 4)}";
                }
            }
            catch
            {
                // A fixed constant of the same 4-4-4-4 shape, identical on every machine.
                return "ERRO-RGEN-ERAT-TING";
            }
        }

        /// <summary>
        /// Returns true for null, blank, or a whole value matching one of the known placeholder
        /// strings ignoring case. "To Be Filled By O.E.M." gives true, but "Default string 1" gives
        /// false because only whole matches count.
        /// </summary>
        internal static bool IsDefaultValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return true;

            var lower = value.ToLower();
            string[] defaults = {
                "to be filled by o.e.m.", "default string", "none", "n/a",
                "not applicable", "unknown", "0000000000", "system serial number",
                "chassis serial number", "base board serial number", "0", ""
            };

            foreach (var def in defaults)
            {
                if (lower.Equals(def, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// String.Contains is ordinal and case-sensitive, so callers pass lowercased text and all
        /// terms are lowercase. A null or empty source gives false, as does an empty term list.
        /// </summary>
        internal static bool ContainsAny(string source, params string[] terms)
        {
            if (string.IsNullOrEmpty(source)) return false;

            foreach (var term in terms)
            {
                if (source.Contains(term))
                    return true;
            }
            return false;
        }
    }
}
