/*
 * Builds a standalone HTML report and a short plain-text summary from the hardware data, battery
 * state and test results held by a MainForm. Html appends everything to one StringBuilder in
 * reading order, so each section's opening div is closed by a later append and sections cannot be
 * reordered without moving those closing tags too. Rows are built as string arrays with R, turned
 * into tables by Table, and verdicts from Eval become coloured boxes through Box and Cls. Text
 * gives a bullet summary from the same data with no markup. Every visible phrase is written in
 * three wordings and passed through L.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace MiveZa
{
    /// <summary>
    /// Holds no state; each call reads the form's current data, so the report reflects whatever was
    /// collected or tested before the call.
    /// </summary>
    internal static class Report
    {
        /// <summary>
        /// Forwards the Spanish, English and Portuguese wordings, in that order, to Ui.L.
        /// </summary>
        static string L(string es, string en, string pt) { return Ui.L(es, en, pt); }
        /// <summary>
        /// HTML-encodes text for the page, turning null into an empty string so callers can pass
        /// possibly missing fields without checks.
        /// </summary>
        static string E(string s) { return WebUtility.HtmlEncode(s ?? ""); }

        /// <summary>
        /// Inline stylesheet, so the saved page needs no other files. The classes ok, warn and bad
        /// colour table values, box.k0 to k3 give the green, amber, red and indigo verdict boxes,
        /// and the media rules collapse the grid to one column on narrow screens and drop the grey
        /// background when printing.
        /// </summary>
        static string Css()
        {
            return
"*{box-sizing:border-box}body{margin:0;background:#f3f4fa;font-family:'Segoe UI',system-ui,sans-serif;color:#111827}\n" +
".head{background:linear-gradient(90deg,#5b5eec,#818cf8);color:#fff;padding:28px 40px}\n" +
".head h1{margin:0;font-size:28px;font-weight:600}.head p{margin:6px 0 0;opacity:.92}\n" +
".wrap{max-width:1000px;margin:0 auto;padding:24px}\n" +
".card{background:#fff;border:1px solid #e5e7eb;border-radius:16px;padding:20px 24px;margin-bottom:18px;break-inside:avoid}\n" +
".card h2{margin:0 0 12px;font-size:19px;font-weight:600}\n" +
"table{width:100%;border-collapse:collapse}td{padding:8px 0;border-bottom:1px solid #e5e7eb;vertical-align:top}\n" +
"td:first-child{color:#4b5563;width:42%}td:last-child{text-align:right}\n" +
".ok{color:#047857;font-weight:600}.warn{color:#b45309;font-weight:600}.bad{color:#b91c1c;font-weight:600}\n" +
".box{border-radius:12px;padding:12px 16px;margin-top:12px}.box b{display:block;margin-bottom:4px}\n" +
".box.k0{background:#ecfdf5;border:1px solid #a7f3d0}.box.k1{background:#fffbeb;border:1px solid #fde68a}" +
".box.k2{background:#fef2f2;border:1px solid #fecaca}.box.k3{background:#eef0ff;border:1px solid #c7d2fe}\n" +
".box ul{margin:6px 0 0;padding-left:20px}.grid{display:grid;grid-template-columns:1fr 1fr;gap:18px}\n" +
".foot{color:#6b7280;font-size:13px;text-align:center;padding:10px 0 30px}\n" +
"@media(max-width:760px){.grid{grid-template-columns:1fr}}@media print{body{background:#fff}.card{border-color:#ddd}}";
        }

        /// <summary>
        /// Maps a verdict kind to a value-cell class. Any kind other than Alert, Warn or OK gives
        /// an empty string, which Table then turns into no class attribute at all.
        /// </summary>
        static string Cls(int kind) { return kind == Ui.Alert ? "bad" : kind == Ui.Warn ? "warn" : kind == Ui.OK ? "ok" : ""; }

        /// <summary>
        /// Each row is label, value and an optional CSS class for the value cell. The label and
        /// value are HTML-encoded, and a missing or empty third entry leaves the cell unstyled.
        /// </summary>
        static void Table(StringBuilder sb, List<string[]> rows)
        {
            sb.Append("<table>");
            foreach (var r in rows)
                sb.Append("<tr><td>").Append(E(r[0])).Append("</td><td")
                  .Append(r.Length > 2 && r[2] != "" ? " class=\"" + r[2] + "\"" : "").Append(">").Append(E(r[1])).Append("</td></tr>");
            sb.Append("</table>");
        }

        /// <summary>
        /// The kind number becomes the box class suffix, for example kind 2 gives "box k2" with the
        /// red styling. Null or empty lines are dropped first. A single remaining line is written
        /// as plain text, several become a bullet list, and none leaves only the bold title.
        /// </summary>
        static void Box(StringBuilder sb, int kind, string title, IEnumerable<string> lines)
        {
            sb.Append("<div class=\"box k").Append(kind).Append("\"><b>").Append(E(title)).Append("</b>");
            var ls = lines == null ? new List<string>() : lines.Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (ls.Count == 1) sb.Append(E(ls[0]));
            else if (ls.Count > 1)
            {
                sb.Append("<ul>");
                foreach (var l in ls) sb.Append("<li>").Append(E(l)).Append("</li>");
                sb.Append("</ul>");
            }
            sb.Append("</div>");
        }

        /// <summary>
        /// Shorthand for a two-cell table row with no styling.
        /// </summary>
        static string[] R(string a, string b) { return new[] { a, b }; }
        /// <summary>
        /// Same as above, with a third entry naming the CSS class for the value cell.
        /// </summary>
        static string[] R(string a, string b, string c) { return new[] { a, b, c }; }

        /// <summary>
        /// Assembles the full page: a header, a two-column grid with components and system, then
        /// the RAM, disks, battery and tests cards, and a footer. The battery and tests cards
        /// appear only when there is data for them.
        /// </summary>
        public static string Html(MainForm f)
        {
            var info = f.Info;
            var sb = new StringBuilder();
            // The page's lang attribute comes from the current UI language's code.
            sb.Append("<!doctype html><html lang=\"").Append(Ui.LangCodes[Ui.Lang]).Append("\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">");
            sb.Append("<title>").Append(E(L("Informe del equipo", "PC report", "Relatório do computador") + " · " + info.Model)).Append("</title><style>").Append(Css()).Append("</style></head><body>");
            // The maker and serial parts are left out when empty, so the subtitle never shows a
            // dangling separator.
            sb.Append("<div class=\"head\"><h1>").Append(E(info.Model)).Append("</h1><p>")
              .Append(E((info.Maker != "" ? info.Maker + " · " : "") + Eval.PcType(info) + (info.Serial != "" ? " · " + L("N.º de serie ", "Serial ", "N.º de série ") + info.Serial : ""))).Append("<br>")
              .Append(E(L("Informe generado el ", "Report generated on ", "Relatório gerado em ") + DateTime.Now.ToString("g", Ui.Culture) + " · MiveZa " + MainForm.AppName)).Append("</p></div><div class=\"wrap\">");

            // ---- Columna de componentes ----
            sb.Append("<div class=\"grid\"><div class=\"card\"><h2>").Append(E(L("Componentes", "Components", "Componentes"))).Append("</h2>");
            var comp = new List<string[]>();
            // Cores and threads are shown as a pair, for example "4/8".
            comp.Add(R(L("Procesador", "Processor", "Processador"), OverviewPage.ShortCpu(info.CpuName) + " · " + info.Cores + "/" + info.Threads));
            comp.Add(R(L("Memoria RAM", "Memory", "Memória RAM"), Ui.Gb(info.RamTotal) + " " + info.RamType + (info.RamSpeed > 0 ? " · " + info.RamSpeed + " MHz" : "")));
            foreach (var g in info.Gpus) comp.Add(R(L("Gráfica", "Graphics", "Placa de vídeo"), g.Name + (g.Vram > 0 ? " · " + Ui.Gb(g.Vram) : "")));
            foreach (var d in info.Disks) comp.Add(R(L("Disco", "Disk", "Disco"), d.Name + " · " + Eval.DiskKind(d) + " · " + Ui.Size(d.Size)));
            foreach (var s in info.Screens) comp.Add(R(L("Pantalla", "Display", "Tela"), s));
            comp.Add(R(L("Placa madre", "Motherboard", "Placa-mãe"), (info.BoardMaker + " " + info.Board).Trim()));
            comp.Add(R("BIOS", info.BiosVer + (info.BiosDate != "" ? " (" + info.BiosDate + ")" : "")));
            Table(sb, comp);

            // ---- Sistema ----
            sb.Append("</div><div class=\"card\"><h2>").Append(E(L("Sistema", "System", "Sistema"))).Append("</h2>");
            var sys = new List<string[]>();
            sys.Add(R("Windows", Eval.WinVersion(info) + " · build " + info.OsBuild));
            // Activation value 1 is styled ok and 0 bad. Any other value gets no colour.
            sys.Add(R(L("Activación", "Activation", "Ativação"), Eval.ActivationText(info.Activation), info.Activation == 1 ? "ok" : info.Activation == 0 ? "bad" : ""));
            // The year check skips unset install dates, such as the default DateTime in year 1,
            // instead of printing a meaningless date.
            if (info.OsInstall.Year > 2000) sys.Add(R(L("Instalado el", "Installed on", "Instalado em"), info.OsInstall.ToString("d", Ui.Culture)));
            sys.Add(R("Firmware", info.Uefi ? "UEFI" : "Legacy"));
            // Only the value 1 reads as on. Every other value, including unknown, is shown as off.
            sys.Add(R(L("Arranque seguro", "Secure Boot", "Inicialização segura"), info.SecureBoot == 1 ? L("Activado", "On", "Ativado") : L("Desactivado", "Off", "Desativado")));
            // TPM code 2 shows "2.0" and 1 shows "1.2". Anything else is reported as not found.
            sys.Add(R("TPM", info.Tpm == 2 ? "2.0" : info.Tpm == 1 ? "1.2" : L("No detectado", "Not found", "Não detectado")));
            Table(sb, sys);
            var ck = Eval.Win11(info); var vd = Eval.Win11Verdict(info, ck);
            // The box lists only the checks that did not pass, each as "Name: Detail". When all
            // pass, the box shows just the verdict title.
            Box(sb, vd.Kind, vd.Name, ck.Where(c => c.Kind != Ui.OK).Select(c => c.Name + ": " + c.Detail));

            // ---- RAM ----
            sb.Append("</div></div>");
            sb.Append("<div class=\"card\"><h2>").Append(E(L("Memoria RAM y ampliación", "RAM and upgrades", "Memória RAM e ampliação"))).Append("</h2>");
            var ram = new List<string[]>();
            // Row count is the larger of the reported slot count and the module count. With 4
            // slots and 2 modules, slots 1 and 2 show modules and slots 3 and 4 show "Free". With
            // 0 slots reported and 2 modules, there are still two rows.
            int slotN = Math.Max(info.RamSlots, info.Modules.Count);
            for (int i = 0; i < slotN; i++)
            {
                // Modules are placed by list order, not by their Locator, so module i always fills
                // slot i+1.
                var m = i < info.Modules.Count ? info.Modules[i] : null;
                ram.Add(m == null
                    ? R(L("Ranura ", "Slot ", "Slot ") + (i + 1), L("Libre", "Free", "Livre"), "ok")
                    : R(L("Ranura ", "Slot ", "Slot ") + (i + 1) + (m.Locator != "" ? " · " + m.Locator : ""),
                        Ui.Gb(m.Bytes) + " " + HwInfo.MemTypeName(m.Type, m.Speed) + (m.Speed > 0 ? " " + m.Speed + " MHz" : "") +
                        (m.Maker != "" ? " · " + m.Maker : "") + (m.Part != "" ? " " + m.Part : "")));
            }
            ram.Add(R(L("Máximo admitido", "Max supported", "Máximo suportado"), info.RamMax > 0 ? Ui.Gb(info.RamMax) : L("No informado", "Not reported", "Não informado")));
            Table(sb, ram);
            var ra = Eval.RamAdvice(info);
            Box(sb, ra.Kind, ra.Title, ra.Lines);

            // ---- Almacenamiento ----
            sb.Append("</div><div class=\"card\"><h2>").Append(E(L("Discos", "Disks", "Discos"))).Append("</h2>");
            foreach (var d in info.Disks)
            {
                var dv = Eval.DiskVerdict(d);
                var rows = new List<string[]>();
                rows.Add(R(d.Name, Eval.DiskKind(d) + " · " + Ui.Size(d.Size) + (d.Letters != "" ? " · " + d.Letters : "")));
                rows.Add(R(L("Salud", "Health", "Saúde"), dv.Name, Cls(dv.Kind)));
                int life = Eval.DiskLife(d);
                // Each optional disk metric uses a negative value for unknown, and its row is
                // skipped in that case.
                if (life >= 0) rows.Add(R(L("Vida restante", "Life left", "Vida restante"), life + " %"));
                if (d.Hours >= 0) rows.Add(R(L("Horas encendido", "Power-on hours", "Horas ligado"), Ui.Num(d.Hours, 0) + " h"));
                if (d.TbWritten >= 0) rows.Add(R(L("Datos escritos", "Data written", "Dados gravados"), Ui.Num(d.TbWritten, 2) + " TB"));
                if (d.Temp >= 0) rows.Add(R(L("Temperatura", "Temperature", "Temperatura"), d.Temp + " °C"));
                if (d.Reallocated >= 0) rows.Add(R(L("Sectores reasignados", "Reallocated sectors", "Setores realocados"), Ui.Num(d.Reallocated, 0)));
                Table(sb, rows);
            }
            var sa = Eval.StorageAdvice(info);
            Box(sb, sa.Kind, sa.Title, sa.Lines);
            sb.Append("</div>");

            // ---- Batería ----
            var bat = f.Battery;
            // The battery card is written only when a battery object exists and reports itself
            // present.
            if (bat != null && bat.Present)
            {
                var bv = Eval.BatteryVerdict(bat);
                sb.Append("<div class=\"card\"><h2>").Append(E(L("Batería", "Battery", "Bateria"))).Append("</h2>");
                var bl = new List<string[]>();
                double bh = Eval.BatteryHealth(bat);
                // Health is capped at 100 for display, so a computed 104 % shows as 100 %. The row
                // is coloured by the battery verdict's kind.
                if (bh >= 0) bl.Add(R(L("Salud", "Health", "Saúde"), Ui.Num(Math.Min(100, bh), 0) + " %", Cls(bv.Kind)));
                // A zero or negative capacity is shown as a dash rather than "0 mWh".
                bl.Add(R(L("Capacidad de diseño", "Design capacity", "Capacidade de projeto"), bat.Design > 0 ? Ui.Num(bat.Design, 0) + " mWh" : "—"));
                bl.Add(R(L("Capacidad real", "Full charge capacity", "Capacidade real"), bat.Full > 0 ? Ui.Num(bat.Full, 0) + " mWh" : "—"));
                if (bat.Cycles > 0) bl.Add(R(L("Ciclos de carga", "Charge cycles", "Ciclos de carga"), Ui.Num(bat.Cycles, 0)));
                if (bat.RuntimeSec > 0) bl.Add(R(L("Autonomía estimada", "Estimated runtime", "Autonomia estimada"), Ui.Time(bat.RuntimeSec)));
                Table(sb, bl);
                Box(sb, bv.Kind, bv.Name, new[] { bv.Detail });
                sb.Append("</div>");
            }

            // ---- Pruebas realizadas ----
            var tests = new List<string[]>();
            if (f.RamResult != null) tests.Add(R(L("Test de RAM", "RAM test", "Teste de RAM"),
                Ui.Size(f.RamResult.Bytes) + " · " + f.RamResult.PassesDone + "/" + f.RamResult.Passes + L(" pasadas · ", " passes · ", " passadas · ") +
                (f.RamResult.Errors > 0 ? Ui.Num(f.RamResult.Errors, 0) + L(" errores", " errors", " erros") : L("sin errores", "no errors", "sem erros")),
                f.RamResult.Errors > 0 ? "bad" : f.RamResult.Completed ? "ok" : "warn"));
            if (f.KeyResult != null) tests.Add(R(L("Test de teclado", "Keyboard test", "Teste de teclado"),
                f.KeyResult.Tested + " / " + f.KeyResult.Total + L(" teclas funcionan", " keys work", " teclas funcionam"),
                f.KeyResult.Tested >= f.KeyResult.Total ? "ok" : "warn"));
            // Untested key names are listed only when there are between 1 and 30 of them, which
            // keeps the row short.
            if (f.KeyResult != null && f.KeyResult.Missing.Count > 0 && f.KeyResult.Missing.Count <= 30)
                tests.Add(R(L("Teclas sin probar", "Untested keys", "Teclas não testadas"), string.Join(" ", f.KeyResult.Missing.ToArray())));
            // Only ports that are connected and user-connectable are listed, each with its device
            // and speed name.
            if (f.UsbPorts != null)
                foreach (var p in f.UsbPorts.Where(p => p.Connected && p.UserConnectable))
                    tests.Add(R(L("USB puerto ", "USB port ", "USB porta ") + p.Port + " · " + p.Device, Usb.SpeedName(p)));
            // The tests card is omitted entirely when no test or port rows were gathered.
            if (tests.Count > 0) { sb.Append("<div class=\"card\"><h2>").Append(E(L("Pruebas realizadas", "Tests performed", "Testes realizados"))).Append("</h2>"); Table(sb, tests); sb.Append("</div>"); }

            // Footer text, then the closing tags for the wrap div, body and html.
            sb.Append("<div class=\"foot\">").Append(E(L("Generado con MiveZa " + MainForm.AppName + " · diagnostics.example", "Generated with MiveZa " + MainForm.AppName + " · diagnostics.example", "Gerado com MiveZa " + MainForm.AppName + " · diagnostics.example"))).Append("</div></div></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Plain-text bullet summary of the same data. Nothing is HTML-encoded, and each item is
        /// one line.
        /// </summary>
        public static string Text(MainForm f)
        {
            var info = f.Info;
            var sb = new StringBuilder();
            sb.AppendLine(info.Model + (info.Serial != "" ? " (" + info.Serial + ")" : ""));
            sb.AppendLine("• " + L("Procesador: ", "Processor: ", "Processador: ") + OverviewPage.ShortCpu(info.CpuName) + " (" + info.Cores + "/" + info.Threads + ")");
            sb.AppendLine("• RAM: " + Ui.Gb(info.RamTotal) + " " + info.RamType + (info.RamSpeed > 0 ? " " + info.RamSpeed + " MHz" : "") +
                          " · " + info.Modules.Count + "/" + info.RamSlots + L(" ranuras", " slots", " slots") + (info.RamMax > 0 ? " · " + L("máx. ", "max ", "máx. ") + Ui.Gb(info.RamMax) : ""));
            foreach (var g in info.Gpus) sb.AppendLine("• " + L("Gráfica: ", "Graphics: ", "Placa de vídeo: ") + g.Name + (g.Vram > 0 ? " " + Ui.Gb(g.Vram) : ""));
            foreach (var d in info.Disks)
            {
                int life = Eval.DiskLife(d);
                sb.AppendLine("• " + L("Disco: ", "Disk: ", "Disco: ") + d.Name + " · " + Eval.DiskKind(d) + " " + Ui.Size(d.Size) + " · " + Eval.DiskVerdict(d).Name + (life >= 0 ? " (" + life + L(" % de vida)", " % life)", " % de vida)") : ""));
            }
            var bat = f.Battery;
            // The battery line appears only when a health figure is known. Health is computed
            // again at the call below and capped at 100, as in the HTML report.
            if (bat != null && bat.Present && Eval.BatteryHealth(bat) >= 0)
                sb.AppendLine("• " + L("Batería: ", "Battery: ", "Bateria: ") + Ui.Num(Math.Min(100, Eval.BatteryHealth(bat)), 0) + L(" % de salud", " % health", " % de saúde") + (bat.Cycles > 0 ? ", " + bat.Cycles + L(" ciclos", " cycles", " ciclos") : ""));
            sb.AppendLine("• " + Eval.WinVersion(info) + " · " + Eval.ActivationText(info.Activation));
            // Only whether errors occurred is reported here, with no pass counts.
            if (f.RamResult != null) sb.AppendLine("• " + L("Test de RAM: ", "RAM test: ", "Teste de RAM: ") + (f.RamResult.Errors > 0 ? L("con errores", "errors", "com erros") : L("sin errores", "no errors", "sem erros")));
            // Keyboard result as tested over total keys, for example "98/104 keys OK".
            if (f.KeyResult != null) sb.AppendLine("• " + L("Teclado: ", "Keyboard: ", "Teclado: ") + f.KeyResult.Tested + "/" + f.KeyResult.Total + L(" teclas OK", " keys OK", " teclas OK"));
            return sb.ToString();
        }
    }
}
