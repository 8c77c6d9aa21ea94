/*
 * Checks the Directories install steps against a fake baseline tree in a throwaway run folder.
 * Each step is reached by reflection through RunFolder.Call or Installer.InvokeMethods, and its
 * outcome is read back from log.txt. The Windows drive paths held in Directories' static fields
 * are moved below the run folder for the test and restored afterwards. A second install then
 * checks what survives a rerun.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MelreLia
{
    public class DirectoriesTests
    {
        [Fact]
        public void CopyVelocityTweak_copies_into_the_users_application_data()
        {
            using (var run = new RunFolder())
            {
                // The tweak folder is deleted first, so the later content check can only pass if
                // this call copied the file.
                string tweakFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimWay", "SWGolf");
                if (Directory.Exists(tweakFolder))
                {
                    Directory.Delete(tweakFolder, true);
                }
                // No baseline file exists yet, so the copy must fail and log its error instead of
                // throwing.
                Assert.False((bool)RunFolder.Call(typeof(Directories), "CopyVelocityTweak"));
                Assert.Contains("error on copy", run.Log);

                run.Make(RunFolder.Baseline + "velocity_tweak/tweak_gx_v2.xml", "tweak");
                Assert.True((bool)RunFolder.Call(typeof(Directories), "CopyVelocityTweak"));
                Assert.Equal("tweak", File.ReadAllText(Path.Combine(tweakFolder, "tweak_gx_v2.xml")));
            }
        }

        [Fact]
        public void Directories_lay_out_the_rig_and_keep_its_calibration_on_a_rerun()
        {
            using (var run = new RunFolder())
            {
                // Every drive-letter folder is re-pointed below the run folder; MONO_IOMAP maps the backslashes.
                string root = Path.Combine(run.Path, "C");
                // Takes every private static string field that starts with C:\ and keeps its first
                // value, so the finally block can restore it for other tests.
                var drive = typeof(Directories).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                    .Where(f => f.GetValue(null) is string value && value.StartsWith(@"C:\")).ToDictionary(f => f, f => (string)f.GetValue(null));
                foreach (var field in drive)
                {
                    // Substring(2) drops only "C:", so C:\SimWay\ becomes the run folder's C plus
                    // \SimWay\ and keeps its backslashes.
                    field.Key.SetValue(null, root + field.Value.Substring(2));
                }
                try
                {
                    foreach (string file in new[] { "tlock_galaxy/pdapps/cal/golf_0013/cal.txt", "LMonitor/LMonitor_123456.exe", "LMonitor/Assets.dat",
                        "3trak/3trak_monitor.exe", ".ssh/id-ed25519-p3d-rpi4-putty.ppk", "Galaxy_1/CamArray.env", "velocity_tweak/tweak_gx_v2.xml",
                        "GTE/Samples/sample.txt", "Support_Files/VC_redist.x64.exe", "overlays/overlay.png", "Doc/Aming_Nova_with_LMonitor.mp4",
                        "configs/config_190.zip", "UpdatedFiles/ThreshConfig.xml", "System_Check/readme.txt", "CamProc/readme.txt",
                        "check_zip/System_Check.ps1", "proc_zip/Distro/CamProc_a64.x" })
                    {
                        // Each file holds its own relative path as text, so a later read shows
                        // which source was copied to a target.
                        run.Make(RunFolder.Baseline + file, file);
                    }
                    // These two archives are the packed inputs that the steps unpack, so they are
                    // built after the loose files they contain.
                    ZipFile.CreateFromDirectory(RunFolder.Baseline + "check_zip", RunFolder.Baseline + "System_Check/System_Check.zip");
                    ZipFile.CreateFromDirectory(RunFolder.Baseline + "proc_zip", RunFolder.Baseline + "CamProc/CamProc_a64_1.2.zip");
                    // Treats every private static bool method of Directories as an install step,
                    // the same set that InvokeMethods runs.
                    var steps = typeof(Directories).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(m => m.ReturnType == typeof(bool));
                    Action install = () =>
                    {
                        File.Delete("log.txt");
                        RunFolder.Call(typeof(Installer), "InvokeMethods", typeof(Directories), new Logger { LogFilePath = "log.txt" });
                        // Lists any step without a block that starts with its name and ends in
                        // SUCCESS; the list must be empty.
                        Assert.Empty(steps.Where(s => !run.Blocks.Any(b => b.Length > 1 && b[0] == s.Name && b.Last() == "SUCCESS")).Select(s => s.Name));
                    };

                    install();
                    // The content proves LMonitor.exe came from the numbered LMonitor_123456.exe.
                    Assert.Equal("LMonitor/LMonitor_123456.exe", File.ReadAllText(Directories.GetSimwayFolder() + "LMonitor.exe"));
                    Assert.True(File.Exists(Directories.GetSimwayFolder() + "Assets.dat"));
                    Assert.True(File.Exists(Directories.GetSystemCheckFolder() + "System_Check.ps1"));
                    // The Distro folder from the archive must not stay, and the repacked archive
                    // must hold the single file at its root.
                    Assert.False(Directory.Exists(Directories.GetCamProcFolder() + "Distro"));
                    using (ZipArchive repacked = ZipFile.OpenRead(Directories.GetCamProcFolder() + "CamProc_a64.zip"))
                    {
                        Assert.Equal("CamProc_a64.x", repacked.Entries.Single().FullName);
                    }
                    // On a first install there is no calibration to keep, which the step logs.
                    Assert.Contains("No files found in cal preserve folder", run.Log);

                    string cal = Path.Combine(root, "home/tlock/pdapps/cal/golf_0013/cal.txt");
                    // Fakes calibration made after the install, plus a stray file, to see what a
                    // rerun keeps and removes.
                    File.WriteAllText(cal, "calibrated");
                    File.WriteAllText(Directories.GetCamProcFolder() + "extra.txt", "");
                    install();
                    Assert.Contains("Files found in preserve folder", run.Log);
                    // The rerun must keep the calibration file but clear the CamProc folder of the
                    // file that is not from the baseline.
                    Assert.Equal("calibrated", File.ReadAllText(cal));
                    Assert.False(File.Exists(Directories.GetCamProcFolder() + "extra.txt"));
                }
                finally
                {
                    foreach (var field in drive)
                    {
                        field.Key.SetValue(null, field.Value);
                    }
                }
            }
        }
    }
}
