/*
 * Gathers a machine's hardware and operating-system details into a SysInfo object from WMI/CIM
 * queries, the registry and a few Win32 calls, and reads battery data from a temporary powercfg
 * XML report. Collect runs its queries in a fixed order so later steps can repair earlier ones:
 * the BIOS fills a missing serial, the sum of the memory modules replaces the reported RAM total,
 * and the board name stands in for a placeholder model. CollectDisks runs last. It merges three
 * storage WMI classes by disk number, then adds NVMe log data and a temperature query, and adds
 * SMART counters only when running as administrator. Almost every source is wrapped so that a
 * failure leaves its fields at their defaults instead of stopping collection. Battery,
 * BatteryRate, Activation, DiskTemp and CpuWin11 are separate public entry points that can be
 * called on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace MiveZa
{
    /// <summary>
    /// Cihazın ve içindeki bileşenlerin donanım/sistem bilgilerini okur.
    /// Kaynaklar: Windows'un yerleşik WMI/CIM sınıfları, kayıt defteri, powercfg pil raporu
    /// ve diskler için IOCTL_STORAGE_QUERY_PROPERTY.
    /// </summary>
    static class HwInfo
    {
        /// <summary>
        /// Control code passed to DeviceIoControl by both ReadNvme and DiskTemp; the first four
        /// bytes of the input buffer hold a property id that selects what the driver returns.
        /// </summary>
        const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;

        /// <summary>
        /// Runs a WQL query in the given namespace and copies each result into a list. Any failure
        /// (bad namespace, access denied, timeout) is swallowed, so callers get the items read so
        /// far, often none, and their foreach loops simply do nothing.
        /// </summary>
        internal static List<System.Management.ManagementBaseObject> Q(string ns, string wql)
        {
            var list = new List<System.Management.ManagementBaseObject>();
            try
            {
                using (var search = new System.Management.ManagementObjectSearcher(ns, wql))
                {
                    // Caps each query at 20 seconds so a slow provider cannot hold up the whole
                    // collection.
                    search.Options.Timeout = TimeSpan.FromSeconds(20);
                    foreach (System.Management.ManagementBaseObject o in search.Get())
                        list.Add(o);
                }
            }
            catch { }
            return list;
        }
        /// <summary>
        /// Shortcut for the root\cimv2 namespace used by most queries in Collect.
        /// </summary>
        static List<System.Management.ManagementBaseObject> Q(string wql)
        {
            return Q(@"root\cimv2", wql);
        }
        /// <summary>
        /// Reads a property as trimmed text; a missing property and a null value both give "", so
        /// callers compare with "" without null checks.
        /// </summary>
        static string S(System.Management.ManagementBaseObject o, string p)
        {
            try
            {
                object v = o[p];
                return v == null ? "" : v.ToString().Trim();
            }
            catch { return ""; }
        }
        /// <summary>
        /// Reads a property as a 64-bit number; null, a missing property or a value Convert.ToInt64
        /// rejects all give 0, which callers treat as not reported.
        /// </summary>
        static long L(System.Management.ManagementBaseObject o, string p)
        {
            try
            {
                object v = o[p];
                return v == null ? 0 : Convert.ToInt64(v);
            }
            catch { return 0; }
        }
        /// <summary>
        /// True only when the property holds a boxed bool that is true; null, missing and non-bool
        /// values give false.
        /// </summary>
        static bool B(System.Management.ManagementBaseObject o, string p)
        {
            try
            {
                object v = o[p];
                return v is bool && (bool)v;
            }
            catch { return false; }
        }
        /// <summary>
        /// Treats empty text and common firmware placeholder text as carrying no information.
        /// Matching ignores case; "none", "0" and the two system names must equal the whole value,
        /// while the other patterns may appear anywhere in it.
        /// </summary>
        static bool Junk(string v)
        {
            if (string.IsNullOrEmpty(v)) return true;
            var l = v.ToLowerInvariant();
            return l.Contains("to be filled") || l.Contains("default string") ||
                l == "system product name" || l == "system manufacturer" || l == "none" || l == "0" ||
                l.Contains("o.e.m");
        }

        /// <summary>
        /// Checks whether the current identity is in the local Administrators role; Collect stores
        /// the result, and CollectDisks uses it to decide whether ReadAdminSmart runs. Any error
        /// reports false.
        /// </summary>
        public static bool IsAdmin()
        {
            try
            {
                var p = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }
        /// <summary>
        /// For WMI classes with several instances each loop overwrites the same fields, so the last
        /// instance wins, except processor cores and threads, which are summed, and modules, GPUs,
        /// screens and slots, which are collected into lists.
        /// </summary>
        public static SysInfo Collect()
        {
            var s = new SysInfo();
            s.Admin = IsAdmin();
            foreach (var o in Q("SELECT Manufacturer, Model, PCSystemType, TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                s.Maker = S(o, "Manufacturer");
                s.Model = S(o, "Model");
                // Laptop starts from PCSystemType 2; the chassis check below can only switch it
                // on, never off.
                s.Laptop = L(o, "PCSystemType") == 2;
                s.RamTotal = L(o, "TotalPhysicalMemory");
            }
            foreach (var o in Q("SELECT IdentifyingNumber, Version FROM Win32_ComputerSystemProduct"))
            {
                s.Serial = S(o, "IdentifyingNumber");
                var ver = S(o, "Version");
                // Lenovo'da Model alanı makine tipini (ör. "20XW0011TX"), Version alanı ise
                // pazarlama adını (ör. "ThinkPad T14s Gen 2") taşır; ikisi birlikte gösterilir.
                if (s.Maker.ToLowerInvariant().Contains("lenovo") && !Junk(ver)) s.Model = ver + " (" + s.Model + ")";
            }
            // A placeholder serial is cleared here so the Win32_BIOS loop, which only fills an
            // empty serial, can supply one.
            if (Junk(s.Serial)) s.Serial = "";

            foreach (var o in Q("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
            {
                try
                {
                    // ChassisTypes is an array; one code from the listed set is enough to set
                    // Laptop.
                    var ct = o["ChassisTypes"] as ushort[];
                    if (ct != null)
                        foreach (ushort c in ct)
                            if (new[] { 8, 9, 10, 11, 12, 14, 18, 21, 30, 31, 32 }.Contains(c)) s.Laptop = true;
                }
                catch { }
            }

            foreach (var o in Q("SELECT Manufacturer, Product FROM Win32_BaseBoard"))
            {
                s.BoardMaker = S(o, "Manufacturer");
                s.Board = S(o, "Product");
            }
            foreach (var o in Q("SELECT SMBIOSBIOSVersion, ReleaseDate, SerialNumber FROM Win32_BIOS"))
            {
                s.BiosVer = S(o, "SMBIOSBIOSVersion");
                var d = S(o, "ReleaseDate");
                // ReleaseDate is a CIM datetime beginning yyyymmdd; characters 6-7, 4-5 and 0-3
                // are rearranged into dd-MM-yyyy, and strings shorter than 8 characters leave
                // BiosDate unset.
                if (d.Length >= 8) s.BiosDate = d.Substring(6, 2) + "-" + d.Substring(4, 2) + "-" + d.Substring(0, 4);
                if (s.Serial == "") s.Serial = S(o, "SerialNumber");
            }
            // Checked again because the BIOS serial can itself be a placeholder.
            if (Junk(s.Serial)) s.Serial = "";
            // A placeholder model is replaced by board maker and product, but only when the board
            // product carries real text.
            if (Junk(s.Model) && !Junk(s.Board)) s.Model = s.BoardMaker + " " + s.Board;

            foreach (var o in Q("SELECT Caption, BuildNumber, OSArchitecture, InstallDate FROM Win32_OperatingSystem"))
            {
                // The "Microsoft " prefix is removed from Caption; a BuildNumber that does not
                // parse leaves OsBuild at 0.
                s.OsName = S(o, "Caption").Replace("Microsoft ", "");
                int.TryParse(S(o, "BuildNumber"), out s.OsBuild);
                s.OsArch = S(o, "OSArchitecture");
                // InstallDate is a CIM datetime string; an empty or malformed value throws inside
                // the converter and OsInstall keeps its default.
                try { s.OsInstall = System.Management.ManagementDateTimeConverter.ToDateTime(S(o, "InstallDate")); } catch { }
            }
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (k != null)
                    {
                        // DisplayVersion is preferred, and ReleaseId is used when DisplayVersion
                        // is absent or empty; both default to "".
                        s.OsDisplay = Convert.ToString(k.GetValue("DisplayVersion", "")); if (s.OsDisplay == "") s.OsDisplay = Convert.ToString(k.GetValue("ReleaseId", ""));
                        // UBR is stored as a DWORD and arrives as int; any other type leaves OsUbr
                        // unchanged.
                        var u = k.GetValue("UBR"); if (u is int) s.OsUbr = (int)u;
                    }
                }
            }
            catch { }
            // Runs after the build number and registry values are filled in; when IsWin11 holds,
            // "Windows 10" in the caption becomes "Windows 11".
            if (s.IsWin11) s.OsName = s.OsName.Replace("Windows 10", "Windows 11");

            foreach (var o in Q("SELECT Name, Manufacturer, SocketDesignation, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor"))
            {
                s.CpuName = Regex.Replace(S(o, "Name"), @"\s+", " ").Trim();
                s.CpuMaker = S(o, "Manufacturer");
                s.CpuSocket = S(o, "SocketDesignation");
                // Summing cores and threads gives multi-socket machines their total, while name,
                // maker, socket and clock come from the last processor instance.
                s.Cores += (int)L(o, "NumberOfCores");
                s.Threads += (int)L(o, "NumberOfLogicalProcessors");
                s.MaxMhz = (int)L(o, "MaxClockSpeed");
            }

            foreach (var o in Q("SELECT MaxCapacity, MaxCapacityEx, MemoryDevices, Use FROM Win32_PhysicalMemoryArray"))
            {
                // Only memory arrays whose Use equals 3 are counted; others are skipped.
                if (L(o, "Use") != 3) continue;
                // Both capacity fields are in kilobytes, and the larger one is turned into bytes,
                // e.g. 33554432 KB × 1024 = 34359738368 bytes.
                long cap = Math.Max(L(o, "MaxCapacityEx"), L(o, "MaxCapacity"));
                s.RamMax += cap * 1024L;
                s.RamSlots += (int)L(o, "MemoryDevices");
            }

            foreach (var o in Q("SELECT BankLabel, DeviceLocator, Capacity, Speed, ConfiguredClockSpeed, SMBIOSMemoryType, FormFactor, Manufacturer, PartNumber FROM Win32_PhysicalMemory"))
            {
                var m = new MemModule();
                m.Bank = S(o, "BankLabel");
                m.Locator = S(o, "DeviceLocator");
                m.Bytes = L(o, "Capacity");
                m.Speed = (int)L(o, "Speed");
                m.Configured = (int)L(o, "ConfiguredClockSpeed");
                m.Type = (int)L(o, "SMBIOSMemoryType");
                m.FormFactor = (int)L(o, "FormFactor");
                m.Maker = S(o, "Manufacturer");
                m.Part = S(o, "PartNumber");
                // Placeholder and "Unknown…" maker strings are blanked before MemMaker, which
                // keeps "" and maps known codes to names.
                if (Junk(m.Maker) || m.Maker.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase)) m.Maker = "";
                if (Junk(m.Part)) m.Part = "";
                m.Maker = MemMaker(m.Maker);
                // Locator and bank label are joined and lowercased so the text checks below can
                // match either field.
                var loc = (m.Locator + " " + m.Bank).ToLowerInvariant();
                // A module counts as soldered if that text mentions onboard, on board, soldered or
                // down, or if its FormFactor is one of the listed codes.
                m.Soldered = loc.Contains("onboard") || loc.Contains("on board") || loc.Contains("soldered") ||
                    loc.Contains("down") || m.FormFactor == 9 || m.FormFactor == 14 ||
                    m.FormFactor == 21 || m.FormFactor == 22 || m.FormFactor == 23;
                s.Modules.Add(m);
            }
            // The sum of module capacities replaces TotalPhysicalMemory when any module reports a
            // size, e.g. two 8589934592-byte modules give 17179869184.
            long runTotal = 0;
            foreach (var mm in s.Modules) runTotal += mm.Bytes;
            if (runTotal > 0) s.RamTotal = runTotal;
            // The slot count is raised to the number of modules found, so it is never smaller than
            // the modules listed.
            if (s.RamSlots < s.Modules.Count) s.RamSlots = s.Modules.Count;
            // A maximum below the installed amount is inconsistent and is cleared to 0, e.g.
            // RamMax 8 GiB with 16 GiB installed becomes 0.
            if (s.RamMax < runTotal) s.RamMax = 0;

            // VRAM from the registry, keyed by driver description, is read once and replaces
            // AdapterRAM below whenever the registry value is larger.
            var reg = VramFromRegistry();
            foreach (var o in Q("SELECT Name, AdapterRAM, DriverVersion, PNPDeviceID FROM Win32_VideoController"))
            {
                var g = new GpuInfo();
                g.Name = S(o, "Name");
                g.Driver = S(o, "DriverVersion");
                g.Vram = L(o, "AdapterRAM");
                long regVram;
                // The WMI adapter name must equal the registry DriverDesc exactly for the lookup
                // to hit.
                if (reg.TryGetValue(g.Name, out regVram) && regVram > g.Vram) g.Vram = regVram;
                // Basic-display and remote adapters are dropped only when another adapter is
                // already in the list, so the result depends on WMI order and a machine with
                // nothing else still lists one entry.
                if (g.Name.Contains("Microsoft Basic") || g.Name.Contains("Remote")) { if (s.Gpus.Count > 0) continue; }
                s.Gpus.Add(g);
            }
            try
            {
                foreach (Screen sc in Screen.AllScreens)
                {
                    // dmSize must hold the structure size before EnumDisplaySettings fills it;
                    // mode index -1 asks for the current settings.
                    Native.DEVMODE dm = new Native.DEVMODE();
                    dm.dmSize = (short)Marshal.SizeOf(typeof(Native.DEVMODE));
                    string f = "";
                    // The refresh rate is appended only when the call succeeds; width and height
                    // fall back to the Screen bounds when the mode reports zero.
                    if (Native.EnumDisplaySettings(sc.DeviceName, -1, ref dm)) f = " · " + dm.dmDisplayFrequency + " Hz";
                    int w = dm.dmPelsWidth > 0 ? dm.dmPelsWidth : sc.Bounds.Width;
                    int h = dm.dmPelsHeight > 0 ? dm.dmPelsHeight : sc.Bounds.Height;
                    s.Screens.Add(w + " × " + h + f);
                }
            }
            catch { }
            // Slots with an empty designation are skipped; Usage keeps the raw CurrentUsage code.
            foreach (var o in Q("SELECT SlotDesignation, CurrentUsage FROM Win32_SystemSlot"))
            {
                var sl = new SlotInfo();
                sl.Name = S(o, "SlotDesignation");
                sl.Usage = (int)L(o, "CurrentUsage");
                if (sl.Name != "") s.Slots.Add(sl);
            }

            // Uefi is set only when the call succeeds and becomes true only for firmware type 2.
            try { int ft; if (Native.GetFirmwareType(out ft)) s.Uefi = ft == 2; } catch { }
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State"))
                {
                    // A missing key or value gives null. A DWORD value is copied as is; on UEFI
                    // machines without it SecureBoot becomes 0, and otherwise it keeps its
                    // default.
                    var v = k == null ? null : k.GetValue("UEFISecureBootEnabled");
                    if (v is int)
                    {
                        s.SecureBoot = (int)v;
                    }
                    else if (s.Uefi)
                    {
                        s.SecureBoot = 0;
                    }
                }
            }
            catch { }
            try
            {
                Native.TPM_DEVICE_INFO tpmInfo;
                // A return of 0 means success, and then version 2 gives Tpm 2 and any other
                // version gives 1; a nonzero return gives 0, and an exception gives -1.
                uint tr = Native.Tbsi_GetDeviceInfo((uint)Marshal.SizeOf(typeof(Native.TPM_DEVICE_INFO)), out tpmInfo);
                s.Tpm = tr == 0 ? (tpmInfo.tpmVersion == 2 ? 2 : 1) : 0;
            }
            catch { s.Tpm = -1; }

            // Disks come last because CollectDisks reads s.Admin, set at the start, to decide
            // whether to read SMART data.
            CollectDisks(s);
            return s;
        }

        /// <summary>
        /// Maps known module maker codes, in both the four-digit and the 16-digit padded form, to
        /// names; case is ignored, and unknown text is returned unchanged.
        /// </summary>
        static string MemMaker(string m)
        {
            switch (m.ToUpperInvariant())
            {
                case "80CE": case "CE00000000000000": return "Samsung";
                case "80AD": case "AD00000000000000": return "SK Hynix";
                case "802C": case "2C00000000000000": return "Micron";
                case "859B": case "9B05000000000000": return "Crucial";
                case "0198": case "9801000000000000": return "Kingston";
                case "04CD": case "CD04000000000000": return "G.Skill";
                case "029E": case "9E02000000000000": return "Corsair";
                case "0443": return "Ramaxel";
                case "8551": return "Qimonda";
                case "": return "";
            }
            return m;
        }
        /// <summary>
        /// Converts a memory type code to a name; for unlisted codes the speed decides, e.g. type 0
        /// at 3200 gives "DDR4", at 5600 gives "DDR5", and below 800 gives "".
        /// </summary>
        public static string MemTypeName(int t, int speed)
        {
            switch (t)
            {
                case 20: return "DDR";
                case 21: return "DDR2";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 27: return "LPDDR";
                case 28: return "LPDDR2";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                case 34: return "DDR5";
                case 35: return "LPDDR5";
            }
            if (speed >= 4800) return "DDR5";
            if (speed >= 2133) return "DDR4";
            if (speed >= 800) return "DDR3";
            return "";
        }

        // Win32_VideoController.AdapterRAM 32 bit olduğundan 4 GB üzerini gösteremez; gerçek VRAM
        // ekran bağdaştırıcısı sınıf anahtarındaki HardwareInformation.qwMemorySize / MemorySize değerlerinden okunur.
        static Dictionary<string, long> VramFromRegistry()
        {
            // Maps each adapter's DriverDesc to its memory size in bytes; a missing class key
            // returns the empty map.
            var map = new Dictionary<string, long>();
            try
            {
                using (var root = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}"))
                {
                    if (root == null) return map;
                    // Each subkey is read on its own, so an error in one does not stop the rest;
                    // subkeys without a description or a size are dropped by the check at the end.
                    foreach (var sk in root.GetSubKeyNames())
                    {
                        try
                        {
                            using (var k = root.OpenSubKey(sk))
                            {
                                if (k == null) continue;
                                var name = Convert.ToString(k.GetValue("DriverDesc", ""));
                                // The 64-bit value may arrive as a QWORD or as raw bytes; a byte
                                // array is read as a little-endian Int64 from its first 8 bytes.
                                var q = k.GetValue("HardwareInformation.qwMemorySize");
                                long vram = 0;
                                if (q is long) vram = (long)q;
                                else if (q is byte[] && ((byte[])q).Length >= 8) vram = BitConverter.ToInt64((byte[])q, 0);
                                if (vram == 0)
                                {
                                    var m = k.GetValue("HardwareInformation.MemorySize");
                                    // The 32-bit fallback goes through uint so sizes of 2 GiB or
                                    // more stay positive, e.g. int -2147483648 becomes 2147483648.
                                    if (m is int) vram = (uint)(int)m;
                                    else if (m is byte[] && ((byte[])m).Length >= 4) vram = BitConverter.ToUInt32((byte[])m, 0);
                                }
                                // A later subkey with the same description overwrites an earlier
                                // one.
                                if (name != "" && vram > 0) map[name] = vram;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return map;
        }

        // ---------- Depolama ----------
        static void CollectDisks(SysInfo s)
        {
            // Disk number is the key that links MSFT_PhysicalDisk DeviceId, MSFT_Disk Number and
            // MSFT_Partition DiskNumber.
            var map = new Dictionary<int, DiskInfo>();
            foreach (var o in Q(@"root\Microsoft\Windows\Storage",
                "SELECT DeviceId, FriendlyName, MediaType, BusType, Size, HealthStatus, SerialNumber, FirmwareVersion, SpindleSpeed FROM MSFT_PhysicalDisk"))
            {
                var d = new DiskInfo();
                int n;
                // DeviceId is a string; entries that do not parse as an integer are dropped.
                if (!int.TryParse(S(o, "DeviceId"), out n)) continue;
                d.Number = n;
                d.Name = S(o, "FriendlyName");
                d.Serial = S(o, "SerialNumber");
                d.Firmware = S(o, "FirmwareVersion");
                d.Media = (int)L(o, "MediaType");
                d.Bus = (int)L(o, "BusType");
                d.Size = L(o, "Size");
                d.Health = (int)L(o, "HealthStatus");
                long sp = L(o, "SpindleSpeed");
                // Spindle speeds outside 1–29999 are treated as not reported and stored as 0.
                d.Rpm = sp > 0 && sp < 30000 ? (int)sp : 0;
                // An unspecified media type (0) on bus 17 is set to 4; bus 17 is also what sends a
                // disk to ReadNvme below.
                if (d.Media == 0 && d.Bus == 17) d.Media = 4;
                map[n] = d;
            }
            foreach (var o in Q(@"root\Microsoft\Windows\Storage", "SELECT Number, IsBoot, IsSystem FROM MSFT_Disk"))
            {
                DiskInfo d;
                // MSFT_Disk rows with no matching physical disk are ignored.
                if (!map.TryGetValue((int)L(o, "Number"), out d)) continue;
                d.IsBoot = B(o, "IsBoot");
                d.IsSystem = B(o, "IsSystem");
            }
            foreach (var o in Q(@"root\Microsoft\Windows\Storage", "SELECT DiskNumber, DriveLetter FROM MSFT_Partition"))
            {
                // DriveLetter arrives as a character code; 0 means the partition has no letter,
                // and such partitions are skipped.
                long ch = L(o, "DriveLetter");
                DiskInfo d;
                if (ch <= 0 || !map.TryGetValue((int)L(o, "DiskNumber"), out d)) continue;
                // Letters accumulate space-separated, e.g. partitions C and D on one disk give "C:
                // D:".
                d.Letters = d.Letters + (d.Letters == "" ? "" : " ") + (char)ch + ":";
            }
            // Boot disk first, then ascending disk number; the sorted list replaces s.Disks.
            s.Disks = map.Values.OrderBy(x => x.IsBoot ? 0 : 1).ThenBy(x => x.Number).ToList();
            foreach (var d in s.Disks)
            {
                // The NVMe log temperature takes precedence; DiskTemp is asked only when Temp is
                // still negative afterwards.
                if (d.Bus == 17) ReadNvme(d);
                if (d.Temp < 0) d.Temp = DiskTemp(d.Number);
            }
            if (s.Admin) ReadAdminSmart(s.Disks);
        }

        static SafeFileHandle OpenDisk(int n, bool rw)
        {
            // Opens \\.\PhysicalDriveN either with read/write access or with access 0, which is
            // enough for query IOCTLs. Share mode 3 lets other processes keep the disk open, and
            // creation mode 3 opens the existing device.
            return Native.CreateFile(@"\\.\PhysicalDrive" + n,
                (uint)(rw ? 0xC0000000 : 0), 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
        }

        // ---------- NVMe ----------
        // NVMe SMART/Health log sayfası (0x02), IOCTL_STORAGE_QUERY_PROPERTY ile protokole özgü sorgu olarak okunur.
        // En fazla dört deneme: PropertyId 50 ve 49 dönüşümlü; ilk iki deneme erişimsiz, sonraki ikisi okuma/yazma erişimiyle.
        static void ReadNvme(DiskInfo d)
        {
            // Stops as soon as one attempt fills the data; attempts 0 and 2 use property id 50,
            // and attempts 1 and 3 use 49.
            for (int tryNo = 0; tryNo < 4 && !d.Smart; tryNo++)
            {
                try
                {
                    bool rw = tryNo >= 2;
                    using (var h = OpenDisk(d.Number, rw))
                    {
                        // continue inside using still disposes the handle before the next attempt.
                        if (h.IsInvalid) continue;
                        // Layout: an 8-byte query header (PropertyId, QueryType), a 40-byte
                        // protocol descriptor, then 512 bytes for the log page; the same buffer
                        // serves as input and output.
                        var buf = new byte[8 + 40 + 512];
                        BitConverter.GetBytes(tryNo % 2 == 0 ? 50 : 49).CopyTo(buf, 0);
                        BitConverter.GetBytes(0).CopyTo(buf, 4);       // PropertyStandardQuery
                        BitConverter.GetBytes(3).CopyTo(buf, 8);       // ProtocolType: NVMe
                        BitConverter.GetBytes(2).CopyTo(buf, 12);      // ReceiveData
                        BitConverter.GetBytes(2).CopyTo(buf, 16);      // ProtocolDataValue: Log Page
                        BitConverter.GetBytes(40).CopyTo(buf, 24);     // ProtocolDataOffset
                        BitConverter.GetBytes(512).CopyTo(buf, 28);    // ProtocolDataLength
                        int ret;
                        if (!Native.DeviceIoControl(h, IOCTL_STORAGE_QUERY_PROPERTY, buf, buf.Length, buf, buf.Length, out ret, IntPtr.Zero))
                            continue;
                        // The returned data offset is relative to the descriptor, so 8 is added
                        // back. The check needs 192 bytes of log inside the buffer, e.g. offset 40
                        // gives dOff 48, and 48 + 192 = 240 ≤ 560.
                        int dOff = 8 + BitConverter.ToInt32(buf, 24);
                        if (dOff < 8 || dOff + 192 > buf.Length) continue;
                        d.CriticalWarning = buf[dOff];
                        // Temperature is in Kelvin; values of 200 or less are ignored, so 310
                        // becomes 37 °C.
                        int t = BitConverter.ToUInt16(buf, dOff + 1);
                        if (t > 200) d.Temp = t - 273;
                        d.Spare = buf[dOff + 3];
                        d.SpareThreshold = buf[dOff + 4];
                        d.Used = buf[dOff + 5];
                        // NVMe log page 02: veri birimi = 512 byte * 1000
                        d.TbRead = BitConverter.ToUInt64(buf, dOff + 32) * 512.0 * 1000.0 / 1e12;
                        // Same unit as the read counter, e.g. 2,000,000 units × 512,000 bytes =
                        // 1.024e12 bytes, stored as 1.024 TB.
                        d.TbWritten = BitConverter.ToUInt64(buf, dOff + 48) * 512.0 * 1000.0 / 1e12;
                        d.PowerCycles = (long)BitConverter.ToUInt64(buf, dOff + 112);
                        // These counters are 16 bytes wide in the log page; only their lower 8
                        // bytes are read.
                        d.Hours = (long)BitConverter.ToUInt64(buf, dOff + 128);
                        d.Unsafe = (long)BitConverter.ToUInt64(buf, dOff + 144);
                        d.MediaErrors = (long)BitConverter.ToUInt64(buf, dOff + 160);
                        // Smart is set last, so a failure before this point leaves the disk open
                        // to the next attempt.
                        d.Smart = true;
                    }
                }
                catch { }
            }
        }

        // ---------- SATA / ATA ----------
        static void ReadAdminSmart(List<DiskInfo> disks)
        {
            // MSFT_StorageReliabilityCounter - protokolden bağımsız kaynak
            foreach (var o in Q(@"root\Microsoft\Windows\Storage", "SELECT ObjectId, DeviceId FROM MSFT_PhysicalDisk"))
            {
                // Bus-17 disks that already have log data are skipped, and disk numbers not in the
                // list are ignored.
                int n;
                if (!int.TryParse(S(o, "DeviceId"), out n)) continue;
                var d = disks.FirstOrDefault(x => x.Number == n);
                if (d == null || (d.Smart && d.Bus == 17)) continue;
                // ObjectId is placed inside a WQL string literal, so backslashes and quotes are
                // escaped first.
                string oid = S(o, "ObjectId").Replace(@"\", @"\\").Replace("\"", "\\\"");
                foreach (var r in Q(@"root\Microsoft\Windows\Storage",
                    "ASSOCIATORS OF {MSFT_PhysicalDisk.ObjectId=\"" + oid + "\"} WHERE ResultClass = MSFT_StorageReliabilityCounter"))
                {
                    // Each counter is applied only when positive, and temperature only between 1
                    // and 119, so unsupported zero fields do not overwrite values already read.
                    long t = L(r, "Temperature"); if (t > 0 && t < 120) d.Temp = (int)t;
                    long w = L(r, "Wear"); if (w > 0) d.Used = (int)w;
                    long h = L(r, "PowerOnHours"); if (h > 0) d.Hours = h;
                    long c = L(r, "StartStopCycleCount"); if (c > 0) d.PowerCycles = c;
                    long un = L(r, "ReadErrorsUncorrected"); if (un > 0) d.Uncorrectable = un;
                    // Smart becomes true when hours or temperature were reported; wear, cycles or
                    // error counts alone do not set it.
                    d.Smart = d.Smart || h > 0 || t > 0;
                }
            }
            // Both failure-prediction classes are read once and matched to each disk by instance
            // name below.
            var preds = Q(@"root\wmi", "SELECT InstanceName, VendorSpecific FROM MSStorageDriver_FailurePredictData");
            var stats = Q(@"root\wmi", "SELECT InstanceName, PredictFailure FROM MSStorageDriver_FailurePredictStatus");
            foreach (var d in disks)
            {
                // Bus-17 disks are skipped here; this data is applied only to the others.
                if (d.Bus == 17) continue;
                // The disk name is lowercased with whitespace runs turned into underscores, e.g.
                // "Disk Model X" becomes "disk_model_x", and is matched as a substring of each
                // instance name.
                string name = Regex.Replace(d.Name, @"\s+", "_").ToLowerInvariant();
                foreach (var o in stats)
                    if (S(o, "InstanceName").ToLowerInvariant().Contains(name)) d.PredictFailure = B(o, "PredictFailure");
                foreach (var o in preds)
                {
                    if (!S(o, "InstanceName").ToLowerInvariant().Contains(name)) continue;
                    var vs = o["VendorSpecific"] as byte[];
                    if (vs == null) continue;
                    // VendorSpecific starts with a 2-byte header followed by 12-byte entries; byte
                    // 0 of an entry is the id, and bytes 5–8 form a little-endian raw value, e.g.
                    // 0x2C, 0x01, 0, 0 gives 300.
                    for (int i = 2; i + 12 <= vs.Length; i += 12)
                    {
                        int id = vs[i];
                        // Entries with id 0 are skipped.
                        if (id == 0) continue;
                        long raw = vs[i + 5] | ((long)vs[i + 6] << 8) | ((long)vs[i + 7] << 16) | ((long)vs[i + 8] << 24);
                        switch (id)
                        {
                            case 5: d.Reallocated = raw; break;
                            // Hours, cycles and temperature fill only values that are still
                            // negative, so reliability counters win; reallocated, pending and
                            // uncorrectable counts always overwrite. Temperature uses only the low
                            // byte of the raw value.
                            case 9: if (d.Hours < 0) d.Hours = raw & 0xFFFFFFFF; break;
                            case 12: if (d.PowerCycles < 0) d.PowerCycles = raw; break;
                            case 194: if (d.Temp < 0 && (raw & 0xFF) > 0) d.Temp = (int)(raw & 0xFF); break;
                            case 197: d.Pending = raw; break;
                            case 198: d.Uncorrectable = raw; break;
                        }
                    }
                    // Any matching entry with data sets Smart, even when none of the listed ids
                    // was present.
                    d.Smart = true;
                }
            }
        }

        /// <summary>
        /// Returns °C from a storage property query with id 52, or -1 when the disk cannot be
        /// opened, the call fails, the reply is under 28 bytes, no entry is listed, or the value is
        /// outside 1–149.
        /// </summary>
        public static int DiskTemp(int number)
        {
            try
            {
                using (var h = OpenDisk(number, false))
                {
                    if (h.IsInvalid) return -1;
                    // The 12-byte query holds only the property id, followed by zeros.
                    var q = new byte[12];
                    BitConverter.GetBytes(52).CopyTo(q, 0);
                    var buf = new byte[256];
                    int ret;
                    if (!Native.DeviceIoControl(h, IOCTL_STORAGE_QUERY_PROPERTY, q, q.Length, buf, buf.Length, out ret, IntPtr.Zero)) return -1;
                    if (ret < 28) return -1;
                    // The entry count is read at offset 12, and the first entry's value at offset
                    // 26 as a signed 16-bit number.
                    int cnt = BitConverter.ToUInt16(buf, 12);
                    if (cnt < 1) return -1;
                    int t = BitConverter.ToInt16(buf, 26);
                    return t > 0 && t < 150 ? t : -1;
                }
            }
            catch { return -1; }
        }

        /// <summary>
        /// Returns 1 if any product with a partial key reports LicenseStatus 1, 0 if products exist
        /// but none does, and -1 when nothing is returned, which also covers a failed query.
        /// </summary>
        public static int Activation()
        {
            var rows = Q("SELECT LicenseStatus FROM SoftwareLicensingProduct WHERE ApplicationID='55c92734-d682-4d71-983e-d6ec3f16059f' AND PartialProductKey IS NOT NULL");
            if (rows.Count == 0) return -1;
            foreach (var o in rows) if (L(o, "LicenseStatus") == 1) return 1;
            return 0;
        }

        /// <summary>
        /// Presence starts from the power status and is forced true when the report lists a
        /// battery; every step is optional, and Loaded is always set at the end.
        /// </summary>
        public static BatteryInfo Battery()
        {
            var b = new BatteryInfo();
            b.Present = SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery
                && SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.Unknown;
            // A unique name in the temp folder keeps concurrent calls from sharing a report file;
            // the finally block deletes it.
            string path = Path.Combine(Path.GetTempPath(), "skinny-battery-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var p = Process.Start(new ProcessStartInfo("powercfg.exe", "/batteryreport /xml /output \"" + path + "\"")
                {
                    CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true, RedirectStandardError = true
                }))
                {
                    // Standard output is drained before waiting so a full redirected pipe cannot
                    // stall powercfg; WaitForExit gives up after 20 seconds.
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit(20000);
                }
                if (File.Exists(path))
                {
                    var xd = new XmlDocument();
                    // A null resolver stops the loader from fetching external resources referenced
                    // by the report.
                    xd.XmlResolver = null;
                    xd.Load(path);
                    var nm = new XmlNamespaceManager(xd.NameTable);
                    // Report elements live in this namespace, so every XPath below uses the "b"
                    // prefix.
                    nm.AddNamespace("b", "http://schemas.microsoft.com/battery/2012");
                    // Only the first battery in the report is read.
                    var batt = xd.SelectSingleNode("//b:Batteries/b:Battery", nm);
                    if (batt != null)
                    {
                        b.Present = true;
                        b.Maker = Node(batt, "b:Manufacturer", nm);
                        b.Chemistry = Node(batt, "b:Chemistry", nm);
                        b.Name = Node(batt, "b:Id", nm);
                        // TryParse leaves Design or Full at 0 for non-numeric text; a cycle count
                        // of 0 is not stored.
                        long.TryParse(Node(batt, "b:DesignCapacity", nm), out b.Design);
                        long.TryParse(Node(batt, "b:FullChargeCapacity", nm), out b.Full);
                        int c;
                        if (int.TryParse(Node(batt, "b:CycleCount", nm), out c) && c > 0) b.Cycles = c;
                    }
                    var ar = xd.SelectSingleNode("//b:RuntimeEstimates/b:FullChargeCapacity/b:ActiveRuntime", nm);
                    // ActiveRuntime is an XML duration such as PT5H30M, converted here to 19800
                    // seconds.
                    if (ar != null) { try { b.RuntimeSec = System.Xml.XmlConvert.ToTimeSpan(ar.InnerText).TotalSeconds; } catch { } }
                    // Each history entry is parsed on its own; entries with a missing or malformed
                    // attribute, or a full capacity of 0, are skipped.
                    foreach (XmlNode n in xd.SelectNodes("//b:History/b:HistoryEntry", nm))
                    {
                        var h = new BatHist();
                        try
                        {
                            h.Date = DateTime.Parse(n.Attributes["LocalEndDate"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            h.Design = long.Parse(n.Attributes["DesignCapacity"].Value);
                            h.Full = long.Parse(n.Attributes["FullChargeCapacity"].Value);
                            if (h.Full > 0) b.History.Add(h);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            finally { try { File.Delete(path); } catch { } }

            // The WMI battery classes are used only when the report gave no design capacity; with
            // several batteries, the last value returned wins.
            if (b.Design <= 0)
            {
                foreach (var o in Q(@"root\wmi", "SELECT DesignedCapacity FROM BatteryStaticData")) b.Design = L(o, "DesignedCapacity");
                foreach (var o in Q(@"root\wmi", "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity")) b.Full = L(o, "FullChargedCapacity");
                foreach (var o in Q(@"root\wmi", "SELECT CycleCount FROM BatteryCycleCount"))
                {
                    long c = L(o, "CycleCount");
                    if (c > 0) b.Cycles = (int)c;
                }
            }
            b.Loaded = true;
            return b;
        }
        /// <summary>
        /// Returns the trimmed text of the first matching node, or "" when there is none.
        /// </summary>
        static string Node(XmlNode n, string path, XmlNamespaceManager nm)
        {
            var node = n.SelectSingleNode(path, nm);
            return node == null ? "" : node.InnerText.Trim();
        }

        /// <summary>
        /// Negative while discharging, positive while charging, and 0 otherwise or when neither
        /// rate is between 1 and 499999; the first battery that matches decides.
        /// </summary>
        public static int BatteryRate()
        {
            foreach (var o in Q(@"root\wmi", "SELECT DischargeRate, ChargeRate, Discharging, Charging FROM BatteryStatus"))
            {
                long d = L(o, "DischargeRate"), c = L(o, "ChargeRate");
                if (B(o, "Discharging") && d > 0 && d < 500000) return -(int)d;
                if (B(o, "Charging") && c > 0 && c < 500000) return (int)c;
            }
            return 0;
        }

        // ---------- Windows 11 uyumluluk ----------
        // İşlemci adına göre: 1 = uyumlu, 0 = uyumsuz, -1 = bilinmiyor.
        public static int CpuWin11(string name)
        {
            // The lowercased name is checked against the patterns in order and the first match
            // decides, so the newer-family checks run before the broader older-family patterns
            // further down.
            var n = name.ToLowerInvariant();
            if (n.Contains("core(tm) ultra") || n.Contains("core ultra")) return 1;
            // e.g. captured digits "10750" give generation 10, "8250" give 8, "1165" start with 1
            // and give 11, and "7700" give 7, which returns 0.
            var m = Regex.Match(n, @"i[3579]-(\d{4,5})");
            if (m.Success)
            {
                var d = m.Groups[1].Value;
                // 5 haneli veya 1 ile başlayan model numaralarında nesil ilk iki hanedir (10-14)
                int gen = d.Length == 5 || d[0] == '1' ? int.Parse(d.Substring(0, 2)) : int.Parse(d.Substring(0, 1));
                return gen >= 8 ? 1 : 0; // 8. nesil ve üstü → Win11
            }
            if (Regex.IsMatch(n, @"core\(tm\) [3579] \d{3}")) return 1; // yeni adlandırma: Core 3/5/7/9
            if (Regex.IsMatch(n, @"core [3579] \d{3}")) return 1;
            // Group 1 is the first model digit: 3 or more passes; 2 fails only with a suffix
            // starting with u or h, or equal to g or ge, so "2700u" fails and "2700x" passes; 1 or
            // 0 fails.
            m = Regex.Match(n, @"ryzen\s*(?:\d|threadripper)\s*(?:pro\s*)?(\d)(\d)\d{2}([a-z]*)");
            if (m.Success)
            {
                int x = int.Parse(m.Groups[1].Value);
                string suf = m.Groups[3].Value;
                if (x >= 3) return 1;
                if (x == 2) return suf.StartsWith("u") || suf.StartsWith("h") || suf == "g" || suf == "ge" ? 0 : 1;
                return 0;
            }
            if (Regex.IsMatch(n, @"ryzen ai")) return 1;
            if (n.Contains("snapdragon")) return 1;
            // Older families are rejected only after the newer patterns above had their chance to
            // match.
            if (Regex.IsMatch(n, @"core\(tm\)2|pentium\(r\) (d|4|dual)|athlon|phenom|fx-|a\d+-\d{4}|core\(tm\) i[3579] cpu")) return 0;
            // Desteklenen Celeron/Pentium model aileleri
            if (Regex.IsMatch(n, @"(celeron|pentium).*(n4[0-9]{3}|n5[0-9]{3}|n6[0-9]{3}|j4[0-9]{3}|j5[0-9]{3}|j6[0-9]{3}|g5[0-9]{3}|g6[0-9]{3}|g7[0-9]{3}|7505|6805|n100|n200)")) return 1;
            if (Regex.IsMatch(n, @"intel\(r\) n\d{2,3}")) return 1; // Intel® N100/N150/N200/N355
            // Names from these families that are not in the supported list above return 0.
            if (Regex.IsMatch(n, @"(celeron|pentium|atom)")) return 0; // Diğer Celeron/Pentium/Atom
            if (Regex.IsMatch(n, @"xeon.*(e|w)-?(21\d\d|22\d\d|23\d\d|24\d\d|3\d\d\d)")) return 1; // modern Xeon (E-22xx vb.)
            // Names that match no pattern are reported as unknown.
            return -1;
        }
    }
}
