using System;
using System.IO;
using System.Threading;
using Evvilix.Sys.Lib.Log;
using Xunit;

namespace SysLib.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void FileElementFromLoggingConfigWritesOnlyItsLevel()
        {
            var folder = Path.Combine(Path.GetTempPath(), "syslib-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var config = Path.Combine(folder, "Logging.config");
            File.WriteAllText(config,
                "<Logging><Elements>" +
                "<IOElement Name=\"Debug\" Level=\"Error Warning\" Severity=\"Normal\" Synchronization=\"true\" Pattern=\"{1}|{2}|{3}\" />" +
                "</Elements></Logging>");
            // The config's only element is named "Debug" and is fetched below as "debug", so the
            // lookup has to ignore case.
            Logging.Initialize(config);

            // 035 points the element at its own file after Initialize.
            var element = (IOElement)Logging.GetElement("debug");
            // The Log subfolder is never created here, so the element has to create it on its
            // first write.
            element.File = Path.Combine(folder, "Log", "debug.txt");

            Logging.Log(LogContent.Exception, "kept", Severity.Error);
            Logging.Log(LogContent.Info, "dropped: not in Level", Severity.Error);
            Logging.Log(LogContent.Error, "dropped: below Severity", Severity.Minimum);
            Logging.LogWarning("warned {0}", 1);

            var lines = File.ReadAllLines(element.File);
            // The pattern writes level|severity|message, and Exception content is written under
            // the Error level.
            Assert.Equal(new[] { "Error|Error|kept", "Warning|Normal|warned 1" }, lines);
        }
    }
}
