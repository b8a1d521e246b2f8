/*
 * Checks the rule functions behind the pages and the report against hand-built hardware records:
 * disk, battery, RAM and Windows 11 verdicts, CPU and memory-type lookups, the short CPU name, and
 * Ui's size, number and time formatting. Each record is filled with only the fields a rule reads,
 * and the assertions pin the result kind plus, where wording matters, a fragment of the text.
 * Results come back as a Kind number, with 0 for good, 1 for caution and 2 for bad, as the disk
 * test's name and values show.
 */
using System.Collections.Generic;
using Xunit;

namespace MiveZa.Tests
{
    // The rules the pages and the report rest on.
    public class RulesTests
    {
        /// <summary>
        /// Ui.Lang is static, and the formatting test switches it to 0, so each test instance
        /// resets it to 1, the language the English text fragments below expect.
        /// </summary>
        public RulesTests() { Ui.Lang = 1; }

        /// <summary>
        /// Builds a machine with one module per size given, each with memory code 26 and speed
        /// 3200; for example Pc(8 * G, 32 * G, 2, 8 * G) is one 8 GB stick in a two-slot board that
        /// takes up to 32 GB.
        /// </summary>
        static SysInfo Pc(long ram, long max, int slots, params long[] modules)
        {
            var s = new SysInfo { RamTotal = ram, RamMax = max, RamSlots = slots };
            foreach (long m in modules) s.Modules.Add(new MemModule { Bytes = m, Type = 26, Speed = 3200 });
            return s;
        }

        /// <summary>
        /// One binary gigabyte, 2^30 = 1,073,741,824 bytes.
        /// </summary>
        const long G = 1L << 30;

        [Fact]
        public void DiskVerdictRanksBadOverCautionOverGood()
        {
            // A pending sector with a hot drive still yields 2: the worst finding wins.
            Assert.Equal(2, Eval.DiskVerdict(new DiskInfo { Health = 0, Smart = true, Pending = 1, Temp = 75 }).Kind);
            Assert.Equal(1, Eval.DiskVerdict(new DiskInfo { Health = 0, Smart = true, Temp = 70 }).Kind);
            // Low spare: within 10 points of the threshold.
            Assert.Equal(1, Eval.DiskVerdict(new DiskInfo { Health = 0, Smart = true, Spare = 20, SpareThreshold = 10 }).Kind);
            // Temperature bit alone is caution, the other critical-warning bits are bad.
            Assert.Equal(1, Eval.DiskVerdict(new DiskInfo { Health = 0, Smart = true, CriticalWarning = 2 }).Kind);
            Assert.Equal(2, Eval.DiskVerdict(new DiskInfo { Health = 0, Smart = true, CriticalWarning = 4 }).Kind);
            // Without SMART data the verdict stays good, and the detail tells the user to run as
            // admin.
            Check noSmart = Eval.DiskVerdict(new DiskInfo { Health = 0 });
            Assert.Equal(0, noSmart.Kind);
            Assert.Contains("admin", noSmart.Detail);
            // A Used value of 130 gives 0 life rather than a negative one, and a record with
            // nothing filled in gives -1.
            Assert.Equal(0, Eval.DiskLife(new DiskInfo { Used = 130 }));
            Assert.Equal(-1, Eval.DiskLife(new DiskInfo()));
        }

        [Fact]
        public void DiskKindReadsMediaAndBus()
        {
            // Bus 17 alone is enough for NVMe with Media left at its default, and an empty record
            // gives an empty string.
            Assert.Equal("SSD NVMe", Eval.DiskKind(new DiskInfo { Bus = 17 }));
            Assert.Equal("HDD SATA", Eval.DiskKind(new DiskInfo { Media = 3, Bus = 11 }));
            Assert.Equal("", Eval.DiskKind(new DiskInfo()));
        }

