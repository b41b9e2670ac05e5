/*
 * Checks that the bootstrap logger appends one line per call to the file it is given. Each line
 * holds a timestamp with milliseconds, a bracketed number, the level, the full name of the type
 * passed in, and then the message.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace L2AutoTradeBootstrap.Tests
{
    public class BootstrapLoggerTests
    {
        [Fact]
        public void AppendsALinePerMessageToTheGivenFile()
        {
            string logFile = Path.GetTempFileName();
            try
            {
                var logger = new BootstrapLogger(typeof(BootstrapLoggerTests), logFile);

                logger.Info("Excel version used: {0}", "14.0");
                logger.Error(new InvalidOperationException("boom"));

                // The anchors in the patterns below match only if no '\r' is left before each '\n'
                // split on here.
                string[] lines = File.ReadAllText(logFile).Split('\n');
                // INFO is followed by two spaces and ERROR by one, so the level is padded to a
                // width of five.
                Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[\d+\] INFO  L2AutoTradeBootstrap\.Tests\.BootstrapLoggerTests - Excel version used: 14\.0$"), lines[0]);
                Assert.Matches(new Regex(@"\] ERROR L2AutoTradeBootstrap\.Tests\.BootstrapLoggerTests - System\.InvalidOperationException: boom$"), lines[1]);
            }
            finally
            {
                File.Delete(logFile);
            }
        }
    }
}
