using System.Linq;
using System.Reflection;
using TrekDrive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WarpCoreTests
{
    private static double Stored(Vessel vessel, string resourceName)
    {
        double amount, maxAmount;
        vessel.GetConnectedResourceTotals(PartResourceLibrary.Instance.GetDefinition(resourceName).id, out amount, out maxAmount);
        return amount;
    }

    [Fact]
    public void ActiveWarpCoreTurnsAntimatterAndDeuteriumIntoPlasmaAndCharge()
    {
        Part part = PartLoader.LoadPart("SWWarpCore");
        Vessel vessel = new Vessel();
        vessel.parts.Add(part);
        part.vessel = vessel;
        FlightGlobals.ActiveVessel = vessel;
        HighLogic.LoadedScene = GameScenes.FLIGHT;
        SW_ModuleWarpCore core = part.FindModulesImplementing<SW_ModuleWarpCore>().Single();
        core.OnStart(PartModule.StartState.Flying);
        typeof(SW_ModuleWarpCore).GetField("activateWarpCore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(core, true);
        string[] names = { "Antimatter", "LqdDeuterium", "WarpPlasma", "ElectricCharge" };
        double[] before = names.Select(n => Stored(vessel, n)).ToArray();

        for (int tick = 0; tick < 300; tick++)
        {
            core.FixedUpdate();
        }

        Assert.True(Stored(vessel, "Antimatter") < before[0]);
        Assert.True(Stored(vessel, "LqdDeuterium") < before[1]);
        Assert.True(Stored(vessel, "WarpPlasma") > before[2]);
        Assert.True(Stored(vessel, "ElectricCharge") > before[3]);
    }
}