        [Fact]
        public void BatteryVerdictFollowsHealthThresholds()
        {
            // With a design capacity of 0 no health ratio exists, and the kind is 3 whatever Full
            // says.
            Assert.Equal(3, Eval.BatteryVerdict(new BatteryInfo { Design = 0, Full = 40000 }).Kind);
            Assert.Equal(0, Eval.BatteryVerdict(new BatteryInfo { Design = 50000, Full = 52000 }).Kind);
            // 52000 of 50000 is 104 %, shown as 100 %.
            Assert.Contains("100 %", Eval.BatteryVerdict(new BatteryInfo { Design = 50000, Full = 52000 }).Detail);
            // The caution band ends at exactly 60 %: 30000/50000 is caution, while 29999/50000,
            // about 59.998 %, is bad.
            Assert.Equal(1, Eval.BatteryVerdict(new BatteryInfo { Design = 50000, Full = 30000 }).Kind);
            Assert.Equal(2, Eval.BatteryVerdict(new BatteryInfo { Design = 50000, Full = 29999 }).Kind);
        }

        [Fact]
        public void RamAdviceOffersFreeSlotsOrASwap()
        {
            // One 8 GB stick in two slots with a 32 GB ceiling leaves one slot, suggested at 16 GB
            // (32 / 2 per slot), and one stick also means single channel.
            Advice free = Eval.RamAdvice(Pc(8 * G, 32 * G, 2, 8 * G));
            Assert.Equal(0, free.Kind);
            Assert.Contains(free.Lines, l => l.Contains("1 free slot") && l.Contains("16 GB"));
            Assert.Contains(free.Lines, l => l.Contains("single channel"));

            // Both slots are full with 4 and 8 GB, so swapping the smaller one for 16 GB gives 8 +
            // 16 = 24 GB.
            Advice swap = Eval.RamAdvice(Pc(12 * G, 32 * G, 2, 4 * G, 8 * G));
            Assert.Contains(swap.Lines, l => l.Contains("swap the 4 GB module for a 16 GB one to get 24 GB"));
            Assert.Contains(swap.Lines, l => l.Contains("different sizes"));

            // Both slots filled up to the 16 GB maximum leaves nothing to add, which is caution; a
            // maximum of 0 gives kind 3.
            Advice full = Eval.RamAdvice(Pc(16 * G, 16 * G, 2, 8 * G, 8 * G));
            Assert.Equal(1, full.Kind);
            Assert.Equal(3, Eval.RamAdvice(Pc(8 * G, 0, 1, 8 * G)).Kind);
        }

        [Fact]
        public void Win11VerdictSeparatesHardFailuresFromUnknowns()
        {
            // The system object is changed step by step, so each assertion sees all earlier
            // changes.
            var s = new SysInfo { CpuName = "Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz", Cores = 4, MaxMhz = 1800,
                RamTotal = 8 * G, Uefi = true, SecureBoot = 1, Tpm = 2 };
            s.Disks.Add(new DiskInfo { Size = 256L * 1000 * 1000 * 1000, IsBoot = true });
            Assert.Equal(0, Eval.Win11Verdict(s, Eval.Win11(s)).Kind);
            // A Tpm of -1 lowers the verdict only to caution, not to a failure.
            s.Tpm = -1;
            Assert.Equal(1, Eval.Win11Verdict(s, Eval.Win11(s)).Kind);
            s.SecureBoot = 0; s.Uefi = false;
            List<Check> l = Eval.Win11(s);
            Assert.Equal(2, l.Find(c => c.Name == "Secure Boot").Kind);
            Assert.Equal(2, Eval.Win11Verdict(s, l).Kind);
            // The list l was built before OsBuild changed, and Win11Verdict reads the build from s
            // itself to add the "anyway" wording.
            s.OsBuild = 22631;
            Assert.Contains("anyway", Eval.Win11Verdict(s, l).Detail);
        }

