/*
 * Checks CapUtility's number formatting and investor arithmetic through direct static calls, with
 * no scene or frames involved. The cases cover large numbers named by their power of a thousand,
 * the split of such a name into number and unit, the investor count for an amount, and the
 * cleaning of comma-separated data lines.
 */
using Xunit;

public class CapUtilityTests
{
    [Theory]
    [InlineData(950, false, "950")]
    [InlineData(1234.5, false, "1,234.50")]
    [InlineData(999999, false, "999,999")]
    [InlineData(1234567, false, "1.235 million")]
    [InlineData(2500000000, false, "2.500 billion")]
    [InlineData(2500000000, true, "2.500 B")]
    [InlineData(1e66, false, "1,000.000 vigintillion")]
    public void NumbersAreNamedByTheirPowerOfAThousandFromAMillionUp(double number, bool shortNames, string expected)
    {
        Assert.Equal(expected, CapUtility.NumberToNamedString(number, shortNames));
    }

    [Fact]
    public void NamedStringsSplitNumberAndUnit()
    {
        CapUtility.NumberToNamedStrings(3e12, out var number, out var unit);
        Assert.Equal(("3.000", "trillion"), (number, unit));
        CapUtility.NumberToNamedStrings(12, out number, out unit);
        Assert.Equal(("12", ""), (number, unit));
    }

    [Fact]
    public void InvestorsGrowWithTheSquareRootOfEarnings()
    {
        // The counts fit the square root of the amount in millions, rounded down: 1e8 is 100
        // million, root 10. 999,999 falls just short of 1, and a negative amount gives 0.
        Assert.Equal(0, CapUtility.InvestorsForAmount(999999));
        Assert.Equal(1, CapUtility.InvestorsForAmount(1e6));
        Assert.Equal(10, CapUtility.InvestorsForAmount(1e8));
        Assert.Equal(0, CapUtility.InvestorsForAmount(-5));
        // A run's gain is the difference of two totals, so the same earnings give fewer investors later.
        Assert.True(CapUtility.InvestorsForAmount(2e8) - CapUtility.InvestorsForAmount(1e8) < 10);
    }

    [Fact]
    public void DataLinesLoseLineEndsAndSpacesAndEmptyRowsVanish()
    {
        // Spaces around each field and the trailing carriage return go, and a row of bare commas
        // becomes empty.
        Assert.Equal("Hot Dogs,1.5,4", CapUtility.CleanDataLine(" Hot Dogs , 1.5,4\r"));
        Assert.Equal("", CapUtility.CleanDataLine(",,,\r"));
    }
}
