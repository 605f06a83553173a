/*
 * Runs the built program as a child process for 90 frames, then checks that it exits with code
 * zero, logs loading the first stage, and prints no error lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>The program as its users start it (needs a display, or xvfb-run).</summary>
    public class StartTests
    {
        [Fact]
        public void Program_RunsItsFrames_OnTheFirstStage_AndExitsCleanly()
        {
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "CalteRia"), "--frames 90")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Gives each run its own fresh, empty user data directory under the temp path.
            start.Environment["XDG_DATA_HOME"] = Path.Combine(Path.GetTempPath(), "calteria-start-" + Guid.NewGuid().ToString("N"));
            using var program = Process.Start(start);
            // Stderr is drained asynchronously while stdout is read, so neither full pipe buffer
            // can stall the child.
            var error = program.StandardError.ReadToEndAsync();
            string output = program.StandardOutput.ReadToEnd();
            Assert.True(program.WaitForExit(60000));

            // On failure, both captured streams become the assertion message.
            Assert.True(program.ExitCode == 0, output + error.Result);
            Assert.Contains("Loading context 'CalteRia.Stages.Stage'", output);
            Assert.DoesNotContain("Error ", output);
        }
    }
}
