/*
 * Covers the warp generator module: the ready check against its coil parts, engaging warp on
 * throttle, shutting down for lack of electric charge, orbit handling on leaving warp, the gravity
 * brake near a moon and the coil count made on staging. Hosts are built from named parts and
 * driven by action labels, event invocations and ticks. The tests then read back driveStatus,
 * driveActive, currentWF and the orbit. The orbit tests compare Host.Speed against the circular
 * speed sqrt(gravParameter / radius).
 */
using System;
using System.Linq;
using TrekDrive;
using Xunit;

public class WarpGeneratorTests
{
    [Fact]
    public void TheDriveIsReadyOnlyWhenEveryCoilIsCharged()
    {
        Host host = new Host("SWWarpCore", "SWWarpCoil", "SWWarpCoil", "SWWarpGenerator");
        host.Use("Warp Core Status");
        // Invokes ChargeCoil on the first coil part alone, so the second coil is still uncharged
        // when readiness is checked.
        host.vessel.parts[1].Modules[0].Events["ChargeCoil"].Invoke();
        host.Run(2510);

        host.Use("Check Ready Status");
        Assert.Equal("Not Ready", host.Module<SW_ModuleWarpGenerator>().driveStatus);

        host.vessel.parts[2].Modules[0].Events["ChargeCoil"].Invoke();
        host.Run(2510);
        host.Use("Check Ready Status");
        Assert.Equal("Ready", host.Module<SW_ModuleWarpGenerator>().driveStatus);

        Host noCoil = new Host("SWWarpCore", "SWWarpGenerator");
        noCoil.Run(1);
        noCoil.Use("Check Ready Status");
        // A generator with no coil part at all is not ready.
        Assert.Equal("Not Ready", noCoil.Module<SW_ModuleWarpGenerator>().driveStatus);

        // A coil part counts once however many coils it holds, and the generator's own part not at all.
        Host combined = new Host("SWWarpCore", "SWWarpCoil", "SWWarpGenerator");
        foreach (Part part in combined.vessel.parts.Skip(1))
        {
            part.Modules.Add(new SW_ModuleWarpCoil { part = part });
        }
        combined.Use("Warp Core Status");
        combined.Run(1300);
        combined.Use("Charge Warp Coils");
        combined.Run(2510);
        combined.Use("Check Ready Status");
        Assert.Equal("Ready", combined.Module<SW_ModuleWarpGenerator>().driveStatus);
    }

    [Fact]
    public void AReadyDriveWarpsOnChargeAndADriveThatIsNotReadyStaysOff()
    {
        Host host = Flight.ReadyDrive();
        SW_ModuleWarpGenerator generator = host.Module<SW_ModuleWarpGenerator>();
        host.Use("Warp Core Status");
        double radius = host.vessel.orbit.radius;
        double charge = host.Stored("ElectricCharge");

        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 0.5f;
        host.Run(10);

        // maxWarp scaled by the 0.5 throttle gives the warp factor, and the larger orbit radius
        // shows the vessel moved under warp.
        Assert.Equal((float)generator.maxWarp * 0.5f, generator.currentWF);
        Assert.True(host.vessel.orbit.radius > radius);
        // A start-up pull of one tick's electricityReq, then electricityReq * (1 + throttle) a tick.
        Assert.Equal(charge - generator.electricityReq * 0.02 * (1 + 10 * 1.5), host.Stored("ElectricCharge"), 3);

        Host unready = new Host("SWWarpCore", "SWWarpCoil", "SWWarpGenerator");
        unready.Use("Toggle Warp Drive");
        unready.Run(1);
        // Without a charged coil the toggle leaves the drive off.
        Assert.False(unready.Module<SW_ModuleWarpGenerator>().driveActive);
    }

