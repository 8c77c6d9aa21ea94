/*
 * Tests the Installer: one test runs the built program as a separate Mono process, as a user would
 * start it, and reads its console and log. Other tests call private Installer methods through
 * reflection to check the version fallback, the baseline unzip, the step order of InvokeMethods,
 * and the progress bar. CaptureConsole swaps Console.Out so the text those methods print can be
 * compared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MelreLia
{
    public class InstallerTests
    {
        [Fact]
        public void Installer_runs_every_step_as_users_start_it()
        {
            using (var run = new RunFolder())
            {
                // Only the first line of the release notes gives the version; the MSI v0.1 second
                // line must not show up.
                run.Make("zip/ReleaseNotes.txt", "Release notes MSI v1.7\nMSI v0.1");
                run.Make("zip/Baseline Files/tlock_galaxy/pdapps/app.txt");
                run.Make("zip/Baseline Files/velocity_tweak/tweak_gx_v2.xml");
                run.Make("zip/Baseline Files/programs/putty-64bit-0.80-installer.msi");
                ZipFile.CreateFromDirectory(Path.Combine(run.Path, "zip"), Path.Combine(run.Path, "BaselineFiles.zip"));
                // Only the zip is left, so the installer has to unpack it itself.
                Directory.Delete("zip", true);
                Directory.CreateDirectory("home/Desktop");
                // On this platform C: is a relative folder name inside the run folder, so this is
                // where the support copies land.
                Directory.CreateDirectory("C:/home/Support");
                File.Copy(typeof(Installer).Assembly.Location, "Installer.exe");
                // The test assembly's config file is given to the copied program so it reads the
                // same settings.
                run.Make("Installer.exe.config", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.dll.config")));

                var start = new ProcessStartInfo("mono", "Installer.exe")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                // HOME decides where the desktop folder is found, and MONO_IOMAP lets the
                // program's Windows paths with backslashes and drive letters resolve.
                start.EnvironmentVariables["HOME"] = Path.Combine(run.Path, "home");
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                string console;
                using (Process installer = Process.Start(start))
                {
                    // Closing input ends the final wait for Enter, so the process can exit on its
                    // own.
                    installer.StandardInput.Close();
                    console = installer.StandardOutput.ReadToEnd();
                    // Waits up to 120000 ms, two minutes, for the installer to finish.
                    Assert.True(installer.WaitForExit(120000));
                }

                foreach (string line in new[] { "LORVIVIO Pro Installer Version: MSI v1.7", "Creating directories and copying files",
                    "Setting environment variables", "Starting LORVIVIO Pro connections", "LORVIVIO Pro installer finished", "Press Enter to exit ..." })
                {
                    Assert.Contains(line, console);
                }
                foreach (Type type in new[] { typeof(Directories), typeof(Settings), typeof(Connections) })
                {
                    foreach (MethodInfo step in type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(m => m.ReturnType == typeof(bool)))
                    {
                        // Every step of the three classes must have a block that starts with its
                        // name and ends in SUCCESS or CHECK; CHECK is accepted because some steps
                        // cannot succeed here.
                        Assert.Contains(run.Blocks, b => b.Length > 1 && b[0] == step.Name && (b.Last() == "SUCCESS" || b.Last() == "CHECK"));
                    }
                }
                string log = run.Log;
                // Searches only after the camera ping heading, so an earlier success line cannot
                // satisfy the check.
                Assert.Contains("Ping Succeded", log.Substring(log.IndexOf("Ping Cameras Found")));
                // The log and status files copied to the support folder must equal the ones in the
                // run folder.
                Assert.Equal(log, File.ReadAllText("C:/home/Support/log.txt"));
                Assert.Equal(File.ReadAllText("status.txt"), File.ReadAllText("C:/home/Support/status.txt"));
            }
        }

        [Fact]
        public void RetrieveVersion_reads_the_first_line_or_falls_back()
        {
            using (var run = new RunFolder())
            {
                var l = new Logger { LogFilePath = "log.txt" };
                // With no release notes the fallback MSI 0.62 is returned and the missing file is
                // logged; an empty file also falls back.
                Assert.Equal("MSI 0.62", RunFolder.Call(typeof(Installer), "RetrieveVersion", l));
                Assert.Contains("ReleaseNotes.txt not found", run.Log);
                run.Make("BaselineFiles/ReleaseNotes.txt");
                Assert.Equal("MSI 0.62", RunFolder.Call(typeof(Installer), "RetrieveVersion", l));
                run.Make("BaselineFiles/ReleaseNotes.txt", "Release notes\nMSI v1.7");
                // Release notes then MSI v1.7 gives the fallback, since the version is looked for
                // only on the first line.
                Assert.Equal("MSI 0.62", RunFolder.Call(typeof(Installer), "RetrieveVersion", l));
                Assert.Contains("Version doesn't match", run.Log);
                run.Make("BaselineFiles/ReleaseNotes.txt", "Galaxy MSI v1.7 release\nMSI v2.0");
                // Galaxy MSI v1.7 release gives MSI v1.7 taken out of the first line, and the MSI
                // v2.0 on line two is ignored.
                Assert.Equal("MSI v1.7", RunFolder.Call(typeof(Installer), "RetrieveVersion", l));
            }
        }

        [Fact]
        public void UnzipBaselineFiles_replaces_an_earlier_extraction()
        {
            using (var run = new RunFolder())
            {
                var l = new Logger { LogFilePath = "log.txt" };
                // An earlier extraction leaves old.txt, which must be gone after the new unzip.
                run.Make("BaselineFiles/old.txt");
                run.Make("zip/new.txt", "new");
                ZipFile.CreateFromDirectory(Path.Combine(run.Path, "zip"), Path.Combine(run.Path, "BaselineFiles.zip"));
                Assert.True((bool)RunFolder.Call(typeof(Installer), "UnzipBaselineFiles", l));
                Assert.False(File.Exists("BaselineFiles/old.txt"));
                Assert.Equal("new", File.ReadAllText("BaselineFiles/new.txt"));

                File.Delete("BaselineFiles.zip");
                // Without the zip the step returns false and logs the error instead of throwing.
                Assert.False((bool)RunFolder.Call(typeof(Installer), "UnzipBaselineFiles", l));
                Assert.Contains("error on unzip", run.Log);
            }
        }

        /// <summary>
        /// Fake steps for InvokeMethods, which runs the private static bool methods, ordered ones
        /// by their Order value first.
        /// </summary>
        class Steps
        {
            public static int notAStepRuns;

            [Order(2)]
            static bool Second() => false;

            static bool Unordered() => true;

            [Order(1)]
            static bool First() => throw new InvalidOperationException("first failed");

            /// <summary>
            /// Not a bool method, so InvokeMethods must never call it; the counter proves that.
            /// </summary>
            static void NotAStep() => notAStepRuns++;
        }

        [Fact]
        public void InvokeMethods_runs_ordered_steps_first_and_goes_on_past_a_failure()
        {
            using (var run = new RunFolder())
            {
                string console = CaptureConsole(() =>
                    RunFolder.Call(typeof(Installer), "InvokeMethods", typeof(Steps), new Logger { LogFilePath = "log.txt" }));

                // Reflection wraps the thrown exception, so the log holds the wrapper's default
                // message rather than "first failed".
                string thrown = new TargetInvocationException(null).Message;
                // A throw and a false result both end in CHECK, true gives SUCCESS, and the
                // trailing empty block comes after the last separator.
                Assert.Equal(new[] { "First|" + thrown + "|CHECK", "Second|CHECK", "Unordered|SUCCESS", "" },
                    run.Blocks.Select(b => string.Join("|", b)));
                Assert.Equal(0, Steps.notAStepRuns);
                // The progress bar still reaches 100% though two steps did not succeed.
                Assert.EndsWith("] 100%", console);
            }
        }

        [Fact]
        public void DisplayProgressBar_draws_the_share_done()
        {
            // 15 of 25 is 60%, which fills 30 of the 50 places with #, and the leading carriage
            // return redraws the same line.
            Assert.Equal("\r[" + new string('#', 30) + new string(' ', 20) + "] 60%",
                CaptureConsole(() => RunFolder.Call(typeof(Installer), "DisplayProgressBar", 15, 25)));
        }

        /// <summary>
        /// Returns what the action wrote to the console, and restores the previous writer even if
        /// the action throws.
        /// </summary>
        static string CaptureConsole(Action action)
        {
            var console = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(console);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return console.ToString();
        }
    }
}
