using System;
using System.IO;
using System.Linq;
using Xunit;

// The game's state is static, so no two tests fly at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Flight
{
    public static T Module<T>(this Host host)
    {
        return host.Modules().OfType<T>().First();
    }

    public static double Stored(this Host host, string resourceName)
    {
        double amount, maxAmount;
        host.vessel.GetConnectedResourceTotals(PartResourceLibrary.Instance.GetDefinition(resourceName).id, out amount, out maxAmount);
        return amount;
    }

    public static void Take(this Host host, string resourceName, double amount)
    {
        host.vessel.RequestResource(host.vessel.parts[0], PartResourceLibrary.Instance.GetDefinition(resourceName).id, amount, true);
    }

    public static float Glow(this PartModule module)
    {
        return module.part.GetPartRenderers()[0].material.GetColor("_EmissiveColor").r;
    }

    public static double Speed(this Host host)
    {
        return Vector3d.Magnitude(host.vessel.orbit.GetRelativeVel());
    }

    /// <summary>
    /// What the action printed: screen messages and log lines.
    /// </summary>
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>
    /// A vessel of the parts, its warp core on and its coils charged, 2500 ticks in all.
    /// </summary>
    public static Host Charged(params string[] partNames)
    {
        Host host = new Host(partNames);
        host.Use("Warp Core Status");
        host.Use("Charge Warp Coils");
        host.Run(2510);
        return host;
    }

    /// <summary>
    /// A warp core, a charged coil and a generator that has checked it: Ready.
    /// </summary>
    public static Host ReadyDrive()
    {
        Host host = Charged("SWWarpCore", "SWWarpCoil", "SWWarpGenerator");
        host.Use("Check Ready Status");
        return host;
    }
}
