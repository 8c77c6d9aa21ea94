/*
 * Tests the Settings steps, calling each private step through reflection inside a run folder and
 * checking its result, log and side effects. Shortcuts are read back as the text lines that the
 * shortcut stub saves. Installers are faked with shell scripts or empty package files, and
 * registry values are checked through the platform's registry classes.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace MelreLia
{
    public class SettingsTests
    {
        [Fact]
        public void Desktop_shortcuts_hold_their_target_arguments_and_working_folder()
        {
            using (new RunFolder())
            {
                // The desktop path comes from HOME, so this is made under the test's environment
                // and created in case it is missing.
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                Directory.CreateDirectory(desktop);
                string systemCheck = Directories.GetSystemCheckFolder();
                // Each row is the step name, the shortcut file, then the target, arguments and
                // working folder the file must hold.
                var expected = new[]
                {
                    new[] { "CreateShortcutLmonitor", "Lmonitor.lnk", Directories.GetSimwayFolder() + "LMonitor.exe", "", Directories.GetSimwayFolder() },
                    new[] { "CreateShortcutSystemCheck", "SystemCheck.lnk", "powershell.exe",
                        $"-noexit -ExecutionPolicy Bypass -File \"{Path.Combine(systemCheck, "System_Check.ps1")}\"", systemCheck },
                    new[] { "CreateShortcutPuTTY", "PuTTY.lnk", @"C:\Program Files\PuTTY\putty.exe", "", @"C:\Program Files\PuTTY\" },
                };
                foreach (string[] shortcut in expected)
                {
                    string file = Path.Combine(desktop, shortcut[1]);
                    // Deleting first makes sure the step wrote the file being checked.
                    File.Delete(file);
                    Assert.True((bool)RunFolder.Call(typeof(Settings), shortcut[0]));
                    // Skip(2) drops the step name and file name, leaving the three lines the
                    // shortcut stub saves.
                    Assert.Equal(shortcut.Skip(2), File.ReadAllLines(file));
                }
            }
        }

        [Fact]
        public void RunPuttyInstall_needs_the_package()
        {
            using (var run = new RunFolder())
            {
                Assert.False((bool)RunFolder.Call(typeof(Settings), "RunPuttyInstall"));
                Assert.Contains("putty-64bit-0.80-installer.msi not found", run.Log);
                // Without the package the step must fail before it tries to start msiexec.exe.
                Assert.DoesNotContain("msiexec.exe", run.Log);

                run.Make(RunFolder.Baseline + "programs/putty-64bit-0.80-installer.msi");
                Assert.True((bool)RunFolder.Call(typeof(Settings), "RunPuttyInstall"));
            }
        }

        [Fact]
        public void RunVCRedistInstall_starts_every_support_file_and_needs_all_to_succeed()
        {
            using (var run = new RunFolder())
            {
                string started = Path.Combine(run.Path, "started.txt");
                foreach (string name in new[] { "VC_redist.x64.exe", "VC_redist.x86.exe" })
                {
                    // Each fake installer is an executable script that appends its name and
                    // arguments to started.txt.
                    RunFolder.MakeExecutable(run.Make(RunFolder.Baseline + "Support_Files/" + name,
                        $"#!/bin/sh\necho \"$(basename \"$0\") $*\" >> '{started}'\n"));
                }
                Assert.True((bool)RunFolder.Call(typeof(Settings), "RunVCRedistInstall"));
                // The lines are sorted because the test does not depend on the order the
                // installers ran in.
                Assert.Equal(new[] { "VC_redist.x64.exe /install /quiet /norestart", "VC_redist.x86.exe /install /quiet /norestart" },
                    File.ReadAllLines(started).OrderBy(s => s));

                // One installer failing with exit code 1 is enough to make the whole step return
                // false.
                run.Make(RunFolder.Baseline + "Support_Files/VC_redist.x86.exe", "#!/bin/sh\nexit 1\n");
                Assert.False((bool)RunFolder.Call(typeof(Settings), "RunVCRedistInstall"));
            }
        }

        [Fact]
        public void ImportNetworkPriorityRegistry_sets_both_values_on_an_existing_key()
        {
            const string key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";
            using (var run = new RunFolder())
            {
                // The false argument means no error if the key is already missing, so the step
                // must report it is not found.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                Assert.False((bool)RunFolder.Call(typeof(Settings), "ImportNetworkPriorityRegistry"));
                Assert.Contains("Registry not found", run.Log);

                Registry.LocalMachine.CreateSubKey(key).Close();
                Assert.True((bool)RunFolder.Call(typeof(Settings), "ImportNetworkPriorityRegistry"));
                // Reads back through the 64-bit view; NetworkThrottlingIndex must be -1 and
                // SystemResponsiveness 100.
                using (RegistryKey profile = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(key))
                {
                    Assert.Equal(-1, profile.GetValue("NetworkThrottlingIndex"));
                    Assert.Equal(100, profile.GetValue("SystemResponsiveness"));
                }
            }
        }

        [Fact]
        public void ImportPuttyRegistry_imports_the_reg_file()
        {
            using (var run = new RunFolder())
            {
                // Without the reg file the import fails, and its error output is logged.
                Assert.False((bool)RunFolder.Call(typeof(Settings), "ImportPuttyRegistry"));
                Assert.Contains("ERROR: ", run.Log);

                // An empty reg file is enough for the import to succeed.
                run.Make(RunFolder.Baseline + "reg_files/PuTTY_for_Galaxy_Nova.reg");
                Assert.True((bool)RunFolder.Call(typeof(Settings), "ImportPuttyRegistry"));
            }
        }
    }
}
