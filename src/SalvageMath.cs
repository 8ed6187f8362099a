/*
 * Pure refund arithmetic for salvaging: it picks which upgrade levels a resource was paid at,
 * whether it was paid at craft time, and scales base and upgrade costs by separate rates, rounding
 * each part up.
 */
using System;

namespace ChestSalvage
{
    public static class SalvageMath
    {
        public static int Refund(int baseCost, int[] upgradeCosts, float baseRate, float upgradeRate)
        {
            int upgradeTotal = 0;
            foreach (int cost in upgradeCosts)
            {
                upgradeTotal += Math.Max(cost, 0);
            }

            return Scale(Math.Max(baseCost, 0), baseRate) + Scale(upgradeTotal, upgradeRate);
        }

        public static bool PaidOnCraft(bool upgraderResource)
        {
            return !upgraderResource;
        }

        public static int[] PaidUpgradeLevels(int quality, int maxQuality, bool upgraderResource)
        {
            // Craft resources are paid at levels 2 to min(quality, maxQuality); upgrader resources
            // only above maxQuality. E.g. quality 3, maxQuality 4 gives levels 2 and 3.
            int firstPaidLevel = upgraderResource ? Math.Max(maxQuality, 1) + 1 : 2;
            int topPaidLevel = upgraderResource ? quality : Math.Min(quality, maxQuality);
            if (topPaidLevel < firstPaidLevel)
            {
                return new int[0];
            }

            int[] levels = new int[topPaidLevel - firstPaidLevel + 1];
            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = firstPaidLevel + i;
            }

            return levels;
        }

        private static int Scale(int amount, float rate)
        {
            float clamped = Math.Max(0f, Math.Min(rate, 1f));
            // Rounding to four decimals before Ceiling stops float error from bumping a whole
            // result up; e.g. 5 at 0.5 gives 2.5, then 3.
            return (int)Math.Ceiling(Math.Round(amount * clamped, 4));
        }
    }
}
