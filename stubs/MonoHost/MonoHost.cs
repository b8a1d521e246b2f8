// Stand-in for the Windows host, Mono only. Mono's X11 Windows Forms has no
// SystemInformation.PowerStatus (it throws NotImplementedException); on Windows it is the
// power manager's battery state. This launcher fills it from the battery that WMI reports
// (BatteryStatus and BatteryFullChargedCapacity in root\wmi), then runs the given program:
//   mono MonoHost.exe Program.exe [arguments]
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using HarmonyLib;

static class MonoHost
{
    static int Main(string[] args)
    {
        Type driver = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIDriver");
        new Harmony("MonoHost").Patch(AccessTools.PropertyGetter(driver, "PowerStatus"),
            prefix: new HarmonyMethod(typeof(MonoHost), nameof(PowerStatus)));
        return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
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
            if ((bool)st["Charging"]) charge |= BatteryChargeStatus.Charging;
            line = (bool)st["PowerOnline"] ? PowerLineStatus.Online : PowerLineStatus.Offline;
            if ((bool)st["Discharging"] && rate > 0) remaining = (int)(left / rate * 3600);
        }
        __result = (PowerStatus)Activator.CreateInstance(typeof(PowerStatus), BindingFlags.Instance | BindingFlags.NonPublic, null,
            new object[] { charge, -1, percent, remaining, line }, null);
        return false;
    }
}
