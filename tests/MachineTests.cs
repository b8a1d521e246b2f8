/*
 * Builds a fake machine for each test in its own temporary folder, holding WMI instances, NVMe
 * health logs and a battery report. It then checks what HwInfo, Eval, Report and the form's sensor
 * monitor make of that machine. Each test calls Host first to write the files. Parallel runs are
 * turned off for the whole assembly because MIVEZA_HOST is shared by the process, so concurrent
 * tests would read each other's folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiveZa.Tests
{
    // The hardware pages, the report and the summary, read through HwInfo from host folders
    // written here (MIVEZA_HOST points the WMI and powercfg stand-ins at them).
    public class MachineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder of its own. The
        /// GUID keeps these folders from colliding.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "miveza-host-" + Guid.NewGuid().ToString("N"));

        public MachineTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("MIVEZA_HOST", dir);
            Ui.Lang = 1;
        }

        public void Dispose()
        {
            // Clearing the variable lets later readers fall back to their default host folder. The
            // folder is then deleted together with its files.
            Environment.SetEnvironmentVariable("MIVEZA_HOST", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Host replaces the word HEALTH with the second disk's HealthStatus. The two modules, of 4
        /// and 8 GiB, add up to the 12 GB asserted. MaxCapacity is given in kilobytes, so 33554432
        /// / 1048576 = 32 GB.
        /// </summary>
        const string Wmi = @"
[root\cimv2:Win32_ComputerSystem]
Manufacturer = Acme
Model = Book 14
PCSystemType: uint16 = 2
[root\cimv2:Win32_OperatingSystem]
Caption = Microsoft Windows 10 Pro
BuildNumber = 19045
InstallDate: datetime = 20210314093015.000000+000
[root\cimv2:Win32_Processor]
Name = Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz
NumberOfCores: uint32 = 4
NumberOfLogicalProcessors: uint32 = 8
MaxClockSpeed: uint32 = 1800
[root\cimv2:Win32_PhysicalMemoryArray]
MaxCapacity: uint32 = 33554432
MemoryDevices: uint16 = 2
Use: uint16 = 3
[root\cimv2:Win32_PhysicalMemory]
Capacity: uint64 = 4294967296
Speed: uint32 = 2400
SMBIOSMemoryType: uint32 = 26
FormFactor: uint16 = 12
[root\cimv2:Win32_PhysicalMemory]
Capacity: uint64 = 8589934592
Speed: uint32 = 2400
SMBIOSMemoryType: uint32 = 26
FormFactor: uint16 = 12
[root\cimv2:SoftwareLicensingProduct]
ApplicationID = 55c92734-d682-4d71-983e-d6ec3f16059f
PartialProductKey = ABCDE
LicenseStatus: uint32 = 1
[root\Microsoft\Windows\Storage:MSFT_PhysicalDisk]
DeviceId = 0
FriendlyName = Fast SSD
MediaType: uint16 = 4
BusType: uint16 = 17
Size: uint64 = 256060514304
HealthStatus: uint16 = 0
[root\Microsoft\Windows\Storage:MSFT_PhysicalDisk]
DeviceId = 1
FriendlyName = Old HDD
MediaType: uint16 = 3
BusType: uint16 = 11
Size: uint64 = 1000204886016
HealthStatus: uint16 = HEALTH
[root\Microsoft\Windows\Storage:MSFT_Disk]
Number: uint32 = 0
IsBoot: bool = true
[root\Microsoft\Windows\Storage:MSFT_Partition]
DiskNumber: uint32 = 0
DriveLetter: char16 = C
[root\wmi:BatteryStatus]
Discharging: bool = true
DischargeRate: sint32 = 9800
[root\wmi:MSAcpi_ThermalZoneTemperature]
CurrentTemperature: uint32 = 3332
";

        const string Disks = @"
[PhysicalDrive0]
Temperature = 41
CriticalWarning = 0
AvailableSpare = 100
AvailableSpareThreshold = 10
PercentageUsed = 7
DataUnitsRead = 3000000
DataUnitsWritten = 2000000
PowerCycles = 900
PowerOnHours = 2500
UnsafeShutdowns = 12
MediaErrors = 0
[PhysicalDrive1]
Temperature = 47
";

        /// <summary>
        /// diskHealth is written over HEALTH. full sets both the battery's present full-charge
        /// capacity and its latest history entry. Against the design capacity of 50000, a full of
        /// 45000 gives the 90 % health asserted.
        /// </summary>
        void Host(int diskHealth, int full)
        {
            File.WriteAllText(Path.Combine(dir, "wmi.txt"), Wmi.Replace("HEALTH", diskHealth.ToString()));
            File.WriteAllText(Path.Combine(dir, "disks.txt"), Disks);
            File.WriteAllText(Path.Combine(dir, "battery-report.xml"),
                "<BatteryReport xmlns='http://schemas.microsoft.com/battery/2012'><Batteries><Battery>" +
                "<Manufacturer>ACME</Manufacturer><Chemistry>LION</Chemistry><DesignCapacity>50000</DesignCapacity>" +
                "<FullChargeCapacity>" + full + "</FullChargeCapacity><CycleCount>400</CycleCount></Battery></Batteries>" +
                "<History><HistoryEntry LocalEndDate='2025-01-01T00:00:00' DesignCapacity='50000' FullChargeCapacity='49000'/>" +
                "<HistoryEntry LocalEndDate='2026-01-01T00:00:00' DesignCapacity='50000' FullChargeCapacity='" + full + "'/></History></BatteryReport>");
        }

        /// <summary>
        /// Builds the form without showing it and sets its machine data, activation state and
        /// battery directly from the host files.
        /// </summary>
        MainForm Loaded()
        {
            var f = new MainForm();
            f.Info = HwInfo.Collect();
            f.Info.Activation = HwInfo.Activation();
            f.Battery = HwInfo.Battery();
            return f;
        }

        [Fact]
        public void ReportAndSummaryCarryTheMachine()
        {
            Host(0, 45000);
            using (MainForm f = Loaded())
            {
                string html = System.Net.WebUtility.HtmlDecode(Report.Html(f)), text = Report.Text(f);
                Assert.Contains("<h1>Book 14</h1>", html);
                Assert.Contains("Acme · Laptop", html);
                Assert.Contains("Intel Core i5-8250U · 4/8", html);
                Assert.Contains("12 GB DDR4", html);
                Assert.Contains("Fast SSD · SSD NVMe · 256 GB", html);
                Assert.Contains("Windows 10 Pro · build 19045", html);
                Assert.Contains("class=\"ok\">Activated", html);
                Assert.Contains("Installed on", html);
                Assert.StartsWith("Book 14" + Environment.NewLine, text);
                Assert.Contains("• RAM: 12 GB DDR4 2400 MHz · 2/2 slots · max 32 GB", text);
                Assert.Contains("• Battery: 90 % health, 400 cycles", text);
            }
        }

        [Fact]
        public void UpgradesFollowTheSlotsAndTheBootDisk()
        {
            Host(0, 45000);
            SysInfo s = HwInfo.Collect();
            // RamSlots matches MemoryDevices = 2. FormFactor 12 (SODIMM) and PCSystemType 2
            // (mobile) in the WMI data match the SoDimm and Laptop flags.
            Assert.Equal(2, s.RamSlots);
            Assert.True(s.SoDimm && s.Laptop);
            Assert.Equal(0, Eval.StorageAdvice(s).Kind);
        }

        [Fact]
        public void AFailingDiskTurnsItsVerdictBad()
        {
            Host(2, 45000);
            SysInfo s = HwInfo.Collect();
            Assert.Equal(new[] { "Fast SSD", "Old HDD" }, s.Disks.Select(d => d.Name));
            // The letter comes from the MSFT_Partition entry whose DiskNumber is 0.
            Assert.Equal("C:", s.Disks[0].Letters);
            Assert.Equal(0, Eval.DiskVerdict(s.Disks[0]).Kind);
            // Host(2, …) sets Old HDD's HealthStatus to 2, and its verdict Kind becomes 2. Fast
            // SSD's status of 0 keeps its Kind at 0.
            Assert.Equal(2, Eval.DiskVerdict(s.Disks[1]).Kind);
        }

        [Fact]
        public void NvmeRowsComeFromItsHealthLog()
        {
            Host(0, 45000);
            DiskInfo d = HwInfo.Collect().Disks[0];
            Assert.True(d.Smart);
            Assert.Equal(new long[] { 41, 0, 100, 10, 7, 900, 2500, 12, 0 },
                new long[] { d.Temp, d.CriticalWarning, d.Spare, d.SpareThreshold, d.Used, d.PowerCycles, d.Hours, d.Unsafe, d.MediaErrors });
            // NVMe counts data in units of 512000 bytes. So 3000000 units are 1.536e12 bytes, or
            // 1.536 TB, and 2000000 units are 1.024 TB.
            Assert.Equal(1.536, d.TbRead, 3);
            Assert.Equal(1.024, d.TbWritten, 3);
        }

        [Fact]
        public void BatteryReadsItsCapacityHistoryAndLiveRate()
        {
            Host(0, 25000);
            Assert.Equal(new[] { "2025 49000", "2026 25000" }, HwInfo.Battery().History.Select(h => h.Date.Year + " " + h.Full));
            // Discharging is true in the WMI data, and the rate comes back as −9800, the
            // DischargeRate of 9800 with its sign turned.
            Assert.Equal(-9800, HwInfo.BatteryRate());
        }

        [Fact]
        public void MonitorReadsTheThermalZoneAndEachDisk()
        {
            Host(0, 45000);
            using (var f = new MainForm())
            {
                f.Show();
                DateTime end = DateTime.Now.AddSeconds(10);
                // A sensor still reading NaN has no value yet. The loop pumps messages for up to
                // 10 seconds, until three temperatures have come in.
                Func<Sensor[]> read = () => f.Sensors.All.Where(x => x.IsTemp && !float.IsNaN(x.Value)).ToArray();
                while (read().Length < 3 && DateTime.Now < end) Application.DoEvents();
                // The thermal zone reports 3332 tenths of a kelvin, and 333.2 − 273.15 = 60.05 °C,
                // which rounds to 60. The disks' 41 and 47 come from disks.txt.
                Assert.Equal(new[] { "Processor temperature 60", "Fast SSD 41", "Old HDD 47" },
                    read().Select(x => x.Name + " " + Math.Round(x.Value)));
            }
        }
    }
}
