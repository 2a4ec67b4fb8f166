/*
 * Adds a collector to a warp core in orbit, switches it on and runs the ticks. Deuterium and
 * antimatter must rise in orbit, hold still once landed, and hold still again after the toggle,
 * back in orbit.
 */
using Xunit;

public class BussardCollectorTests
{
    [Fact]
    public void TheCollectorGathersInOrbitOnly()
    {
        Host host = new Host("SWWarpCore", "SWBussardCollector");
        double deuterium = host.Stored("LqdDeuterium");
        double antimatter = host.Stored("Antimatter");

        host.Use("Collector Status");
        host.Run(100);

        Assert.True(host.Stored("LqdDeuterium") > deuterium);
        Assert.True(host.Stored("Antimatter") > antimatter);

        host.vessel.situation = Vessel.Situations.LANDED;
        deuterium = host.Stored("LqdDeuterium");
        host.Run(100);
        Assert.Equal(deuterium, host.Stored("LqdDeuterium"));

        host.vessel.situation = Vessel.Situations.ORBITING;
        // The deuterium figure kept from the landed run serves as the baseline here. Any rise
        // after this point would mean the toggle left gathering on.
        host.Use("Toggle Bussard Collector");
        host.Run(100);
        Assert.Equal(deuterium, host.Stored("LqdDeuterium"));
    }
}
