/*
 * Checks the warp core's conversion: while it is active it draws down Antimatter and LqdDeuterium
 * and adds WarpPlasma and ElectricCharge, and once it is toggled off all four stored amounts stay
 * fixed. The order of the resources array matches the indices into before that the assertions
 * read.
 */
using System.Linq;
using Xunit;

public class WarpCoreTests
{
    private static readonly string[] resources = { "Antimatter", "LqdDeuterium", "WarpPlasma", "ElectricCharge" };

    [Fact]
    public void ActiveWarpCoreTurnsAntimatterAndDeuteriumIntoPlasmaAndCharge()
    {
        Host host = new Host("SWWarpCore");
        double[] before = resources.Select(host.Stored).ToArray();

        host.Use("Warp Core Status");
        host.Run(300);

        Assert.True(host.Stored("Antimatter") < before[0]);
        Assert.True(host.Stored("LqdDeuterium") < before[1]);
        Assert.True(host.Stored("WarpPlasma") > before[2]);
        Assert.True(host.Stored("ElectricCharge") > before[3]);

        host.Use("Toggle Warp Core");
        double[] stopped = resources.Select(host.Stored).ToArray();
        host.Run(100);

        Assert.Equal(stopped, resources.Select(host.Stored).ToArray());
    }
}
