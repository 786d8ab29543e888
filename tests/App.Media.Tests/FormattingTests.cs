/*
 * Checks that byte counts use 1000-based units with a period decimal separator whatever the
 * current culture, and how Installer.GetScenario treats a FullCapacity state for a sized and a
 * zero-size disk.
 */
using System.Globalization;
using Xunit;

namespace App.Media.Tests;

public sealed class FormattingTests
{
    [Fact]
    public void FormatUsesDecimalUnitsInInvariantCulture()
    {
        // German culture writes decimals with a comma, so the expected "1.5 MB" only passes if
        // formatting ignores the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");

        Assert.Equal("999 B", ByteFormatter.Format(999UL));
        Assert.Equal("1.0 KB", ByteFormatter.Format(1_000UL));
        Assert.Equal("1.5 MB", ByteFormatter.Format(1_500_000UL));
        Assert.Equal("64.0 GB", ByteFormatter.Format(64_000_000_000UL));
        Assert.Equal("2.0 TB", ByteFormatter.Format(2_000_000_000_000UL));
    }

    [Fact]
    public void ScenarioKeepsTheStateOnlyForASizedDisk()
    {
        Assert.Equal(ConnectionState.FullCapacity, Installer.GetScenario(ConnectionState.FullCapacity, 64_000_000_000UL));
        // With a zero size, FullCapacity becomes NonFullCapacityNoBackup.
        Assert.Equal(ConnectionState.NonFullCapacityNoBackup, Installer.GetScenario(ConnectionState.FullCapacity, 0UL));
    }
}
