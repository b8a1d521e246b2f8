/*
 * Holds one machine's collected identity, board, OS, CPU, memory, storage, display, slot, security
 * and battery facts as public fields that start at empty, zero or negative defaults until
 * something fills them. Computed properties derive memory type, speed and form, the Windows 11
 * check and the system disk from those fields at each read.
 */
using System;
using System.Collections.Generic;

namespace MiveZa {

    internal class SysInfo {
        // identity
        public string Maker = "";
        public string Model = "";
        public string Serial = "";
        public bool   Laptop = false;
        // board
        public string BoardMaker = "";
        public string Board = "";
        public string BiosVer = "";
        public string BiosDate = "";
        // os
        public string OsName = "";
        public string OsDisplay = "";
        public string OsArch = "";
        public int    OsBuild = 0;
        public int    OsUbr = 0;
        public DateTime OsInstall;
        public int    Activation = -2;
        // cpu
        public string CpuName = "";
        public int    Cores = 0;
        public int    Threads = 0;
        public int    MaxMhz = 0;
        public string CpuSocket = "";
        public string CpuMaker = "";
        // ram
        public long   RamTotal = 0;
        public long   RamMax = 0;     // board cap
        public int    RamSlots = 0;
        public List<MemModule> Modules = new List<MemModule>();
        // storage
        public List<DiskInfo> Disks = new List<DiskInfo>();
        // devices
        public List<GpuInfo> Gpus = new List<GpuInfo>();
        public List<string> Screens = new List<string>();
        // slots
        public List<SlotInfo> Slots = new List<SlotInfo>();
        // security
        public bool Uefi = false;
        public int  SecureBoot = -1;
        public int  Tpm = -1;
        // extras
        public BatteryInfo Battery = new BatteryInfo();
        public bool Admin = false;

        /// <summary>
        /// A build number of 22000 or higher counts as Windows 11, so 19045 gives false and 22631
        /// gives true.
        /// </summary>
        public bool IsWin11 { get { return OsBuild >= 22000; } }

        /// <summary>
        /// Walks modules in list order and returns the first non-empty name from
        /// HwInfo.MemTypeName, or an empty string when there are no modules or none yields a name.
        /// </summary>
        public string RamType {
            get {
                foreach (MemModule m in Modules) {
                    string n = HwInfo.MemTypeName(m.Type, m.Speed);
                    if (n != "") return n;
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the fastest module's Speed, so modules at 2400 and 3200 give 3200, and no
        /// modules give 0.
        /// </summary>
        public int RamSpeed {
            get {
                int sp = 0;
                foreach (MemModule m in Modules)
                    sp = Math.Max(sp, m.Speed);
                return sp;
            }
        }

        /// <summary>
        /// Order matters: any module with FormFactor 12 returns true, even alongside an 8. With no
        /// modules, the answer falls back to Laptop. Otherwise any 8 returns false, and if neither
        /// value appears, Laptop decides.
        /// </summary>
        public bool SoDimm {
            get {
                foreach (MemModule m in Modules)
                    if (m.FormFactor == 12) return true;
                if (Modules.Count == 0) return Laptop;
                foreach (MemModule m in Modules)
                    if (m.FormFactor == 8) return false;
                return Laptop;
            }
        }

        /// <summary>
        /// Returns the first disk in list order flagged IsBoot or carrying "C:", else the first
        /// disk, or null when Disks is empty.
        /// </summary>
        public DiskInfo SystemDisk {
            get {
                foreach (DiskInfo d in Disks)
                    if (d.IsBoot || d.Letters.Contains("C:")) return d;
                return Disks.Count > 0 ? Disks[0] : null;
            }
        }
    }
}
