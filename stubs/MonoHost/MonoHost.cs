// Stand-in for the Windows host, Mono only: runs the given program,
//   mono MonoHost.exe Program.exe [arguments]
// with two things Windows gives and Mono lacks:
// - SystemInformation.PowerStatus, which Mono's X11 Windows Forms does not have (it throws
//   NotImplementedException), filled from the battery that WMI reports (BatteryStatus and
//   BatteryFullChargedCapacity in root\wmi);
// - low-level keyboard hooks called on the thread that installed them: the Windows API
//   stand-in beside the program (libmivezawin32.so) queues key events, and this posts their
//   delivery to that thread's message loop;
// - the shell's start of a file: the program's own path (here this host's) starts the program
//   again through this host, with the same rights, as there is no elevation off Windows; a
//   document or a web address goes to the desktop's opener, xdg-open.
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HarmonyLib;

static class MonoHost
{
    static string program;

    static int Main(string[] args)
    {
        program = Path.GetFullPath(args[0]);
        Type driver = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIDriver");
        new Harmony("MonoHost").Patch(AccessTools.PropertyGetter(driver, "PowerStatus"),
            prefix: new HarmonyMethod(typeof(MonoHost), nameof(PowerStatus)));
        new Harmony("MonoHost").Patch(AccessTools.Method(typeof(Process), "Start", Type.EmptyTypes),
            prefix: new HarmonyMethod(typeof(MonoHost), nameof(ShellStart)));
        string stub = Path.Combine(Path.GetDirectoryName(program), "libmivezawin32.so");
        if (File.Exists(stub)) DeliverHooks(stub);
        return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
    }

    [DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
    [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr handle, string name);
    delegate void Post();
    delegate int Deliver();
    delegate void SetPost(Post post);
    static Post post;   // kept alive while native code holds it

    // This thread runs the program's message loop, where its hooks are installed.
    static void DeliverHooks(string stub)
    {
        IntPtr lib = dlopen(stub, 2);   // RTLD_NOW: the same library the program's dllmap loads
        var deliver = (Deliver)Marshal.GetDelegateForFunctionPointer(dlsym(lib, "mivezawin32_deliver"), typeof(Deliver));
        var loop = new WindowsFormsSynchronizationContext();
        post = () => loop.Post(_ => deliver(), null);
        ((SetPost)Marshal.GetDelegateForFunctionPointer(dlsym(lib, "mivezawin32_set_post"), typeof(SetPost)))(post);
    }

    static void ShellStart(Process __instance)
    {
        ProcessStartInfo s = __instance.StartInfo;
        if (!s.UseShellExecute) return;
        if (s.FileName == Application.ExecutablePath) s.Arguments = "\"" + program + "\" " + s.Arguments;
        else { s.Arguments = "\"" + s.FileName + "\""; s.FileName = "xdg-open"; s.UseShellExecute = false; }
    }

    static ManagementBaseObject First(string wql)
    {
        try
        {
            using (var s = new ManagementObjectSearcher(@"root\wmi", wql))
                foreach (ManagementBaseObject o in s.Get()) return o;
        }
        catch (Exception) { }
        return null;
    }

    static bool PowerStatus(ref PowerStatus __result)
    {
        ManagementBaseObject st = First("SELECT PowerOnline, Charging, Discharging, RemainingCapacity, DischargeRate FROM BatteryStatus");
        ManagementBaseObject full = First("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity");
        BatteryChargeStatus charge = BatteryChargeStatus.NoSystemBattery;
        PowerLineStatus line = PowerLineStatus.Online;
        float percent = 1f;
        int remaining = -1;
        if (st != null && full != null && Convert.ToDouble(full["FullChargedCapacity"]) > 0)
        {
            double left = Convert.ToDouble(st["RemainingCapacity"]), rate = Convert.ToDouble(st["DischargeRate"]);
            percent = (float)Math.Min(1, left / Convert.ToDouble(full["FullChargedCapacity"]));
            // The levels Windows uses: high above 66 %, low under 33 %, critical under 5 %.
            charge = percent > 0.66f ? BatteryChargeStatus.High : percent < 0.05f ? BatteryChargeStatus.Critical
                : percent < 0.33f ? BatteryChargeStatus.Low : 0;
            if (Convert.ToBoolean(st["Charging"])) charge |= BatteryChargeStatus.Charging;
            line = Convert.ToBoolean(st["PowerOnline"]) ? PowerLineStatus.Online : PowerLineStatus.Offline;
            if (Convert.ToBoolean(st["Discharging"]) && rate > 0) remaining = (int)(left / rate * 3600);
        }
        __result = (PowerStatus)Activator.CreateInstance(typeof(PowerStatus), BindingFlags.Instance | BindingFlags.NonPublic, null,
            new object[] { charge, -1, percent, remaining, line }, null);
        return false;
    }
}
