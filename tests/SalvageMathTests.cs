/*
 * Checks the refund arithmetic directly, without the world: rounding up, clamping of rates,
 * negative costs, and which upgrade levels count as paid.
 */
using ChestSalvage;
using Xunit;

public class SalvageMathTests
{
    [Fact]
    public void RefundRoundsUpClampsRatesAndIgnoresNegativeCosts()
    {
        Assert.Equal(2 + 2, SalvageMath.Refund(3, new[] { 1, 2 }, 0.5f, 0.5f));
        Assert.Equal(15, SalvageMath.Refund(25, new int[0], 0.6f, 1f)); // 25 * 0.6f is just above 15
        // A 1.5 base rate counts as 1 and a negative upgrade rate as 0, so only the 4 comes back.
        Assert.Equal(4 + 0, SalvageMath.Refund(4, new[] { 5 }, 1.5f, -1f));
        Assert.Equal(4, SalvageMath.Refund(-5, new[] { -3, 4 }, 1f, 1f));
    }

    [Fact]
    public void UpgradeLevelsArePaidUpToMaxQualityOrPastItForUpgraderResources()
    {
        Assert.True(SalvageMath.PaidOnCraft(false) && !SalvageMath.PaidOnCraft(true));
        Assert.Equal(new[] { 2, 3 }, SalvageMath.PaidUpgradeLevels(5, 3, false));
        Assert.Empty(SalvageMath.PaidUpgradeLevels(1, 3, false));
        Assert.Equal(new[] { 4, 5 }, SalvageMath.PaidUpgradeLevels(5, 3, true));
    }
}
