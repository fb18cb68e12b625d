/*
 * Points the static Logger at a fresh temp folder and reads the log file back. It checks
 * positional and named placeholders, an exception passed with no placeholder for it, and braces
 * kept in a message that has no arguments.
 */
using Jalmetor.NovaScope.Logging;
using Xunit;

namespace Jalmetor.Tests;

public class LoggingTests
{
    [Fact]
    public void LogFileReceivesBothPlaceholderStylesAndAnUnmentionedException()
    {
        var folder = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid());
        Logger.LogDirectory = folder;
        Logger.Info(System.Globalization.CultureInfo.InvariantCulture, "positional {0} and {1}", "first", 2);
        Logger.Error("named {state} then {ExpectedMessageIndexNbr:X2}", "Idle", 255);
        Logger.Error("no hole for it", new InvalidOperationException("boom"));
        Logger.Warn("braces {kept} as they are");
        // Flushes before reading, so that buffered entries have reached the file.
        Logger.Flush();

        var text = File.ReadAllText(Path.Combine(folder, Logger.LogFileName));
        Assert.Contains("positional first and 2", text);
        Assert.Contains("named Idle then FF", text);
        Assert.Contains("no hole for it", text);
        Assert.Contains("InvalidOperationException: boom", text);
        Assert.Contains("braces {kept} as they are", text);
    }
}