    [Fact]
    public void TheDriveStopsWithTooLittleElectricCharge()
    {
        Host host = Flight.ReadyDrive();
        host.Use("Warp Core Status");
        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 0.5f;
        host.Run(10);

        // Leaves only 10 units of charge, which the next tick's demand cannot meet.
        host.Take("ElectricCharge", host.Stored("ElectricCharge") - 10);
        string printed = Flight.Printed(() => host.Run(1));

        Assert.Contains("[screen] WARP DRIVE DEACTIVATED - NOT ENOUGH ELECTRIC CHARGE!", printed);
        Assert.False(host.Module<SW_ModuleWarpGenerator>().driveActive);

        // The warp has disengaged already: a later burn stays when the throttle comes back to zero.
        host.vessel.orbit.UpdateFromStateVectors(host.vessel.orbit.pos.xzy, new Vector3d(0, 3000, 0), host.vessel.mainBody, 0);
        host.vessel.ctrlState.mainThrottle = 0f;
        host.Run(1);
        Assert.Equal(3000, host.Speed(), 6);
    }

    [Fact]
    public void LeavingWarpMakesTheOrbitCircularInEasyModeOnly()
    {
        Host host = Flight.ReadyDrive();
        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 0.5f;
        host.Run(20);
        host.vessel.ctrlState.mainThrottle = 0f;
        host.Run(1);

        // This is taken after leaving warp in the default mode, where the speed must equal the
        // circular speed at the new radius.
        double circular = Math.Sqrt(host.vessel.mainBody.gravParameter / host.vessel.orbit.radius);
        Assert.Equal(circular, host.Speed(), 6);

        host.Use("Toggle Orbit Mode");
        host.Use("Engage Warp Drive");
        host.vessel.ctrlState.mainThrottle = 0.5f;
        host.Run(20);
        host.vessel.ctrlState.mainThrottle = 0f;
        host.Run(1);

        Assert.Equal(circular, host.Speed(), 6);
        // After Toggle Orbit Mode the vessel keeps its old circular speed while the radius has
        // changed, so the orbit is not made circular again.
        Assert.NotEqual(circular, Math.Sqrt(host.vessel.mainBody.gravParameter / host.vessel.orbit.radius), 6);
    }

    [Fact]
    public void GravityBrakeAroundTheMoonAddsThePlanetsTerm()
    {
        Host host = new Host("SWWarpGenerator");
        host.Run(1);
        CelestialBody planet = FlightGlobals.Bodies[1];
        CelestialBody moon = FlightGlobals.Bodies[2];
        // Places the vessel 100000 beyond the moon's radius, moving at 500 at right angles to that
        // offset, with the moon as main body.
        host.vessel.orbit.UpdateFromStateVectors(new Vector3d(moon.Radius + 100000, 0, 0), new Vector3d(0, 500, 0), moon, 0);

        SW_ModuleWarpGenerator generator = host.Module<SW_ModuleWarpGenerator>();
        generator.GravityBrake();

        double moonTerm = Math.Pow(0.95 * moon.Radius / (moon.Radius + 100000), 0.9);
        double planetTerm = Math.Pow(0.95 * planet.Radius / moon.orbit.radius, 0.9);
        // Each term is (0.95 * body radius / distance) ^ 0.9; for the planet the distance is the
        // moon's orbital radius rather than the vessel's.
        Assert.Equal(1 - moonTerm - planetTerm, generator.GravityBrakes, 12);

        // Close to the Mun's ground the terms add up past one: the brake stops the warp.
        host.vessel.orbit.UpdateFromStateVectors(new Vector3d(moon.Radius + 1000, 0, 0), new Vector3d(0, 500, 0), moon, 0);
        generator.Engage(1f);
        // The unchanged radius after Engage shows that no warp movement took place.
        Assert.Equal(moon.Radius + 1000, host.vessel.orbit.radius, 6);
    }

    [Fact]
    public void AtLeastOneCoilIsRequiredAndStagingCountsTheCoilParts()
    {
        Host host = new Host("SWWarpCore", "SWWarpCoil", "SWWarpCoil", "SWWarpGenerator");
        SW_ModuleWarpGenerator generator = host.Module<SW_ModuleWarpGenerator>();
        generator.minNacelles = 0;

        // Staging raises a minNacelles of 0 to 1 and counts the two coil parts into numNacelles.
        host.Stage();

        Assert.Equal(1, generator.minNacelles);
        Assert.Equal(2, generator.numNacelles);

        // With its coil parts gone, staging again leaves the drive short of coils.
        host.vessel.parts.RemoveRange(1, 2);
        host.Stage();
        host.Use("Check Ready Status");
        // The count made at this second staging, not the earlier 2, decides readiness.
        Assert.Equal("Not Ready", generator.driveStatus);
    }
}
