/*
 * Drives the warp coil module through a simulated host vessel: charging from warp plasma, refusing
 * to charge without a core or plasma, discharging, draining under warp and keeping its charge
 * across a reload. Each test turns actions on by label with Use, advances the simulation a number
 * of ticks with Run, then reads percentCharged, chargeStatus and Glow from the coil.
 * Flight.Charged and Flight.ReadyDrive hand back hosts whose coil already holds a full charge.
 */
using TrekDrive;
using Xunit;

public class WarpCoilTests
{
    [Fact]
    public void ChargingTurnsPlasmaIntoAFullCharge()
    {
        SW_ModuleWarpCoil coil = Flight.Charged("SWWarpCore", "SWWarpCoil").Module<SW_ModuleWarpCoil>();

        Assert.True(coil.percentCharged >= 100f);
        Assert.Equal("Charged", coil.chargeStatus);
        // Glow follows the charge: 1 at a full charge here, and 0 once the coil is discharged in
        // the test below.
        Assert.Equal(1f, coil.Glow(), 3);

        // A charge saved halfway goes on from there after a load.
        Host halfway = new Host("SWWarpCore", "SWWarpCoil");
        halfway.Use("Warp Core Status");
        halfway.Use("Charge Warp Coils");
        halfway.Run(1250);
        halfway.Reload();
        halfway.Use("Charge Warp Coils");
        halfway.Run(1);
        // The expected 50.04 fits a steady 0.04 percent a tick: the 1250 ticks before the reload
        // give 50, and the one tick after it adds 0.04.
        Assert.Equal(50.04f, halfway.Module<SW_ModuleWarpCoil>().percentCharged, 2);
    }

    [Fact]
    public void ChargingIsDroppedWithNoWarpCoreOrNoPlasma()
    {
        Host alone = new Host("SWWarpCoil");
        alone.Use("Charge Warp Coils");
        Assert.Contains("[screen] NO WARP CORE INSTALLED - CANNOT CHARGE COILS!", Flight.Printed(() => alone.Run(1)));

        Host idle = new Host("SWWarpCore", "SWWarpCoil");
        idle.Use("Charge Warp Coils");
        Assert.Contains("[screen] NOT ENOUGH WARP PLASMA TO CHARGE COILS!", Flight.Printed(() => idle.Run(1)));

        idle.Use("Warp Core Status");
        idle.Run(100);
        // Starting the core afterwards does not start charging, because the earlier request was
        // dropped, so the coil stays at zero.
        Assert.Equal(0f, idle.Module<SW_ModuleWarpCoil>().percentCharged);
    }

    [Fact]
    public void DischargingEmptiesTheCoil()
    {
        Host host = Flight.Charged("SWWarpCore", "SWWarpCoil");

        host.Use("Discharge Warp Coils");
        host.Run(2510);

        SW_ModuleWarpCoil coil = host.Module<SW_ModuleWarpCoil>();
        Assert.True(coil.percentCharged <= 0f);
        Assert.Equal("Not Charged", coil.chargeStatus);
        Assert.Equal(0f, coil.Glow(), 3);
    }

    [Fact]
    public void UnderWarpTheCoilHeatsAndDrainsOnceThePlasmaRunsOut()
    {
        Host host = Flight.ReadyDrive();
        SW_ModuleWarpCoil coil = host.Module<SW_ModuleWarpCoil>();
        host.Use("Warp Core Status");
        // Taking plasma away leaves the coil with nothing to draw on, so under warp it loses
        // charge until it falls below cutoffThreshold.
        host.Take("WarpPlasma", 1000);
        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 1f;

        host.Run(10);
        Assert.True(coil.part.temperature > 0);
        Assert.True(coil.percentCharged < 100f);

        string printed = Flight.Printed(() => host.Run(1000));
        Assert.True(coil.percentCharged < coil.cutoffThreshold);
        Assert.Equal("Not Charged", coil.chargeStatus);
        Assert.Contains("[screen] WARP COILS DISCHARGED - CANNOT GO TO WARP!", printed);
        Assert.False(host.Module<SW_ModuleWarpGenerator>().driveActive);

        // The velocity is set by hand after the drive has shut down, so dropping the throttle to
        // zero must no longer reshape the orbit and the speed of 3000 must stay.
        host.vessel.orbit.UpdateFromStateVectors(host.vessel.orbit.pos.xzy, new Vector3d(0, 3000, 0), host.vessel.mainBody, 0);
        host.vessel.ctrlState.mainThrottle = 0f;
        host.Run(1);
        Assert.Equal(3000, host.Speed(), 6);
    }

    [Fact]
    public void AChargedCoilAndAReadyDriveSurviveASaveAndLoad()
    {
        Host host = Flight.ReadyDrive();
        host.Use("Engage Warp Drive");
        host.Run(1);

        host.Reload();

        SW_ModuleWarpCoil coil = host.Module<SW_ModuleWarpCoil>();
        SW_ModuleWarpGenerator generator = host.Module<SW_ModuleWarpGenerator>();
        Assert.True(coil.coilCharged);
        Assert.Equal(1f, coil.Glow(), 3);
        Assert.Equal("Ready", generator.driveStatus);
        Assert.False(generator.driveActive);

        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 0.5f;
        host.Run(1);
        Assert.Equal(0.5f, generator.currentWF);
    }
}
