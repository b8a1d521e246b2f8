/*
 * Tests RAM on a background thread by allocating and locking 64 MB blocks, writing a pattern to
 * each block and reading it back. Start resets the counters, sizes State to one byte per block and
 * launches Run. Run updates Pass, Phase, Done, Errors and each block's State byte while the UI
 * reads them, and CellMap paints State as a grid of coloured cells. Stop only sets a flag that the
 * loops check. Run frees the blocks in its finally and raises Finished from the worker thread.
 * RamTestResult holds a finished test's summary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa {
  // resultado de una prueba
  internal class RamTestResult {
    public long Bytes;     // cuánta memoria se probó
    public int Passes;
    public int PassesDone; // pasadas que se alcanzaron a hacer antes de parar
    public long Errors;    // palabras de 8 bytes que no volvieron a su valor
    public double Seconds; // duración total
    public bool Completed; // false = se interrumpió antes de terminar
    public DateTime When;  // fecha de la prueba
  }

  // el probador: corre en un hilo propio y deja el estado de cada bloque en State
  internal class RamTester {
    public const long Chunk = 64L * 1024 * 1024;
    public long Target;            // bytes a probar
    public int Passes = 1;
    /// <summary>
    /// Volatile fields are written by the worker and read from the UI thread.
    /// </summary>
    public volatile int Pass;      // pasada en curso (0-based)
    public volatile int Phase;     // 1 escritura, 2 verificación, 3 terminado
    /// <summary>
    /// Parallel workers add to Done through Interlocked: Chunk after each block is written and
    /// again after it is verified, so Done/Total is the progress.
    /// </summary>
    public long Done;              // bytes ya procesados
    public long Total;             // bytes en total, todas las pasadas
    public long Errors;
    public volatile bool Running;
    /// <summary>
    /// One byte per block: 0 untested, 1 writing, 2 written, 3 verifying, 4 OK, 5 errors; 5 is kept
    /// through later passes.
    /// </summary>
    public byte[] State = new byte[0];
    public Stopwatch Clock = new Stopwatch();
    public string Error = "";
    /// <summary>
    /// Raised on the worker thread, so handlers that touch controls must marshal to the UI thread.
    /// </summary>
    public event Action Finished;

    private IntPtr[] chunks = new IntPtr[0];
    private volatile bool stop;

    public void Start() {
      stop = false; Running = true; Errors = 0; Done = 0; Pass = 0; Phase = 0; Error = "";
      // Target is cut to whole blocks, with at least one: 1000 MiB gives 15 blocks, and 32 MiB
      // gives 1.
      int n = (int)Math.Max(1, Target / Chunk);
      State = new byte[n];
      // Each block counts twice per pass, written and verified: 16 blocks over 2 passes give 4
      // GiB.
      Total = (long)n * Chunk * 2 * Passes;
      Clock.Reset(); Clock.Start();
      new System.Threading.Thread(Run) { IsBackground = true }.Start();
    }
    public void Stop() { stop = true; }

    private unsafe void Run() {
      // Keeps the system awake until the flag is cleared in finally.
      Native.SetThreadExecutionState(Native.ES_CONTINUOUS | Native.ES_SYSTEM_REQUIRED);
      try {
        // pedir un working set mínimo aceptable para no empujar el resto del PC al disco
        Native.SetProcessWorkingSetSize(Native.GetCurrentProcess(),
          (IntPtr)(Target + 256L * 1024 * 1024), (IntPtr)(Target + 512L * 1024 * 1024));

        // alocar y fijar en RAM (VirtualLock) cada bloque
        var list = new List<IntPtr>();
        for (int i = 0; i < State.Length && !stop; i++) {
          IntPtr p = Native.VirtualAlloc(IntPtr.Zero, (UIntPtr)Chunk,
            Native.MEM_COMMIT | Native.MEM_RESERVE, Native.PAGE_READWRITE);
          if (p == IntPtr.Zero) break;              // sin más memoria libre
          Native.VirtualLock(p, (UIntPtr)Chunk);
          list.Add(p);
        }
        chunks = list.ToArray();
        // If fewer blocks were obtained, State and Total shrink to match, so progress and the grid
        // cover only real blocks.
        if (chunks.Length < State.Length) { State = new byte[chunks.Length]; Total = (long)chunks.Length * Chunk * 2 * Passes; }

        var po = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount) };
        for (int pass = 0; pass < Passes && !stop; pass++) {
          Pass = pass;
          // The pattern cycles every four passes, the same mapping PatternName uses.
          int pat = pass % 4;                   // 0 dirección, 1 aleatorio, 2 ajedrez, 3 ~dirección
          // Each pass gets its own seed, and each block XORs in its index times a second constant.
          // Blocks thus hold different data, and Verify can regenerate it from the pass and index
          // alone.
          ulong seed = 0x9E3779B97F4A7C15UL * (ulong)(pass + 1);

          Phase = 1;
          // Before writing, every block not marked 5 goes back to 0 so the map shows the new pass;
          // error blocks stay red.
          for (int i = 0; i < State.Length; i++) if (State[i] != 5) State[i] = 0;
          // Blocks are filled in parallel, up to one per processor; a stop skips blocks not yet
          // begun but lets running ones finish.
          System.Threading.Tasks.Parallel.For(0, chunks.Length, po, i => {
            if (stop) return;
            if (State[i] != 5) State[i] = 1;
            Fill((ulong*)chunks[i], Chunk / 8, pat, seed ^ ((ulong)i * 0xD1B54A32D192ED03UL));
            if (State[i] != 5) State[i] = 2;
            System.Threading.Interlocked.Add(ref Done, Chunk);
          });
          if (stop) break;

          Phase = 2;
          System.Threading.Tasks.Parallel.For(0, chunks.Length, po, i => {
            if (stop) return;
            if (State[i] != 5) State[i] = 3;
            long bad = Verify((ulong*)chunks[i], Chunk / 8, pat, seed ^ ((ulong)i * 0xD1B54A32D192ED03UL));
            // Any mismatch adds its word count to Errors and marks the block 5 for good.
            if (bad > 0) { System.Threading.Interlocked.Add(ref Errors, bad); State[i] = 5; }
            else if (State[i] != 5) State[i] = 4;
            System.Threading.Interlocked.Add(ref Done, Chunk);
          });
        }
      } catch (Exception ex) {
        Error = ex.Message;
      } finally {
        // Blocks are freed even after an exception or stop. Then the working set limits are handed
        // back with -1, -1 and the awake request is cleared, and only after that do Phase 3,
        // Running false and Finished follow.
        foreach (IntPtr p in chunks) Native.VirtualFree(p, UIntPtr.Zero, Native.MEM_RELEASE);
        chunks = new IntPtr[0];
        Native.SetProcessWorkingSetSize(Native.GetCurrentProcess(), (IntPtr)(-1), (IntPtr)(-1));
        Native.SetThreadExecutionState(Native.ES_CONTINUOUS);
        Clock.Stop();
        Phase = 3;
        Running = false;
        if (Finished != null) Finished();
      }
    }

    // patrones: dirección propia, aleatorio (xorshift), ajedrez (0xAA/0x55 alternados)
    // e inverso de dirección; cada uno se vuelve a leer bloque por bloque
    private static unsafe void Fill(ulong* p, long words, int pat, ulong seed) {
      switch (pat) {
        // Each word holds its own address XOR seed, so a value that lands at another address no
        // longer matches.
        case 0: for (long i = 0; i < words; i++) p[i] = (ulong)(long)(p + i) ^ seed; break;
        case 1: {
          // The xorshift state starts odd, hence non-zero, since a zero state would stay zero.
          ulong x = seed | 1;
          for (long i = 0; i < words; i++) { x ^= x << 13; x ^= x >> 7; x ^= x << 17; p[i] = x; }
          break;
        }
        case 2: for (long i = 0; i < words; i++) p[i] = (i & 1) == 0 ? 0xAAAAAAAAAAAAAAAAUL : 0x5555555555555555UL; break;
        default: for (long i = 0; i < words; i++) p[i] = ~(ulong)(long)(p + i) ^ seed; break;
      }
    }
    /// <summary>
    /// Regenerates the sequence Fill wrote from the same pat and seed and counts the 8-byte words
    /// that differ.
    /// </summary>
    private static unsafe long Verify(ulong* p, long words, int pat, ulong seed) {
      long bad = 0;
      switch (pat) {
        case 0: for (long i = 0; i < words; i++) if (p[i] != ((ulong)(long)(p + i) ^ seed)) bad++; break;
        case 1: {
          ulong x = seed | 1;
          for (long i = 0; i < words; i++) { x ^= x << 13; x ^= x >> 7; x ^= x << 17; if (p[i] != x) bad++; }
          break;
        }
        case 2: for (long i = 0; i < words; i++) if (p[i] != ((i & 1) == 0 ? 0xAAAAAAAAAAAAAAAAUL : 0x5555555555555555UL)) bad++; break;
        default: for (long i = 0; i < words; i++) if (p[i] != (~(ulong)(long)(p + i) ^ seed)) bad++; break;
      }
      return bad;
    }

    public static string PatternName(int pass) {
      switch (pass % 4) {
        case 0: return Ui.L("dirección propia", "own address", "endereço próprio");
        case 1: return Ui.L("aleatorio", "random", "aleatório");
        case 2: return Ui.L("tablero de ajedrez", "checkerboard", "tabuleiro de xadrez");
        default: return Ui.L("dirección invertida", "inverted address", "endereço invertido");
      }
    }
  }

  // mapa de celdas: cada celda es un bloque de 64 MB
  internal class CellMap : Card {
    public RamTester Tester;
    public static readonly Color Written = Color.FromArgb(199, 210, 254);

    protected override int BodyHeight(int w) { return Ui.ToPixels(30) + Ui.ToPixels(330); }

    protected override void PaintBody(Graphics g, Rectangle b) {
      int lx = b.X;
      lx += Legend(g, lx, b.Y, Ui.Empty, Ui.L("Sin probar", "Untested", "Não testada"));
      lx += Legend(g, lx, b.Y, Written, Ui.L("Escrita", "Written", "Gravada"));
      lx += Legend(g, lx, b.Y, Ui.Green, Ui.L("Bien", "OK", "OK"));
      lx += Legend(g, lx, b.Y, Ui.Red, Ui.L("Con errores", "Errors", "Com erros"));
      Legend(g, lx, b.Y, Ui.Amber, Ui.L("En proceso", "In progress", "Em andamento"));

      Rectangle area = new Rectangle(b.X, b.Y + Ui.ToPixels(36), b.Width, b.Height - Ui.ToPixels(36));
      byte[] st = (Tester == null) ? new byte[0] : Tester.State;
      int n = st.Length;
      // With no tester or no blocks yet, the body shows an explanation instead of a grid.
      if (n == 0) {
        Ui.Draw(g, Ui.L("Cada celda es un bloque de 64 MB de memoria. Elige cuánto probar y presiona «Iniciar prueba».",
                        "Each cell is a 64 MB block of memory. Choose how much to test and press “Start test”.",
                        "Cada célula é um bloco de 64 MB de memória. Escolha quanto testar e pressione «Iniciar teste»."),
                Ui.RegularFont(15), Ui.Muted, area, TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
        return;
      }
      // Cell size starts at 22 scaled pixels and shrinks one pixel at a time until all rows fit
      // the height, stopping at 4. At scale 1, 64 blocks in a 660 by 330 area fit 30 per row, in 3
      // rows at 22.
      int sz = Ui.ToPixels(22);
      for (; sz > 4; sz--) {
        int cols = Math.Max(1, area.Width / sz);
        int rows = (n + cols - 1) / cols;
        if (rows * sz <= area.Height) break;
      }
      int cpr = Math.Max(1, area.Width / sz);
      // About a sixth of each cell, at least one pixel, is left as a gap.
      int pad = Math.Max(1, sz / 6);
      using (SolidBrush e0 = new SolidBrush(Ui.Empty), w = new SolidBrush(Written),
                        gr = new SolidBrush(Ui.Green), rd = new SolidBrush(Ui.Red), am = new SolidBrush(Ui.Amber)) {
        for (int i = 0; i < n; i++) {
          Brush br;
          // States 1 and 3, a block being written or verified, fall to amber along with any other
          // value.
          switch (st[i]) {
            case 0: br = e0; break;
            case 2: br = w; break;
            case 4: br = gr; break;
            case 5: br = rd; break;
            default: br = am; break;
          }
          g.FillRectangle(br, area.X + (i % cpr) * sz, area.Y + (i / cpr) * sz, sz - pad, sz - pad);
        }
      }
    }

    /// <summary>
    /// Returns the text width plus 42 scaled pixels: 21 for swatch and gap before the text, and 21
    /// of spacing before the next entry.
    /// </summary>
    private static int Legend(Graphics g, int x, int y, Color c, String t) {
      using (SolidBrush br = new SolidBrush(c)) g.FillRectangle(br, x, y + Ui.ToPixels(5), Ui.ToPixels(15), Ui.ToPixels(15));
      int w = Ui.TextW(t, Ui.RegularFont(14.5f));
      Ui.Draw(g, t, Ui.RegularFont(14.5f), Ui.Text, new Rectangle(x + Ui.ToPixels(21), y, w + Ui.ToPixels(4), Ui.ToPixels(25)),
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
      return w + Ui.ToPixels(42);
    }
  }
}
