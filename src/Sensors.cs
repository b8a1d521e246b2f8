using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MiveZa
{
    // Live readings, once a second: processor load, memory in use, processor temperature and
    // one temperature per disk. Read on a worker thread, stored on the UI thread.
    internal class Sensors
    {
        public readonly List<Sensor> All = new List<Sensor>();
        public event Action Updated;

        MainForm main;
        volatile bool running;
        List<DiskInfo> disks = new List<DiskInfo>();

        public void Start(MainForm m)
        {
            if (running) return;
            main = m;
            running = true;
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop() { running = false; }

        public void SetDisks(List<DiskInfo> d) { disks = d; }

        void Loop()
        {
            PerformanceCounter load = null;
            try { load = new PerformanceCounter("Processor", "% Processor Time", "_Total"); load.NextValue(); } catch { }
            while (running)
            {
                Thread.Sleep(1000);
                float cpu = float.NaN;
                try { if (load != null) cpu = load.NextValue(); } catch { }
                Native.MEMORYSTATUSEX m = Native.Memory();
                float mem = m.ullTotalPhys > 0 ? (float)((m.ullTotalPhys - m.ullAvailPhys) * 100.0 / m.ullTotalPhys) : float.NaN;
                float cpuTemp = CpuTemp();
                List<DiskInfo> ds = disks;
                float[] diskTemps = new float[ds.Count];
                for (int i = 0; i < ds.Count; i++)
                {
                    int t = HwInfo.DiskTemp(ds[i].Number);
                    diskTemps[i] = t < 0 ? float.NaN : t;
                }
                main.RunOnUiThread(() =>
                {
                    Push("cpu", Ui.L("Uso del procesador", "Processor load", "Uso do processador"), "%", false, 3, cpu);
                    Push("mem", Ui.L("Memoria en uso", "Memory in use", "Memória em uso"), "%", false, 0, mem);
                    Push("cputemp", Ui.L("Temperatura del procesador", "Processor temperature", "Temperatura do processador"), "°C", true, 1, cpuTemp);
                    for (int i = 0; i < ds.Count; i++) Push("disk" + ds[i].Number, ds[i].Name, "°C", true, 1, diskTemps[i]);
                    if (Updated != null) Updated();
                });
            }
            if (load != null) load.Dispose();
        }

        // The hottest ACPI thermal zone; the value comes in tenths of a kelvin.
        static float CpuTemp()
        {
            float max = float.NaN;
            foreach (var o in HwInfo.Q(@"root\wmi", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature"))
            {
                try
                {
                    float c = (float)(Convert.ToDouble(o["CurrentTemperature"]) / 10 - 273.15);
                    if (float.IsNaN(max) || c > max) max = c;
                }
                catch { }
            }
            return max;
        }

        void Push(string key, string name, string unit, bool temp, int kind, float v)
        {
            Sensor s = All.Find(x => x.Key == key);
            if (s == null) { s = new Sensor { Key = key, Unit = unit, IsTemp = temp, Kind = kind }; All.Add(s); }
            s.Name = name;
            s.Push(v);
        }
    }

    internal class Sensor
    {
        public string Key;
        public string Name;
        public string Unit;
        public bool IsTemp;
        public int Kind;
        public float Value = float.NaN, Max = float.NaN;
        /// <summary>
        /// Fixed window of the last 90 readings; the newest value is always at the last index and
        /// the oldest at index 0. Count tells how many slots at the end hold real readings until
        /// the window fills, after which it stays at 90.
        /// </summary>
        public readonly float[] Hist = new float[90];
        public int Count;
        /// <summary>
        /// Value takes v even when it is NaN, so the current reading can show as missing while Max
        /// and the history keep older data.
        /// </summary>
        public void Push(float v)
        {
            Value = v;
            // Max ignores NaN readings, so a sensor that briefly fails to report keeps its
            // previous peak; Max stays NaN only until the first real value arrives.
            if (!float.IsNaN(v) && (float.IsNaN(Max) || v > Max)) Max = v;
            // Shifts every entry one slot toward the start, dropping the oldest reading, before
            // the new one is stored at the end. This costs 89 copies per push but keeps the
            // history in time order for drawing.
            Array.Copy(Hist, 1, Hist, 0, Hist.Length - 1);
            Hist[Hist.Length - 1] = v;
            if (Count < Hist.Length) Count++;
        }
    }
}
