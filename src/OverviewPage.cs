using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiveZa
{
    /// <summary>
    /// "Resumen": the device with its report buttons, and a tile per part that opens its page.
    /// </summary>
    class OverviewPage : Page
    {
        TextCard loading = Loading.Card();
        HeroCard hero = new HeroCard();
        TileCard cpu = new TileCard(), ram = new TileCard(), disks = new TileCard();
        TileCard gpu = new TileCard(), battery = new TileCard(), windows = new TileCard();

        public OverviewPage()
        {
            foreach (Card c in new Card[] { loading, hero, cpu, ram, disks, gpu, battery, windows }) Add(c);
            hero.Export.Click += delegate { Main.ExportReport(); };
            hero.Copy.Click += delegate { Main.CopySummary(); };
            cpu.Icon = "\uE950"; cpu.Clicked = () => Main.ShowPage<MonitorPage>();
            ram.Icon = "\uE964"; ram.Clicked = () => Main.ShowPage<UpgradePage>();
            disks.Icon = "\uEDA2"; disks.Clicked = () => Main.ShowPage<DisksPage>();
            gpu.Icon = "\uE7F4"; gpu.Clicked = () => Main.ShowPage<UpgradePage>();
            battery.Icon = "\uEBB5"; battery.Clicked = () => Main.ShowPage<BatteryPage>();
            windows.Icon = "\uE7EF"; windows.Clicked = () => Main.ShowPage<UpgradePage>();
        }

        public override string Glyph { get { return "\uE80F"; } }
        public override string Caption { get { return Ui.L("Resumen", "Overview", "Resumo"); } }

        /// <summary>
        /// The processor name without trademarks, "CPU", the clock and the core count:
        /// "Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz" gives "Intel Core i5-8250U".
        /// </summary>
        public static string ShortCpu(string name)
        {
            string s = Regex.Replace(name ?? "", @"\((R|TM)\)|\bCPU\b|@\s*[\d.]+\s*GHz|\b\d+-Core Processor\b", " ", RegexOptions.IgnoreCase);
            return Regex.Replace(s, @"\s+", " ").Trim();
        }

        public override void Rebuild()
        {
            hero.Export.Text = Ui.L("Exportar informe", "Export report", "Exportar relatório");
            hero.Copy.Text = Ui.L("Copiar resumen", "Copy summary", "Copiar resumo");
            // The card places its buttons on resize, so new texts need a fresh size.
            hero.Size = System.Drawing.Size.Empty;
            SysInfo i = Main == null ? null : Main.Info;
            loading.Visible = i == null;
            foreach (Card c in new Card[] { hero, cpu, ram, disks, gpu, battery, windows }) c.Visible = i != null;
            if (i == null) { Loading.Set(loading); Relayout(); return; }

            hero.DeviceName = i.Model;
            hero.Line = (i.Maker != "" ? i.Maker + " · " : "") + Eval.PcType(i) +
                (i.Serial != "" ? " · " + Ui.L("N.º de serie ", "Serial ", "N.º de série ") + i.Serial : "");

            cpu.Label = Ui.L("Procesador", "Processor", "Processador");
            cpu.Value = ShortCpu(i.CpuName);
            cpu.Sub = i.Cores + Ui.L(" núcleos · ", " cores · ", " núcleos · ") + i.Threads + Ui.L(" hilos", " threads", " threads") +
                (i.MaxMhz > 0 ? " · " + Ui.Num(i.MaxMhz / 1000.0, 1) + " GHz" : "");

            ram.Label = Ui.L("Memoria RAM", "Memory", "Memória RAM");
            ram.Value = (Ui.Gb(i.RamTotal) + " " + i.RamType).Trim();
            ram.Sub = i.Modules.Count + " / " + i.RamSlots + Ui.L(" ranuras ocupadas", " slots used", " slots ocupados");

            // The tile takes the colour of the worst disk.
            Check worst = i.Disks.Select(Eval.DiskVerdict).OrderByDescending(v => v.Kind).FirstOrDefault();
            DiskInfo sys = i.SystemDisk;
            disks.Label = Ui.L("Discos", "Disks", "Discos");
            disks.Value = sys == null ? "—" : (Eval.DiskKind(sys) + " · " + Ui.Size(sys.Size)).Trim(' ', '·');
            disks.Sub = i.Disks.Count + Ui.L(" disco(s) · salud: ", " disk(s) · health: ", " disco(s) · saúde: ") + (worst == null ? "—" : worst.Name);
            disks.Tint = worst == null ? Ui.Accent : Ui.Kind(worst.Kind)[3];

            gpu.Label = Ui.L("Gráfica", "Graphics", "Placa de vídeo");
            gpu.Value = i.Gpus.Count > 0 ? i.Gpus[0].Name.Replace("(TM)", "").Replace("(R)", "") : "—";
            gpu.Sub = string.Join("  ·  ", i.Screens.ToArray());

            BatteryInfo b = Main.Battery;
            battery.Label = Ui.L("Batería", "Battery", "Bateria");
            double health = Eval.BatteryHealth(b);
            battery.Value = b == null ? "…" : !b.Present ? Ui.L("Sin batería", "No battery", "Sem bateria")
                : health >= 0 ? Ui.Num(Math.Min(100, health)) + Ui.L(" % de salud", " % health", " % de saúde") : "—";
            Check bv = b != null && b.Present ? Eval.BatteryVerdict(b) : null;
            battery.Sub = bv == null ? "" : bv.Name;
            battery.Tint = bv == null ? Ui.Accent : Ui.Kind(bv.Kind)[3];

            Check w11 = Eval.Win11Verdict(i, Eval.Win11(i));
            windows.Label = "Windows";
            windows.Value = Eval.WinVersion(i);
            windows.Sub = Eval.ActivationText(i.Activation) + " · " + w11.Name;
            Relayout();
        }

        protected override int Arrange(int w, int y)
        {
            if (loading.Visible) return Row(y, w, loading);
            y = Row(y, w, hero);
            y = Row(y, w, cpu, ram, disks);
            return Row(y, w, gpu, battery, windows);
        }
    }
}
