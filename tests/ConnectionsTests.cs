/*
 * Runs the network steps of Connections through RunFolder and checks their return values, the text
 * they add to run.Log and the files that stub scripts write. The static flags ethernetSet and
 * pingSuccedeed gate the steps and are shared by every test, so each test sets them before its
 * calls. The PowerShell test puts stub scripts under BaselineFiles that record their arguments in
 * calls.txt. It then forces failures with a marker file and with a slow PowerShell.exe placed
 * first on PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MelreLia
{
    public class ConnectionsTests
    {
        [Fact]
        public void NewSetNetworkSettings_puts_an_unconnected_ethernet_adapter_on_the_camera_address()
        {
            using (var run = new RunFolder())
            {
                // The flag is static, so it is reset here and no earlier test decides which branch
                // runs.
                Connections.ethernetSet = false;
                Assert.True((bool)RunFolder.Call(typeof(Connections), "NewSetNetworkSettings"));
                Assert.Contains("IP Address set to 10.0.0.99 with Subnet Mask 255.255.255.0", run.Log);
            }
        }

        [Fact]
        public void PingCameras_needs_the_ethernet_set_and_every_camera_answering()
        {
            using (var run = new RunFolder())
            {
                Connections.ethernetSet = false;
                // With ethernetSet false the step must return false before it tries any ping,
                // which is why the log may not hold "Ping to".
                Assert.False((bool)RunFolder.Call(typeof(Connections), "PingCameras"));
                Assert.Contains("Not Pinging Cameras", run.Log);
                Assert.DoesNotContain("Ping to", run.Log);

                Connections.ethernetSet = true;
                Assert.True((bool)RunFolder.Call(typeof(Connections), "PingCameras"));
                Assert.Contains("Ping Succeded", run.Log);
            }
        }

        [Fact]
        public async Task PowerShell_steps_hand_each_script_the_cameras_and_folders()
        {
            string[] steps = { "AutomatePutTTYConnection", "SendCamProc", "SendUpdateFiles", "SendConfig", "SendOverlays" };
            // The folder name holds a space and an apostrophe, so the folder paths handed to the
            // scripts contain both.
            using (var run = new RunFolder("camera's run"))
            {
                Connections.pingSuccedeed = true;
                // No scripts exist yet, so every step must report failure.
                Assert.All(steps, step => Assert.False((bool)RunFolder.Call(typeof(Connections), step)));

                foreach (string script in new[] { "AutomatePuttyConnection", "SendCamProc", "SendUpdateFiles", "SendConfig", "SendOverlays" })
                {
                    run.Make("BaselineFiles/" + script + ".ps1", "param($CamStr, $CamArrayStr, $SourcePath, $SourceFile, $IpLast)\n"
                        + "Add-Content -LiteralPath (Join-Path $PSScriptRoot 'calls.txt') -Value \"" + script + "|$CamStr|$CamArrayStr|$SourcePath|$IpLast\"\n"
                        + "if ($CamStr -eq '127.0.0.2' -and (Test-Path (Join-Path $PSScriptRoot 'fail'))) { exit 1 }\n"
                        + "[Console]::Error.Write('e' * 100000)\n");
                }
                // Each script writes more to standard error than a pipe holds while its standard output is still open.
                Task transfers = Task.Run(() => Assert.All(steps, step => Assert.True((bool)RunFolder.Call(typeof(Connections), step))));
                // The 120 second delay bounds the wait: a step stuck on a full pipe lets the delay
                // win, and Assert.Same fails instead of hanging.
                Assert.Same(transfers, await Task.WhenAny(transfers, Task.Delay(120000)));
                await transfers;
                Assert.Contains("Error Messages:" + Environment.NewLine + new string('e', 100000), run.Log);
                string camProc = Directories.GetCamProcFolder(), updated = Directories.GetUpdatedFilesFolder(), configs = Directories.GetConfigFolder();
                Assert.Equal(new[]
                {
                    "AutomatePuttyConnection||127.0.0.1,127.0.0.2||",
                    "SendCamProc|127.0.0.1||" + camProc + "|", "SendCamProc|127.0.0.2||" + camProc + "|",
                    "SendUpdateFiles|127.0.0.1||" + updated + "|", "SendUpdateFiles|127.0.0.2||" + updated + "|",
                    "SendConfig|127.0.0.1||" + configs + "|1", "SendConfig|127.0.0.2||" + configs + "|2",
                    "SendOverlays||127.0.0.1,127.0.0.2|" + Directories.GetOverlaysFolder() + "|",
                }, File.ReadAllLines("BaselineFiles/calls.txt"));

                run.Make("BaselineFiles/fail");
                Assert.All(steps.Skip(1).Take(3), step => Assert.False((bool)RunFolder.Call(typeof(Connections), step)));

                // A PowerShell run that closes its output and outlives the 10 second wait is killed, and the step fails.
                string slow = run.Make("slow/PowerShell.exe", "#!/bin/sh\nexec sleep 60 >&- 2>&-\n");
                RunFolder.MakeExecutable(slow);
                string path = Environment.GetEnvironmentVariable("PATH");
                // Putting the stub's folder first makes it the PowerShell.exe that is found; the
                // ":" separator fits Unix-style PATH values.
                Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(slow) + ":" + path);
                try
                {
                    Assert.False((bool)RunFolder.Call(typeof(Connections), steps[0]));
                }
                finally
                {
                    // PATH is restored even if the assertion throws, so later tests find the real
                    // executable.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                Assert.Contains("Process timed out.", run.Log);
            }
        }
    }
}
