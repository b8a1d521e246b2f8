/*
 * Builds the upgrades page from Main.Info: a RAM card, advice cards for storage, CPU and GPU, and
 * a Windows 11 requirements checklist. While Info is null only the loading card is visible.
 * Otherwise Rebuild refills each card's title, rows and advice from Eval and then calls Relayout.
 * Arrange puts RAM on its own row, then pairs storage with Windows 11 and CPU with GPU through
 * RowOrStack.
 */
using System;
using System.Drawing;

namespace MiveZa {
    /// <summary>
    /// "Mejoras posibles": RAM, almacenamiento, CPU, GPU y requisitos de Windows 11.
    /// </summary>
    class UpgradePage : Page {
        TextCard loading = Loading.Card();
        RamCard ram = new RamCard();
        AdviceCard storage = new AdviceCard();
        AdviceCard cpu = new AdviceCard();
        AdviceCard gpu = new AdviceCard();
        CheckCard win11 = new CheckCard();

        public UpgradePage() {
            foreach (Card c in new Card[] { loading, ram, storage, cpu, gpu, win11 }) Add(c);
            ram.Icon = "\uE964";
            storage.Icon = "\uEDA2";
            cpu.Icon = "\uE950";
            gpu.Icon = "\uE7F4";
            win11.Icon = "\uE7EF";
        }

        public override string Glyph { get { return "\uEC7A"; } }
        public override string Caption { get { return Ui.L("Mejoras posibles", "Possible upgrades", "Melhorias possíveis"); } }

        public override void Rebuild() {
            SysInfo i = Main == null ? null : Main.Info;
            loading.Visible = i == null;
            // Every card except the loading card shares one visibility flag based on whether Info
            // exists.
            foreach (Card c in new Card[] { ram, storage, cpu, gpu, win11 }) c.Visible = i != null;
            if (i == null) { Loading.Set(loading); Relayout(); return; }

            // Memoria RAM
            ram.Title = Ui.L("Memoria RAM", "Memory (RAM)", "Memória RAM");
            ram.Subtitle = Ui.L("Ranuras de la placa y qué se le puede agregar", "Board slots and what can be added", "Slots da placa e o que dá para adicionar");
            ram.Info = i;
            ram.Advice = Eval.RamAdvice(i);
            // A caveat line is appended to the Advice returned by Eval.RamAdvice.
            ram.Advice.Lines.Add(Ui.L("El máximo que informa la placa (SMBIOS) a veces es menor al real: confírmalo en el manual del modelo antes de comprar.",
                "The maximum reported by the board (SMBIOS) is sometimes lower than the real one: confirm it in the model's manual before buying.",
                "O máximo informado pela placa (SMBIOS) às vezes é menor que o real: confirme no manual do modelo antes de comprar."));

            // Almacenamiento
            storage.Title = Ui.L("Almacenamiento", "Storage", "Armazenamento");
            // Rows are cleared before refilling, so repeated Rebuild calls do not pile up
            // duplicate rows. The same holds for the CPU and GPU cards.
            storage.Rows.Clear();
            foreach (DiskInfo d in i.Disks)
                storage.Rows.Add(new Kv(d.Name + (d.Letters != "" ? "  (" + d.Letters + ")" : ""),
                    Eval.DiskKind(d) + " · " + Ui.Size(d.Size)));
            // Slot usage 3 is shown as free in green and 4 as in use. Any other value shows "—".
            foreach (SlotInfo s in i.Slots)
                storage.Rows.Add(new Kv(Ui.L("Ranura ", "Slot ", "Slot ") + s.Name,
                    s.Usage == 3 ? Ui.L("Libre", "Free", "Livre") : s.Usage == 4 ? Ui.L("En uso", "In use", "Em uso") : "—",
                    s.Usage == 3 ? Ui.Green : Ui.Muted));
            storage.Advice = Eval.StorageAdvice(i);

            // CPU
            cpu.Title = Ui.L("Procesador", "Processor", "Processador");
            cpu.Rows.Clear();
            cpu.Rows.Add(new Kv(Ui.L("Modelo", "Model", "Modelo"), OverviewPage.ShortCpu(i.CpuName)));
            cpu.Rows.Add(new Kv("Socket", i.CpuSocket != "" ? i.CpuSocket : "—"));
            cpu.Rows.Add(new Kv(Ui.L("Núcleos / hilos", "Cores / threads", "Núcleos / threads"), i.Cores + " / " + i.Threads));
            cpu.Advice = Eval.CpuAdvice(i);

            // GPU
            gpu.Title = Ui.L("Tarjeta gráfica", "Graphics card", "Placa de vídeo");
            gpu.Rows.Clear();
            foreach (GpuInfo g in i.Gpus)
                gpu.Rows.Add(new Kv(g.Name.Replace("(TM)", "").Replace("(R)", ""), g.Vram > 0 ? Ui.Gb(g.Vram) : ""));
            gpu.Advice = Eval.GpuAdvice(i);

            // Windows 11
            win11.Title = Ui.L("Requisitos de Windows 11", "Windows 11 requirements", "Requisitos do Windows 11");
            win11.Items = Eval.Win11(i);
            // The verdict is derived from the items computed on the previous line, so these two
            // assignments must stay in this order.
            win11.Verdict = Eval.Win11Verdict(i, win11.Items);

            Relayout();
        }

        protected override int Arrange(int w, int y) {
            if (loading.Visible) return Row(y, w, loading);
            y = Row(y, w, ram);
            // The storage and Windows 11 cards go through RowOrStack together, with 1.10f and 1f
            // passed for the pair.
            y = RowOrStack(y, w, new Card[] { storage, win11 }, 1.10f, 1f);
            y = RowOrStack(y, w, new Card[] { cpu, gpu }, 1f, 1f);
            return y;
        }
    }
}
