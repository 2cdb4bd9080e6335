/*
 * Checks how AgeCalculator.ToSpanishString turns the span between two dates into Spanish years,
 * months and days: which month days are borrowed from, that argument order doesn't matter,
 * singular forms, dropped zero units and the joining words.
 */
using ConsultasEnLinea.Helpers;

namespace ConsultasEnLinea.Tests;

public class AgeCalculatorTests
{
    [Fact]
    public void ToSpanishString_BorrowsDaysFromTheMonthBeforeTheLaterDate()
    {
        var from = new DateOnly(2000, 5, 20);
        var to = new DateOnly(2024, 3, 10);

        // From 2000-05-20 there are 23 years to 2023-05-20 and 9 months to 2024-02-20; February
        // 2024 has 29 days, so 9 plus 10 gives 19.
        Assert.Equal("23 años, 9 meses y 19 días", AgeCalculator.ToSpanishString(from, to));
        Assert.Equal("23 años, 9 meses y 19 días", AgeCalculator.ToSpanishString(to, from));
    }

    [Theory]
    [InlineData("2023-01-01", "2024-02-02", "1 año, 1 mes y 1 día")]
    [InlineData("2000-01-01", "2002-01-05", "2 años y 4 días")]
    [InlineData("2024-03-10", "2024-03-10", "0 días")]
    public void ToSpanishString_SingularUnitsOmittedZerosAndJoins(string from, string to, string expected)
    {
        Assert.Equal(expected, AgeCalculator.ToSpanishString(DateOnly.Parse(from), DateOnly.Parse(to)));
    }
}
