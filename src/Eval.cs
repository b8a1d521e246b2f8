/*
 * Turns collected hardware readings into verdicts and upgrade advice, each message supplied in
 * Spanish, English and Portuguese through L. Disk, battery and Windows 11 checks produce Check
 * values built from a kind, a title and a text. RAM, storage, CPU and GPU methods fill an Advice
 * with a kind, a title and a list of lines. Kinds are Ui.OK, Ui.Warn, Ui.Alert or the literal 3.
 * The class keeps no state. BatteryVerdict relies on BatteryHealth, CpuAdvice on SocketFamilies,
 * and Win11Verdict expects the list that Win11 returns for the same SysInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MiveZa {
    internal static class Eval {
        /// <summary>
        /// Forwards the three texts to Ui.L unchanged, so at every call site all three strings are
        /// built, even when only one will be used.
        /// </summary>
        static string L(string es, string en, string pt) { return Ui.L(es, en, pt); }

        // ---------- discos ----------
        public static string DiskKind(DiskInfo d) {
            // Media codes follow the DiskInfo field comment: 3 mechanical, 4 SSD, 5 SCM. Any other
            // value leaves the type part empty.
            var tipo = d.Media == 3 ? "HDD"
                     : d.Media == 4 ? "SSD"
                     : d.Media == 5 ? "SCM" : "";
            // Each bus code maps to a fixed label, and unknown codes give an empty string. Only
            // the virtual label goes through L.
            var bus = d.Bus == 17 ? "NVMe"
                    : d.Bus == 11 ? "SATA"
                    : d.Bus == 7  ? "USB"
                    : d.Bus == 8  ? "RAID"
                    : d.Bus == 12 ? "SD"
                    : d.Bus == 13 ? "MMC"
                    : d.Bus == 10 ? "SAS"
                    : d.Bus == 15 ? L("Virtual", "Virtual", "Virtual") : "";
            // An NVMe disk that reports no media type is still labelled SSD, so Media 0 with Bus
            // 17 gives "SSD NVMe".
            if (tipo == "" && bus == "NVMe") tipo = "SSD";
            // Trim removes the joining space when either part is empty. Media 4 with Bus 11 gives
            // "SSD SATA", Media 3 with an unknown bus gives "HDD", and both unknown give "".
            return (tipo + " " + bus).Trim();
        }

        // vida útil restante, 0–100, según el disco
        public static int DiskLife(DiskInfo d) {
            // Used is the percentage of life spent, with -1 for unknown. Used 30 gives 70, and a
            // reading above 100, such as 120, is clamped to 0 rather than going negative.
            if (d.Used >= 0) return Math.Max(0, 100 - d.Used);
            // Callers must treat -1 as "no data", not as a life percentage.
            return -1;
        }

        /// <summary>
        /// The tests run in a fixed order: failure conditions first, then caution conditions, then
        /// the SMART flag only picks which "good" text to show. A disk that is both failing and hot
        /// therefore gets only the "bad" verdict.
        /// </summary>
        public static Check DiskVerdict(DiskInfo d) {
            // Unknown fields default to -1, so the "> 0" tests ignore them. 0x1D sets the
            // low-spare, reliability, read-only and backup bits from the DiskInfo comment and
            // leaves out the temperature bit (2), which only counts toward caution.
            bool malo = d.Health == 2 || d.PredictFailure
                     || (d.CriticalWarning > 0 && (d.CriticalWarning & 0x1D) != 0)
                     || d.MediaErrors > 0 || d.Used >= 100
                     || d.Pending > 0 || d.Uncorrectable > 0
                     || d.Reallocated >= 50;
            // Reallocated at 50 or more is a failure, while 1 to 49 only reaches the caution
            // branch. Likewise Used 100 or more fails, so the caution test for Used covers 80 to
            // 99.
            if (malo)
                return new Check(Ui.Alert, L("Malo", "Bad", "Ruim"),
                    L("El disco muestra fallas o se gastó. Respalda los datos cuanto antes y reemplázalo.",
                      "The disk shows failures or is worn out. Back up your data as soon as possible and replace it.",
                      "O disco apresenta falhas ou se desgastou. Faça backup dos dados o quanto antes e substitua-o."));

            // Spare counts as low when it is at most 10 points above its threshold. With Spare 12
            // and SpareThreshold 5, 12 <= 15 gives caution. A threshold of 0 or -1 skips this
            // test.
            bool precaucion = d.Health == 1
                           || d.Used >= 80
                           || d.Reallocated > 0
                           || (d.Spare >= 0 && d.SpareThreshold > 0 && d.Spare <= d.SpareThreshold + 10)
                           || (d.CriticalWarning > 0 && (d.CriticalWarning & 0x02) != 0)
                           || d.Temp >= 70;
            // Only temperature, reallocated sectors and wear add a specific sentence. Caution
            // raised by Health 1, low spare or warning bit 2 shows only the generic closing
            // sentence.
            if (precaucion) {
                var msg = "";
                if (d.Temp >= 70) msg += L("Está muy caliente. ", "It's running very hot. ", "Está muito quente. ");
                if (d.Reallocated > 0) msg += L("Tiene sectores reasignados. ", "It has reallocated sectors. ", "Tem setores realocados. ");
                if (d.Used >= 80) msg += L("Le queda poca vida útil. ", "Little lifespan left. ", "Resta pouca vida útil. ");
                return new Check(Ui.Warn, L("Precaución", "Caution", "Atenção"),
                    msg + L("Funciona, pero conviene respaldar y vigilarlo.",
                            "It works, but back up and keep an eye on it.",
                            "Funciona, mas convém fazer backup e acompanhá-lo."));
            }
            // This check is reached only when no failure or caution test fired.
            if (!d.Smart)
                return new Check(Ui.OK, L("Bueno", "Good", "Bom"),
                    L("Windows lo reporta saludable. Este disco no entrega datos SMART sin permisos de administrador.",
                      "Windows reports it healthy. This disk doesn't share SMART data without admin rights.",
                      "O Windows o informa como saudável. Este disco não fornece dados SMART sem permissões de administrador."));
            return new Check(Ui.OK, L("Bueno", "Good", "Bom"),
                L("Sin errores y con vida útil de sobra.", "No errors and plenty of lifespan left.", "Sem erros e com vida útil de sobra."));
        }

        // ---------- batería ----------
        public static double BatteryHealth(BatteryInfo b) {
            // A null battery, or a zero or negative design or full capacity, yields -1. This also
            // guards the division below against zero.
            if (b == null || b.Design <= 0 || b.Full <= 0) return -1;
            // Full and Design are longs, and 100.0 forces floating-point division. Full 45000 with
            // Design 50000 gives 90.0. A battery reporting more than its design capacity gives
            // values above 100.
            return b.Full * 100.0 / b.Design;
        }

        public static Check BatteryVerdict(BatteryInfo b) {
            double h = BatteryHealth(b);
            // Missing capacity data gets kind 3 instead of a wear level.
            if (h < 0)
                return new Check(3, L("Sin datos de capacidad", "No capacity data", "Sem dados de capacidade"),
                    L("Windows no informa la capacidad de esta batería.",
                      "Windows doesn't report this battery's capacity.",
                      "O Windows não informa a capacidade desta bateria."));
            // The shown percentage is capped at 100 before formatting, but the thresholds below
            // use the uncapped h. A reading of 104 therefore shows 100 and still passes the 80
            // test.
            var pct = Ui.Num(Math.Min(h, 100), 0) + " %";
            // Bands: 80 and up OK, 60 up to 80 Warn, below 60 Alert. For example, 72.4 falls into
            // the Warn band.
            if (h >= 80)
                return new Check(Ui.OK, L("Batería en buen estado", "Battery in good shape", "Bateria em bom estado"),
                    L("Conserva el " + pct + " de su capacidad original.", "It keeps " + pct + " of its original capacity.",
                      "Mantém " + pct + " da capacidade original."));
            if (h >= 60)
                return new Check(Ui.Warn, L("Desgaste moderado", "Moderate wear", "Desgaste moderado"),
                    L("Conserva el " + pct + " de su capacidad: dura menos que nueva, pero aún sirve.",
                      "It keeps " + pct + " of its capacity: shorter runtime than new, but still usable.",
                      "Mantém " + pct + " da capacidade: dura menos que nova, mas ainda serve."));
            return new Check(Ui.Alert, L("Desgaste alto", "Heavy wear", "Desgaste alto"),
                L("Solo conserva el " + pct + " de su capacidad. Conviene reemplazarla.",
                  "It only keeps " + pct + " of its capacity. Consider replacing it.",
                  "Mantém só " + pct + " da capacidade. Convém substituí-la."));
        }

        // ---------- recomendaciones de RAM ----------
        public static Advice RamAdvice(SysInfo s) {
            // Every count and label is read once from SysInfo. The Advice starts from its defaults
            // and gets a kind and title from the first branch below.
            var a = new Advice();
            long total = s.RamTotal;
            long maxSys = s.RamMax;
            int slots = s.RamSlots;
            // usados counts every module, soldered ones included, so soldered memory occupies a
            // slot in the free-slot arithmetic.
            int usados = s.Modules.Count;
            // Clamped at 0 so that more reported modules than slots never gives a negative number
            // of free slots.
            int libres = Math.Max(0, slots - usados);
            string tipo = s.RamType;
            string forma = s.SoDimm ? "SO-DIMM" : "DIMM";
            // With no RAM type this trims to just "DIMM" or "SO-DIMM".
            string tipoForma = (tipo + " " + forma).Trim();
            int vel = s.RamSpeed;

            // tamaño máximo por módulo: el máximo repartido por ranura
            long modMax = maxSys > 0 && slots > 0 ? maxSys / slots : 0;

            // Materialised once because it is used both for the count test and for the summed size
            // near the end.
            var soldados = s.Modules.Where(m => m.Soldered).ToList();

            // The title depends only on how total compares with the reported maximum. Max 0 means
            // the board gave no figure and gets kind 3 plus a hint to check the manual.
            if (maxSys > 0 && total >= maxSys) {
                a.Kind = Ui.Warn;
                a.Title = L("Ya tiene el máximo: " + Ui.Gb(maxSys), "Already at the maximum: " + Ui.Gb(maxSys),
                                                                    "Já está no máximo: " + Ui.Gb(maxSys));
                a.Lines.Add(L("La placa informa que admite hasta " + Ui.Gb(maxSys) + " y ya están instalados.",
                              "The board reports up to " + Ui.Gb(maxSys) + " and it's already installed.",
                              "A placa informa até " + Ui.Gb(maxSys) + " e já estão instalados."));
            } else if (maxSys > 0) {
                a.Kind = Ui.OK;
                a.Title = L("Se puede ampliar hasta " + Ui.Gb(maxSys), "Can be upgraded up to " + Ui.Gb(maxSys),
                                                                       "Pode ser ampliada até " + Ui.Gb(maxSys));
            } else {
                a.Kind = 3;
                a.Title = L("La placa no informa el máximo de RAM", "The board doesn't report its RAM maximum",
                                                                    "A placa não informa o máximo de RAM");
                a.Lines.Add(L("Revisa el manual o la ficha técnica del modelo para saber el máximo.",
                              "Check the model's manual or spec sheet for the maximum.",
                              "Consulte o manual ou a ficha técnica do modelo para saber o máximo."));
            }

            // recomendación de módulos
            if (libres > 0 && (maxSys == 0 || total < maxSys)) {
                // With an unknown per-slot maximum the size clause is omitted and only the type
                // and form factor are suggested.
                string por = modMax > 0 ? L(" de hasta " + Ui.Gb(modMax), " of up to " + Ui.Gb(modMax), " de até " + Ui.Gb(modMax)) : "";
                a.Lines.Add(L("Tiene " + libres + (libres == 1 ? " ranura libre" : " ranuras libres") +
                              ": agrega " + (libres == 1 ? "un módulo " : "módulos ") + tipoForma + por + ".",
                              "It has " + libres + (libres == 1 ? " free slot" : " free slots") +
                              ": add " + (libres == 1 ? "a " : "") + tipoForma + (libres == 1 ? " module" : " modules") + por + ".",
                              "Tem " + libres + (libres == 1 ? " slot livre" : " slots livres") +
                              ": adicione " + (libres == 1 ? "um módulo " : "módulos ") + tipoForma + por + "."));
            } else if (libres == 0 && maxSys > total && usados > 0) {
                // todas ocupadas: habría que cambiar los módulos por unos de más capacidad
                var menor = s.Modules.Where(m => !m.Soldered).OrderBy(m => m.Bytes).FirstOrDefault();
                // The smallest replaceable module is the one to swap. If every module is soldered,
                // menor is null and nothing is suggested. No suggestion is made either unless a
                // per-slot module would actually be larger.
                if (menor != null && modMax > menor.Bytes) {
                    // Example: max 32 GB over 2 slots gives modMax 16 GB. Installed 8 GB plus 4 GB
                    // gives total 12 GB, and swapping the 4 GB module gives 12 - 4 + 16 = 24 GB.
                    long conTodos = total - menor.Bytes + modMax;
                    a.Lines.Add(L("Todas las ranuras están ocupadas: cambia el módulo de " + Ui.Gb(menor.Bytes) + " por uno de " + Ui.Gb(modMax) + " y quedará con " + Ui.Gb(conTodos) + ".",
                                  "All slots are in use: swap the " + Ui.Gb(menor.Bytes) + " module for a " + Ui.Gb(modMax) + " one to get " + Ui.Gb(conTodos) + ".",
                                  "Todos os slots estão ocupados: troque o módulo de " + Ui.Gb(menor.Bytes) + " por um de " + Ui.Gb(modMax) + " e ficará com " + Ui.Gb(conTodos) + "."));
                    // Continuing the example, 24 GB is below 32 GB, so the line explaining that 2
                    // modules of 16 GB are needed is added.
                    if (conTodos < maxSys)
                        a.Lines.Add(L("Para llegar a " + Ui.Gb(maxSys) + " se necesitan " + slots + " módulos de " + Ui.Gb(modMax) + ".",
                                      "To reach " + Ui.Gb(maxSys) + " you need " + slots + " modules of " + Ui.Gb(modMax) + ".",
                                      "Para chegar a " + Ui.Gb(maxSys) + " são necessários " + slots + " módulos de " + Ui.Gb(modMax) + "."));
                }
            }

            // canal doble
            if (usados == 1 && slots >= 2)
                a.Lines.Add(L("Con un solo módulo la RAM trabaja en canal simple. Un segundo módulo igual activa el doble canal (hasta el doble de ancho de banda; se nota mucho en gráficos integrados).",
                              "With a single module RAM runs in single channel. A second identical module enables dual channel (up to twice the bandwidth; very noticeable on integrated graphics).",
                              "Com um só módulo a RAM trabalha em canal simples. Um segundo módulo igual ativa o canal duplo (até o dobro de largura de banda; faz muita diferença em gráficos integrados)."));
            else if (usados >= 2) {
                // Counts distinct module sizes across all modules, soldered ones included, so 8 GB
                // plus 8 GB gives 1 and 8 GB plus 4 GB gives 2.
                var tams = s.Modules.Select(m => m.Bytes).Distinct().Count();
                if (tams > 1)
                    a.Lines.Add(L("Los módulos son de distinto tamaño: funciona, pero solo una parte trabaja en doble canal. Lo ideal son pares iguales.",
                                  "The modules have different sizes: it works, but only part runs in dual channel. Matched pairs are best.",
                                  "Os módulos têm tamanhos diferentes: funciona, mas só uma parte trabalha em canal duplo. O ideal são pares iguais."));
            }

            // The soldered sizes are summed separately in each language argument, but the result
            // is the same each time.
            if (soldados.Count > 0)
                a.Lines.Add(L("Hay " + Ui.Gb(soldados.Sum(m => m.Bytes)) + " soldados a la placa: esa parte no se puede cambiar.",
                              Ui.Gb(soldados.Sum(m => m.Bytes)) + " are soldered to the board: that part can't be replaced.",
                              "Há " + Ui.Gb(soldados.Sum(m => m.Bytes)) + " soldados na placa: essa parte não pode ser trocada."));

            // The purchase hint needs both a known type and a speed above 0. Otherwise no line is
            // added.
            if (tipo != "" && vel > 0)
                a.Lines.Add(L("Compra " + tipoForma + " de " + vel + " MHz o más (si es más rápida, funciona a la velocidad de la placa). " + tipo + " no es compatible con otros tipos.",
                              "Buy " + tipoForma + " at " + vel + " MHz or faster (faster RAM runs at the board's speed). " + tipo + " isn't compatible with other types.",
                              "Compre " + tipoForma + " de " + vel + " MHz ou mais (se for mais rápida, funciona na velocidade da placa). " + tipo + " não é compatível com outros tipos."));
            // Lines appear in a fixed order: the capacity status, the slot or swap suggestion, the
            // channel note, the soldered note and then the purchase hint.
            return a;
        }

        // ---------- recomendaciones de almacenamiento ----------
        public static Advice StorageAdvice(SysInfo s) {
            var a = new Advice();
            // Everything below rests on the disk that SysInfo marks as holding the system. If
            // there is none, only a title is set and the kind keeps the Advice default.
            DiskInfo boot = s.SystemDisk;
            if (boot == null) { a.Title = L("No se detectaron discos", "No disks detected", "Nenhum disco detectado"); return a; }
            string tam = Ui.Size(boot.Size);

            // Branch order matters. Media 3 wins first, then any disk on bus 17 counts as NVMe
            // whatever its media, and any other SSD gets the SATA SSD title whatever its bus.
            if (boot.Media == 3) {
                a.Kind = Ui.Warn;
                a.Title = L("Windows está en un disco mecánico (HDD)", "Windows is on a hard drive (HDD)", "O Windows está em um disco mecânico (HDD)");
                a.Lines.Add(L("Cambiarlo por un SSD es la mejora que más se nota: arranque y programas varias veces más rápidos.",
                              "Swapping it for an SSD is the most noticeable upgrade: boot and apps several times faster.",
                              "Trocá-lo por um SSD é a melhoria mais perceptível: inicialização e programas várias vezes mais rápidos."));
                a.Lines.Add(L("Sirve un SSD SATA de 2,5\" del mismo tamaño o mayor, y se puede clonar el disco actual.",
                              "A 2.5\" SATA SSD of the same size or larger works, and the current disk can be cloned.",
                              "Serve um SSD SATA de 2,5\" do mesmo tamanho ou maior, e dá para clonar o disco atual."));
            } else if (boot.Bus == 17) {
                a.Kind = Ui.OK;
                a.Title = L("Windows está en un SSD NVMe: lo más rápido", "Windows is on an NVMe SSD: the fastest option", "O Windows está em um SSD NVMe: o mais rápido");
            } else if (boot.Media == 4) {
                a.Kind = Ui.OK;
                a.Title = L("Windows está en un SSD SATA", "Windows is on a SATA SSD", "O Windows está em um SSD SATA");
                a.Lines.Add(L("Si la placa tiene ranura M.2 NVMe, un SSD NVMe es de 3 a 6 veces más rápido en copias de archivos.",
                              "If the board has an M.2 NVMe slot, an NVMe SSD is 3 to 6 times faster for file copies.",
                              "Se a placa tiver slot M.2 NVMe, um SSD NVMe é de 3 a 6 vezes mais rápido em cópias de arquivos."));
            } else {
                // For unknown media the title just names the disk model, and the kind stays at the
                // Advice default.
                a.Title = L("Disco del sistema: ", "System disk: ", "Disco do sistema: ") + boot.Name;
            }

            // The L suffix makes this 200,000,000,000-byte limit long arithmetic, so it does not
            // overflow int. A size of 0, meaning unknown, is skipped.
            if (boot.Size > 0 && boot.Size < 200L * 1000 * 1000 * 1000) {
                a.Lines.Add(L("El disco del sistema es chico (" + tam + "): uno de 500 GB o 1 TB da espacio de sobra.",
                              "The system disk is small (" + tam + "): a 500 GB or 1 TB drive gives plenty of room.",
                              "O disco do sistema é pequeno (" + tam + "): um de 500 GB ou 1 TB dá espaço de sobra."));
            }
            // The free-space check reads drive C: directly, not the system disk record. Any
            // exception from DriveInfo is swallowed, and the advice is then left without this
            // line.
            try {
                var drv = new DriveInfo("C");
                // Example: 30 GB free of 500 GB gives 6 %, which is below 15. A TotalSize of 0
                // produces NaN, which fails the comparison, so no line is added.
                double libre = drv.TotalFreeSpace * 100.0 / drv.TotalSize;
                if (libre < 15) {
                    // Low space lifts only OK or kind 3 to Warn. An existing Warn stays, and the
                    // HDD case is already Warn.
                    if (a.Kind == Ui.OK || a.Kind == 3) a.Kind = Ui.Warn;
                    a.Lines.Add(L("A C: le queda poco espacio (" + Ui.Size(drv.TotalFreeSpace) + " libres). Con menos del 15 % libre Windows se pone lento.",
                                  "C: is running low on space (" + Ui.Size(drv.TotalFreeSpace) + " free). Below 15 % free Windows gets slow.",
                                  "O C: está com pouco espaço (" + Ui.Size(drv.TotalFreeSpace) + " livres). Com menos de 15 % livre o Windows fica lento."));
                }
            } catch { }

            // discos adicionales mecánicos: candidatos a SSD también
            foreach (var d in s.Disks) {
                // The system disk is skipped by reference, and bus 7 disks are left out of the
                // upgrade hints.
                if (d == boot || d.Bus == 7) continue;
                if (d.Media == 3)
                    a.Lines.Add(L("El " + d.Name + " (HDD " + Ui.Size(d.Size) + ") se puede reemplazar por un SSD SATA para más velocidad.",
                                  "The " + d.Name + " (HDD " + Ui.Size(d.Size) + ") can be replaced by a SATA SSD for more speed.",
                                  "O " + d.Name + " (HDD " + Ui.Size(d.Size) + ") pode ser trocado por um SSD SATA para mais velocidade."));
            }

            // Counts fixed disks, the system disk included, leaving out buses 7 and 12. Exactly
            // one fixed disk triggers the hint about room for a second drive.
            int fijos = s.Disks.Count(d => d.Bus != 7 && d.Bus != 12);
            if (fijos == 1) {
                a.Lines.Add(s.Laptop
                    ? L("Muchos notebooks tienen una bahía de 2,5\" o una ranura M.2 libre para un segundo disco: revisa el manual del modelo.",
                        "Many laptops have a free 2.5\" bay or M.2 slot for a second drive: check the model's manual.",
                        "Muitos notebooks têm uma baia de 2,5\" ou um slot M.2 livre para um segundo disco: consulte o manual do modelo.")
                    : L("Las PC de escritorio suelen admitir varios discos SATA y una o más ranuras M.2.",
                        "Desktop PCs usually take several SATA drives and one or more M.2 slots.",
                        "PCs de mesa costumam aceitar vários discos SATA e um ou mais slots M.2."));
            }
            return a;
        }

        // ---------- CPU ----------
        public static Advice CpuAdvice(SysInfo s) {
            var a = new Advice();
            // Upper-casing here is what lets SocketFamilies strip "SOCKET" and compare upper-case
            // names.
            string sock = s.CpuSocket.ToUpperInvariant();
            // Every laptop counts as having a soldered CPU. On desktops, socket names starting
            // with FP, FT or FS, or containing BGA, are treated the same way.
            bool soldado = s.Laptop || sock.StartsWith("FP") || sock.StartsWith("FT") || sock.Contains("BGA") || sock.StartsWith("FS");
            if (soldado) {
                a.Kind = 3;
                a.Title = L("Procesador soldado a la placa", "Processor soldered to the board", "Processador soldado na placa");
                a.Lines.Add(L("En notebooks el procesador no se puede cambiar. Para más rendimiento conviene RAM en doble canal y un SSD.",
                              "On laptops the processor can't be replaced. For more performance, go for dual-channel RAM and an SSD.",
                              "Em notebooks o processador não pode ser trocado. Para mais desempenho, vale RAM em canal duplo e um SSD."));
                // Soldered CPUs return early with kind 3 and no socket information.
                return a;
            }
            string familias = SocketFamilies(sock);
            a.Kind = Ui.OK;
            // When the socket is recognised, the title shows the socket as reported. Otherwise a
            // generic "replaceable" title is used and no family line is added.
            a.Title = familias != "" ? L("Socket ", "Socket ", "Soquete ") + s.CpuSocket : L("Procesador intercambiable", "Replaceable processor", "Processador substituível");
            if (familias != "") a.Lines.Add(L("Admite: ", "Supports: ", "Aceita: ") + familias + ".");
            a.Lines.Add(L("Antes de comprar revisa la lista de procesadores compatibles de la placa (" + (s.BoardMaker + " " + s.Board).Trim() + ") y actualiza la BIOS.",
                          "Before buying, check the board's CPU support list (" + (s.BoardMaker + " " + s.Board).Trim() + ") and update the BIOS.",
                          "Antes de comprar, consulte a lista de processadores compatíveis da placa (" + (s.BoardMaker + " " + s.Board).Trim() + ") e atualize a BIOS."));
            return a;
        }

        /// <summary>
        /// Expects an upper-case socket name, as CpuAdvice supplies. Matching is by substring, so
        /// "SOCKET AM4" and "AM4" both give the AM4 families. An unmatched name gives "".
        /// </summary>
        static string SocketFamilies(string sock) {
            // Normalizar: "SOCKET 1200" → "1200"
            sock = sock.Replace(" ", "").Replace("SOCKET", "");
            if (sock.Contains("AM5")) return "AMD Ryzen 7000 / 8000 / 9000";
            if (sock.Contains("AM4")) return "AMD Ryzen 1000 – 5000";
            if (sock.Contains("AM3")) return "AMD FX / Phenom II / Athlon II";
            if (sock.Contains("1851")) return "Intel Core Ultra 200S";
            if (sock.Contains("1700")) return L("Intel Core 12.ª, 13.ª y 14.ª gen", "Intel Core 12th, 13th and 14th gen", "Intel Core 12ª, 13ª e 14ª ger.");
            if (sock.Contains("1200")) return L("Intel Core 10.ª y 11.ª gen", "Intel Core 10th and 11th gen", "Intel Core 10ª e 11ª ger.");
            if (sock.Contains("1151")) return L("Intel Core 6.ª a 9.ª gen (según el chipset)", "Intel Core 6th to 9th gen (depends on chipset)", "Intel Core 6ª a 9ª ger. (conforme o chipset)");
            if (sock.Contains("1150")) return L("Intel Core 4.ª y 5.ª gen", "Intel Core 4th and 5th gen", "Intel Core 4ª e 5ª ger.");
            if (sock.Contains("1155")) return L("Intel Core 2.ª y 3.ª gen", "Intel Core 2nd and 3rd gen", "Intel Core 2ª e 3ª ger.");
            if (sock.Contains("1156")) return L("Intel Core 1.ª gen", "Intel Core 1st gen", "Intel Core 1ª ger.");
            if (sock.Contains("775")) return "Intel Core 2 / Pentium D";
            return "";
        }

        // ---------- GPU ----------
        public static Advice GpuAdvice(SysInfo s) {
            var a = new Advice();
            // Laptops return early with only a title and a line, so the kind keeps the Advice
            // default.
            if (s.Laptop) {
                a.Title = L("Gráfica integrada en la placa", "Graphics built into the board", "Placa de vídeo integrada na placa-mãe");
                a.Lines.Add(L("En notebooks la gráfica no se puede cambiar.",
                              "On laptops the graphics can't be replaced.", "Em notebooks a placa de vídeo não pode ser trocada."));
                return a;
            }
            // A slot name counts as PCIe if it contains PCIE, X16 or PEG in any case. The result
            // changes only the wording, not the kind.
            bool pcie = s.Slots.Any(x => x.Name.ToUpperInvariant().Contains("PCIE") || x.Name.ToUpperInvariant().Contains("X16") || x.Name.ToUpperInvariant().Contains("PEG"));
            a.Kind = Ui.OK;
            a.Title = L("Admite tarjeta gráfica dedicada", "Supports a dedicated graphics card", "Aceita placa de vídeo dedicada");
            a.Lines.Add(pcie
                ? L("Se detectó una ranura PCIe. Revisa que la fuente tenga la potencia y los conectores que pide la tarjeta.",
                    "A PCIe slot was detected. Make sure the power supply has the wattage and connectors the card needs.",
                    "Foi detectado um slot PCIe. Verifique se a fonte tem a potência e os conectores que a placa exige.")
                : L("Las PC de escritorio suelen tener una ranura PCIe x16. Revisa el espacio en el gabinete y la potencia de la fuente.",
                    "Desktop PCs usually have a PCIe x16 slot. Check case clearance and power supply wattage.",
                    "PCs de mesa costumam ter um slot PCIe x16. Verifique o espaço no gabinete e a potência da fonte."));
            return a;
        }

        // ---------- Windows 11 ----------
        public static List<Check> Win11(SysInfo s) {
            // Builds seven checks in a fixed order: CPU model, cores and clock, RAM, disk, UEFI,
            // Secure Boot and TPM. Win11Verdict later scans this list for Alert and Warn kinds.
            var l = new List<Check>();
            // Result 1 maps to OK and 0 to Alert, and any other value maps to Warn with a
            // "couldn't verify" text.
            int cpu = HwInfo.CpuWin11(s.CpuName);
            // compatibilidad de procesador según la lista de Microsoft
            l.Add(new Check(cpu == 1 ? Ui.OK : cpu == 0 ? Ui.Alert : Ui.Warn,
                L("Procesador compatible", "Supported processor", "Processador compatível"),
                cpu == 1 ? L("En la lista de Microsoft", "On Microsoft's list", "Na lista da Microsoft")
                : cpu == 0 ? L("Generación anterior a la exigida", "Older than required", "Geração anterior à exigida")
                : L("No se pudo verificar", "Couldn't verify", "Não foi possível verificar")));
            // Both conditions are needed. For display, MaxMhz 2400 shows as 2.4 GHz.
            l.Add(new Check(s.Cores >= 2 && s.MaxMhz >= 1000 ? Ui.OK : Ui.Alert,
                L("2 núcleos o más, 1 GHz", "2+ cores, 1 GHz", "2 núcleos ou mais, 1 GHz"),
                s.Cores + L(" núcleos", " cores", " núcleos") + " · " + Ui.Num(s.MaxMhz / 1000.0, 1) + " GHz"));
            // The limit is 3796 × 1,048,576 bytes, lower than 4096 MiB, so totals somewhat below
            // that still pass.
            l.Add(new Check(s.RamTotal >= 3796L * 1024 * 1024 ? Ui.OK : Ui.Alert,
                L("4 GB de RAM o más", "4 GB RAM or more", "4 GB de RAM ou mais"), Ui.Gb(s.RamTotal)));
            // With no system disk the size is 0, which fails the check and shows a dash.
            long dsk = s.SystemDisk == null ? 0 : s.SystemDisk.Size;
            l.Add(new Check(dsk >= 64L * 1000 * 1000 * 1000 ? Ui.OK : Ui.Alert,
                L("Disco de 64 GB o más", "64 GB disk or more", "Disco de 64 GB ou mais"),
                dsk > 0 ? Ui.Size(dsk) : "—"));
            l.Add(new Check(s.Uefi ? Ui.OK : Ui.Alert, L("Firmware UEFI", "UEFI firmware", "Firmware UEFI"),
                s.Uefi ? "UEFI" : L("BIOS heredado (Legacy)", "Legacy BIOS", "BIOS legado (Legacy)")));
            // Secure Boot that is off on a UEFI machine is only a Warn, since it can be switched
            // on. Without UEFI it is an Alert.
            l.Add(new Check(s.SecureBoot == 1 ? Ui.OK : s.Uefi ? Ui.Warn : Ui.Alert,
                L("Arranque seguro", "Secure Boot", "Inicialização segura"),
                s.SecureBoot == 1 ? L("Activado", "On", "Ativado")
                : s.Uefi ? L("Desactivado (se activa en la BIOS)", "Off (enable it in the BIOS)", "Desativado (ative na BIOS)")
                : L("Requiere UEFI", "Needs UEFI", "Requer UEFI")));
            // TPM 2 passes, while 1 and 0 both fail. Any other value, such as -1, means the TPM
            // could not be read and gives Warn.
            l.Add(new Check(s.Tpm == 2 ? Ui.OK : s.Tpm == 1 ? Ui.Alert : s.Tpm == 0 ? Ui.Alert : Ui.Warn,
                "TPM 2.0",
                s.Tpm == 2 ? L("Presente", "Present", "Presente")
                : s.Tpm == 1 ? L("Solo TPM 1.2", "Only TPM 1.2", "Só TPM 1.2")
                : s.Tpm == 0 ? L("No detectado (puede estar desactivado en la BIOS: fTPM / PTT)", "Not found (may be disabled in BIOS: fTPM / PTT)", "Não detectado (pode estar desativado na BIOS: fTPM / PTT)")
                : L("No se pudo verificar", "Couldn't verify", "Não foi possível verificar")));
            return l;
        }

        /// <summary>
        /// Expects the list from Win11. A single Alert decides the outcome, and Warn alone gives
        /// "probably compatible".
        /// </summary>
        public static Check Win11Verdict(SysInfo s, List<Check> l) {
            bool hayDuro = l.Any(c => c.Kind == Ui.Alert);
            bool hayDatos = l.Any(c => c.Kind == Ui.Warn);
            // A machine already on Windows 11 reports that only when nothing fails. With an Alert
            // it falls through to the failure verdict, whose text notes that Windows 11 is
            // installed anyway.
            if (s.IsWin11 && !hayDuro)
                return new Check(Ui.OK, L("Ya tiene Windows 11", "Already running Windows 11", "Já tem Windows 11"), "");
            if (hayDuro)
                return new Check(Ui.Alert, L("No cumple los requisitos de Windows 11", "Doesn't meet Windows 11 requirements", "Não cumpre os requisitos do Windows 11"),
                    s.IsWin11 ? L("Tiene Windows 11 instalado igual, pero Microsoft no lo admite oficialmente en este equipo.",
                                  "Windows 11 is installed anyway, but Microsoft doesn't officially support it on this PC.",
                                  "O Windows 11 está instalado mesmo assim, mas a Microsoft não o suporta oficialmente neste PC.") : "");
            if (hayDatos)
                return new Check(Ui.Warn, L("Probablemente compatible con Windows 11", "Probably compatible with Windows 11", "Provavelmente compatível com o Windows 11"), "");
            return new Check(Ui.OK, L("Compatible con Windows 11", "Compatible with Windows 11", "Compatível com o Windows 11"), "");
        }

        // ---------- estados de Windows ----------
        public static string ActivationText(int a) {
            // Value 1 means activated, 0 not activated and -2 still checking. Any other value, -1
            // for example, reads as unknown.
            switch (a) {
                case 1: return L("Activado", "Activated", "Ativado");
                case 0: return L("No activado", "Not activated", "Não ativado");
                case -2: return L("Revisando…", "Checking…", "Verificando…");
                default: return L("Desconocido", "Unknown", "Desconhecido");
            }
        }

        public static string PcType(SysInfo s) {
            return s.Laptop ? L("Notebook", "Laptop", "Notebook") : L("PC de escritorio", "Desktop PC", "PC de mesa");
        }

        public static string WinVersion(SysInfo s) {
            // The display version is appended with a leading space only when it is non-empty, so
            // an empty value adds no trailing space.
            return s.OsName + (s.OsDisplay != "" ? " " + s.OsDisplay : "");
        }
    }
}