        /// <summary>
        /// CpuWin11 returns 1, 0, or -1 for a name it cannot place; the 2700U and 2700X differ only
        /// by suffix yet get different answers.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) i7-8550U CPU @ 1.80GHz", 1)]
        [InlineData("Intel(R) Core(TM) i7-7700HQ CPU @ 2.80GHz", 0)]
        [InlineData("Intel(R) Core(TM) i5-10210U CPU @ 1.60GHz", 1)]
        [InlineData("Intel(R) Core(TM) Ultra 7 155H", 1)]
        [InlineData("AMD Ryzen 7 2700U with Radeon Vega Mobile Gfx", 0)]
        [InlineData("AMD Ryzen 7 2700X Eight-Core Processor", 1)]
        [InlineData("AMD Ryzen 5 1600 Six-Core Processor", 0)]
        [InlineData("Intel(R) Celeron(R) N4020 CPU @ 1.10GHz", 1)]
        [InlineData("Intel(R) Celeron(R) CPU N3060 @ 1.60GHz", 0)]
        [InlineData("Some Future Chip", -1)]
        public void CpuWin11(string name, int expected) { Assert.Equal(expected, HwInfo.CpuWin11(name)); }

        [Fact]
        public void MemTypeNameUsesTheCodeThenTheSpeed()
        {
            // A known code decides by itself; codes 0 and 2 fall back on the speed, and with no
            // speed either the result is empty.
            Assert.Equal("DDR4", HwInfo.MemTypeName(26, 0));
            Assert.Equal("LPDDR5", HwInfo.MemTypeName(35, 6400));
            Assert.Equal("DDR5", HwInfo.MemTypeName(0, 5600));
            Assert.Equal("DDR4", HwInfo.MemTypeName(2, 3200));
            Assert.Equal("", HwInfo.MemTypeName(0, 0));
        }

        /// <summary>
        /// ShortCpu strips the (R) and (TM) marks, "CPU", the clock and the core-count tail, and
        /// collapses runs of spaces, but keeps a "with Radeon Graphics" tail.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz", "Intel Core i5-8250U")]
        [InlineData("AMD Ryzen 5 3600 6-Core Processor", "AMD Ryzen 5 3600")]
        [InlineData("Intel(R) Core(TM) i7 CPU         920  @ 2.67GHz", "Intel Core i7 920")]
        [InlineData("AMD Ryzen 7 5800H with Radeon Graphics", "AMD Ryzen 7 5800H with Radeon Graphics")]
        public void ShortCpu(string name, string expected) { Assert.Equal(expected, OverviewPage.ShortCpu(name)); }

        [Fact]
        public void UiFormatsSizesAndTimes()
        {
            Assert.Equal("8 GB", Ui.Gb(8 * G));
            // Gb divides by 2^30: 17034395648 / 1073741824 is about 15.86, shown as 15.9 GB, and
            // half a gigabyte falls back to MB.
            Assert.Equal("15.9 GB", Ui.Gb(17034395648));
            Assert.Equal("512 MB", Ui.Gb(512L << 20));
            Assert.Equal("512 GB", Ui.Size(512110190592));
            Assert.Equal("1 TB", Ui.Size(1000204886016));
            // Size divides by powers of 1000, so 2 * G, 2,147,483,648 bytes, reads as 2.1 GB.
            Assert.Equal("2.1 GB", Ui.Size(2 * G));
            Assert.Equal("4,800", Ui.Num(4800));
            Assert.Equal("12.5", Ui.Num(12.5, 1));
            // Language 0 swaps the separators: a dot groups thousands and a comma marks decimals.
            Ui.Lang = 0;
            Assert.Equal("4.800", Ui.Num(4800));
            Assert.Equal("12,5 GB", Ui.Size(12.5e9));
            Assert.Equal("51 s", Ui.Time(51.2));
            Assert.Equal("3 min 20 s", Ui.Time(200));
            // 19800 s is 5.5 h, shown in hours and minutes; 200 s is shown in minutes and seconds.
            Assert.Equal("5 h 30 min", Ui.Time(19800));
        }
    }
}
