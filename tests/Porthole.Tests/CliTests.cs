using System.Diagnostics;
using Xunit;

namespace Porthole.Tests
{
    public class CliTests
    {
        [Fact]
        public void NoCommandPrintsUsage()
        {
            var p = Process.Start(new ProcessStartInfo("mono", "porthole.exe") { RedirectStandardOutput = true, UseShellExecute = false });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("Usage:", output);
            Assert.Equal(10022 & 0xFF, p.ExitCode);
        }
    }
}
