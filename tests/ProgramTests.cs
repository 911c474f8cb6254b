/*
 * Runs the built program through sh under mono and checks its exit code and output. Run returns
 * stdout followed by stderr. RunOn sets WINDOWS_VERSION and WINDOWS_PRODUCT_TYPE, preloads
 * winver.so, and requires a zero exit code and a final success line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstallIIS.Tests
{
    // Each test starts the built InstallIIS.exe under mono, as a user would. They stay in this one
    // class so that they never run at the same time against the one DISM stand-in.
    public class ProgramTests
    {
        /// <summary>
        /// Climbs four levels from the test output directory to the Debug net48 build of src, so
        /// this test build must run after that build.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "src", "bin", "Debug", "net48", "InstallIIS.exe"));

        private static (int ExitCode, string Output) Run(string script)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("sh", new[] { "-c", script });
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // Handing the path over as an environment variable lets each script quote it once as
            // "$EXE".
            startInfo.Environment["EXE"] = Exe;
            using Process process = Process.Start(startInfo)!;
            // Stderr is drained asynchronously while stdout is read, so neither full pipe can
            // stall the child. The result holds all of stdout, then all of stderr, not
            // interleaved.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private static string RunOn(string windowsVersion, int productType)
        {
            var (exitCode, output) = Run($"WINDOWS_VERSION={windowsVersion} WINDOWS_PRODUCT_TYPE={productType} " +
                "LD_PRELOAD=/Windows/System32/winver.so mono \"$EXE\"");
            Assert.Equal(0, exitCode);
            Assert.EndsWith("The operation completed successfully.\n", output);
            return output;
        }

        [Fact]
        public void FailureShowsErrorMessage()
        {
            // In a private mount namespace an empty temporary directory hides /Windows/System32,
            // so the program finds nothing there yet still exits 0.
            var (exitCode, output) = Run("unshare --mount sh -c 'mkdir -p /Windows/System32 && " +
                "mount --bind \"$(mktemp -d)\" /Windows/System32 && exec mono \"$EXE\"'");
            Assert.Equal(0, exitCode);
            Assert.Equal("Error message:Cannot find the specified file\n", output);
        }

        [Fact]
        public void NotAdministratorRelaunchesAndRunsNothing()
        {
            // Copies the build to a world-readable temporary directory and runs it as uid and gid
            // 65534 with no groups. mono's status is kept across the cleanup.
            var (exitCode, output) = Run("copy=$(mktemp -d) && cp -r \"$(dirname \"$EXE\")\"/. \"$copy\" && " +
                "chmod -R a+rX \"$copy\" && setpriv --reuid=65534 --regid=65534 --clear-groups mono \"$copy/InstallIIS.exe\"; " +
                "status=$?; rm -rf \"$copy\"; exit $status");
            Assert.Equal((0, ""), (exitCode, output));
        }

        [Theory]
        [InlineData("6.2.9200")]
        [InlineData("6.3.9600")]
        public void WindowsServer2012EnablesServerList(string windowsVersion)
        {
            // Product type 3 marks a server on both 6.2 and 6.3.
            string output = RunOn(windowsVersion, 3);
            Assert.Contains("Enabling feature Application-Server\n", output);
            Assert.Contains("Enabling feature IIS-ASPNET45\n", output);
            Assert.DoesNotContain("IIS-LegacySnapIn", output);
        }

        [Fact]
        public void Windows7EnablesWindows7List()
        {
            string output = RunOn("6.1.7601", 1);
            Assert.Contains("Enabling feature IIS-LegacySnapIn\n", output);
            Assert.DoesNotContain("IIS-WebSockets", output);
        }

        [Fact]
        public void Windows10EnablesWindows10List()
        {
            string output = RunOn("6.2.9200", 1);
            Assert.Contains("Enabling feature IIS-WebSockets\n", output);
        }

        [Fact]
        public void OtherSystemListsFeatures()
        {
            // This first run's enabling is what lets the next run's listing show
            // Application-Server as Enabled.
            RunOn("6.3.9600", 3);
            string output = RunOn("6.1.7601", 3);
            Assert.Contains("Feature Name : Application-Server\nState : Enabled\n", output);
            Assert.DoesNotContain("Enabling feature", output);
        }
    }
}
