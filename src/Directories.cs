/*
 * Builds the installation tree under C:\home, a program folder and per-user AppData by creating
 * each target folder and copying into it the matching subfolder of the extracted baseline set
 * under the current directory's BaselineFiles\Baseline Files. Each private static bool method is
 * one step: Installer.InvokeMethods finds them by reflection, runs those marked Order 1 to 7 in
 * that order, then the rest in random order. Each step returns whether a marker file or folder now
 * exists, and the caller logs that as SUCCESS or CHECK. Steps 5 to 7 save the tlock calibration
 * folder, overwrite tlock from the baseline, then restore the saved files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace MelreLia
{
    class Directories
    {
        /// <summary>
        /// Writes to the same log.txt that Main's log_logger appends to, so step output lands in
        /// one file in run order.
        /// </summary>
        private static Logger l = new Logger() { LogFilePath = "log.txt" };
        /// <summary>
        /// Appears only in the log text of CreateAndCopySiteFolder.
        /// </summary>
        private static readonly string CONFIGURATION_NAME = "GALAXY";

        /// <summary>
        /// Lies inside siteConfigFolder, but Directory.CreateDirectory also creates missing
        /// parents, so the site step does not depend on step 2 having run first.
        /// </summary>
        private static readonly string SITE_FOLDER = @"C:\home\SiteConfig\Galaxy_1\";
        /// <summary>
        /// Baseline subfolder names, with a leading and a trailing separator so they can be
        /// appended straight after "\Baseline Files".
        /// </summary>
        private static readonly string BASE_TLOCK = @"\tlock_galaxy\";
        private static readonly string BASE_SITECONFIG = @"\Galaxy_1\";
        /// <summary>
        /// Every destination ends in a backslash so that marker names such as "pdapps" or
        /// "CamArray.env" can be appended with plain string concatenation.
        /// </summary>
        private static readonly string homeFolder = @"C:\home\";
        private static readonly string tlockFolder = @"C:\home\tlock\";
        private static readonly string trakFolder = @"C:\home\3trak\";
        private static readonly string sshFolder = @"C:\home\.ssh\";
        private static readonly string siteConfigFolder = @"C:\home\SiteConfig\";
        private static readonly string simwayFolder = @"C:\Program Files (x86)\RSGClub\LORVIVIOClub\";
        private static readonly string gteFolder = @"C:\home\GTE\";
        private static readonly string supportFolder = @"C:\home\Support\";
        private static readonly string calPreserveFolder = @"C:\home\Support\Cal_Preserve\";
        private static readonly string systemCheckFolder = @"C:\home\System_Check\";
        private static readonly string camprocFolder = @"C:\home\CamProc\";
        private static readonly string overlaysFolder = @"C:\home\Support\overlays\";
        private static readonly string docFolder = @"C:\home\Doc\";
        private static readonly string configFolder = @"C:\home\Support\configs\";

        private static readonly string updatedFilesFolder = @"C:\home\Support\UpdatedFiles\";
        /// <summary>
        /// These getters are public, and InvokeMethods asks only for non-public static methods, so
        /// they are never run as install steps. Installer uses GetSupportFolder to copy status.txt
        /// and log.txt here at the end of a run.
        /// </summary>
        public static String GetSupportFolder()
        {
            return supportFolder;
        }

        public static String GetSiteFolder()
        {
            return SITE_FOLDER;
        }

        public static String GetGTEFolder()
        {
            return gteFolder;
        }

        public static String GetSimwayFolder()
        {
            return simwayFolder;
        }

        public static String GetSystemCheckFolder()
        {
            return systemCheckFolder;
        }

        public static String GetCamProcFolder()
        {
            return camprocFolder;
        }

        public static String GetOverlaysFolder()
        {
            return overlaysFolder;
        }

        public static String GetConfigFolder()
        {
            return configFolder;
        }

        public static String GetUpdatedFilesFolder()
        {
            return updatedFilesFolder;
        }

        /// <summary>
        /// Step 1. Whether the folder was created now or already existed, the result is a fresh
        /// check of the disk.
        /// </summary>
        [Order(order: 1)]
        private static bool CreateHomeDirectory()
        {
            if (!Directory.Exists(homeFolder))
            {
                Directory.CreateDirectory(homeFolder);
                l.LogLine("Home Created");
            }
            else
            {
                l.LogLine("Home already exits");
            }

            return Directory.Exists(homeFolder);
        }

        /// <summary>
        /// Step 6. It must follow step 5 and precede step 7, because copying the baseline tlock
        /// tree overwrites same-named files in tlock\pdapps\cal\golf_0013 that step 5 has just
        /// saved.
        /// </summary>
        [Order(order: 6)]
        private static bool CreateAndCopytlockFolder()
        {
            if (!Directory.Exists(tlockFolder))
            {
                Directory.CreateDirectory(tlockFolder);
                l.LogLine("tlock Created");
            }
            else
            {
                l.LogLine("tlock already exists");
            }

            // The BaselineFiles folder is extracted by Installer.UnzipBaselineFiles before any
            // step runs. This path exists only if that zip contains a top-level "Baseline Files"
            // folder with a tlock_galaxy subfolder.
            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + BASE_TLOCK;

            if (Directory.Exists(tlockFolder) && Directory.Exists(source))
            {
                // Overwrites same-named files but leaves other files already in tlock in place.
                Manager.CopyFilesRecursively(source, tlockFolder);
                l.LogLine("tlock copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            // Success means pdapps exists, whether this run copied it or an earlier install left
            // it, so a missing source alone does not make the step fail.
            return (Directory.Exists(tlockFolder) && Directory.Exists(tlockFolder + @"pdapps"));

        }

        /// <summary>
        /// Has no Order, so it runs after step 7 at a random place among the other unordered steps.
        /// </summary>
        private static bool CreateAndCopy3trakFolder()
        {
            if (!Directory.Exists(trakFolder))
            {
                Directory.CreateDirectory(trakFolder);
                l.LogLine("3trak folder created");
            }
            else
            {
                l.LogLine("3trak folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\3trak\";

            if (Directory.Exists(trakFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, trakFolder);
                l.LogLine("3trak copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            // The step reports success only once the monitor executable is present in the target.
            return (Directory.Exists(trakFolder) && File.Exists(trakFolder + "3trak_monitor.exe"));

        }

        private static bool CreateAndCopySSHFolder()
        {
            if (!Directory.Exists(sshFolder))
            {
                Directory.CreateDirectory(sshFolder);
                l.LogLine(".ssh folder created");
            }
            else
            {
                l.LogLine(".ssh folder already exists");
            }

            // Copies the baseline .ssh folder into C:\home\.ssh. Success requires the named key
            // file to be present afterwards.
            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\.ssh\";

            if (Directory.Exists(sshFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, sshFolder);
                l.LogLine(".ssh copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(sshFolder) && File.Exists(sshFolder + "id-ed25519-p3d-rpi4-putty.ppk"));

        }

        /// <summary>
        /// Step 2. Only creates the folder; the Galaxy_1 contents are copied by the unordered
        /// CreateAndCopySiteFolder.
        /// </summary>
        [Order(order: 2)]
        private static bool CreateSiteConfigFolder()
        {
            if (!Directory.Exists(siteConfigFolder))
            {
                Directory.CreateDirectory(siteConfigFolder);
                l.LogLine("SiteConfig created");
            }
            else
            {
                l.LogLine("SiteConfig already exists");
            }

            return Directory.Exists(siteConfigFolder);

        }

        /// <summary>
        /// Unordered, so it always runs after step 2, although CreateDirectory would build the
        /// SiteConfig parent anyway.
        /// </summary>
        private static bool CreateAndCopySiteFolder()
        {
            if (!Directory.Exists(SITE_FOLDER))
            {
                Directory.CreateDirectory(SITE_FOLDER);
                l.LogLine(CONFIGURATION_NAME + " created");
            }
            else
            {
                l.LogLine(CONFIGURATION_NAME + " already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + BASE_SITECONFIG;

            if (Directory.Exists(SITE_FOLDER) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, SITE_FOLDER);
                l.LogLine(CONFIGURATION_NAME + " copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            // CamArray.env is the marker that the site configuration landed.
            return (Directory.Exists(SITE_FOLDER) && File.Exists(SITE_FOLDER + "CamArray.env"));
        }

        /// <summary>
        /// Step 4. Unlike the other steps it also renames copied files after the copy.
        /// </summary>
        [Order(order: 4)]
        private static bool CopyAndRenameSimwayFiles()
        {

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\LMonitor\";

            if (!Directory.Exists(simwayFolder))
            {
                Directory.CreateDirectory(simwayFolder);
                l.LogLine(simwayFolder + " created");
            }
            else
            {
                l.LogLine(simwayFolder + " exists");
            }

            if (Directory.Exists(simwayFolder) && Directory.Exists(source))
            {
                // Taken before the copy, and from the top level of the source only, so files in
                // subfolders are copied but never considered for renaming.
                string[] files = Directory.GetFiles(source);

                Manager.CopyFilesRecursively(source, simwayFolder);
                l.LogLine("simway game files copied");

                // Removes a six-digit suffix: "LMonitor_123456.exe" becomes "LMonitor.exe". Names
                // without the suffix come back unchanged and are left as they are.
                Regex reg = new Regex(@"(\w+)_\d{6}\.(exe|dll)");

                foreach (string file in files)
                {
                    // The same file name, but inside the destination, where the rename happens.
                    string curFile = simwayFolder + Path.GetFileName(file);
                    l.LogLine(curFile + " found");
                    if (File.Exists(curFile))
                    {

                        string fileName = Path.GetFileName(curFile);
                        string newName = reg.Replace(fileName, @"$1.$2");
                        // No six-digit suffix means nothing to rename.
                        if (newName == fileName) continue;

                        // Any earlier renamed copy is removed before a fresh one is made from the
                        // suffixed file just copied.
                        if (File.Exists(simwayFolder + newName))
                        {
                            File.Delete(simwayFolder + newName);
                            l.LogLine(simwayFolder + newName + " deleted");
                        }
                        else
                        {
                            l.LogLine(simwayFolder + newName + " file not deleted");
                        }
                        // Copies rather than moves, so the suffixed file stays beside its renamed
                        // copy; timestamps are carried over.
                        Manager.CopyAndRenameFile(curFile, newName);
                        l.LogLine(newName + " created");

                    }
                    else
                    {
                        l.LogLine(curFile + " does not exist");

                    }
                }
            }
            else
            {
                l.LogLine("error on copy");
            }
            // The step succeeds only if a suffixed LMonitor file was renamed now or an
            // LMonitor.exe already exists.
            return (Directory.Exists(simwayFolder) && File.Exists(simwayFolder + "LMonitor.exe"));
        }

        /// <summary>
        /// The target sits under the roaming AppData of whichever account runs the installer, so
        /// another user's profile is not updated.
        /// </summary>
        private static bool CopyVelocityTweak()
        {
                    
            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\velocity_tweak\";

            string tweakFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SimWay\SWGolf\";


            if (!Directory.Exists(tweakFolder))
            {
                Directory.CreateDirectory(tweakFolder);
                l.LogLine(tweakFolder + " created");
            }
            else
            {
                l.LogLine(tweakFolder + " exists");
            }

            if (Directory.Exists(tweakFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, tweakFolder);
                l.LogLine("simway appdata files copied");
            }
            else
            {
                l.LogLine("error on copy");
            }
            // Success needs the named tweak file in that per-user folder.
            return (Directory.Exists(tweakFolder) && File.Exists(tweakFolder + "tweak_gx_v2.xml"));
        }

        private static bool CreateAndCopyAndUnzipSystemCheckFolder()
        {

            if (!Directory.Exists(systemCheckFolder))
            {
                Directory.CreateDirectory(systemCheckFolder);
                l.LogLine(systemCheckFolder + " created");
            }
            else
            {
                l.LogLine(systemCheckFolder + " already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\System_Check\";

            if (Directory.Exists(systemCheckFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, systemCheckFolder);
                l.LogLine("system check copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            // Copied in from the baseline by the step above, if the source has it.
            string zipFile = systemCheckFolder + "System_Check.zip";

            //if we copied new system_check.zip, unzip it

            if (Directory.Exists(systemCheckFolder) && File.Exists(zipFile))
            {
                // ZipFile.ExtractToDirectory throws if a file it would write already exists, so
                // extraction is skipped once System_Check.ps1 is present from an earlier run. A
                // newer zip therefore does not replace already extracted files.
                if (!File.Exists(systemCheckFolder + "System_Check.ps1"))
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipFile, systemCheckFolder);
                    l.LogLine("system check unzipped");
                }
                else
                {
                    l.LogLine("system check already exists");
                }
            }
            else
            {
                l.LogLine("error on unzip");
            }



            // The script, not the zip, is the marker, so an existing extraction counts as success
            // even when the copy failed.
            return (Directory.Exists(systemCheckFolder) && File.Exists(systemCheckFolder + "System_Check.ps1"));

        }

        /// <summary>
        /// Success needs the Samples subfolder.
        /// </summary>
        private static bool CreateAndCopyGTEFolder()
        {
            if (!Directory.Exists(gteFolder))
            {
                Directory.CreateDirectory(gteFolder);
                l.LogLine("gte created");
            }
            else
            {
                l.LogLine("gte already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\GTE\";

            if (Directory.Exists(gteFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, gteFolder);
                l.LogLine("gte copied");
            }
            else
            {
                l.LogLine("error on copy");
            }
            return (Directory.Exists(gteFolder) && Directory.Exists(gteFolder + "Samples"));

        }

        /// <summary>
        /// Step 3. Cal_Preserve (step 5), overlays, configs and UpdatedFiles all live under this
        /// folder, and Installer copies the run logs into it at the end.
        /// </summary>
        [Order(order: 3)]
        private static bool CreateAndCopySupportFolder()
        {
            if (!Directory.Exists(supportFolder))
            {
                Directory.CreateDirectory(supportFolder);
                l.LogLine("support folder created");
            }
            else
            {
                l.LogLine("support folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\Support_Files\";

            // When the source is missing nothing is logged, and the result rests on the marker
            // file alone.
            if (Directory.Exists(supportFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, supportFolder);
                l.LogLine("support files copied");
            }

            return (Directory.Exists(supportFolder) && File.Exists(supportFolder + "VC_redist.x64.exe"));


        }

        /// <summary>
        /// Step 5. Saves the calibration files before step 6 overwrites tlock from the baseline.
        /// </summary>
        [Order(order: 5)]
        private static bool CreateAndCopyCalFilesFolder()
        {

            if (!Directory.Exists(calPreserveFolder))
            {
                Directory.CreateDirectory(calPreserveFolder);
                l.LogLine("Cal Preserve folder created");
                l.LogLine(calPreserveFolder);
            }
            else
            {
                l.LogLine("Cal Preserve folder already exists");
            }

            // Without tlock or without the golf_0013 folder there is nothing to save, and the step
            // still succeeds as long as Cal_Preserve exists.
            if (!Directory.Exists(tlockFolder))
            {
                l.LogLine("New installation - No cal folder to preserve");
            }
            else
            {
                // The same path that step 7 copies back into.
                string sourceCalFolder = tlockFolder + @"pdapps\cal\golf_0013\";

                if (!Directory.Exists(sourceCalFolder))
                {
                    l.LogLine("New installation - No cal folder to preserve");
                }
                else
                {

                    // Nothing in this class empties Cal_Preserve, so files saved on an earlier run
                    // stay there and are restored in step 7 along with the new ones.
                    if (Directory.Exists(tlockFolder) && Directory.Exists(sourceCalFolder) && Directory.Exists(calPreserveFolder))
                    {
                        Manager.CopyFilesRecursively(sourceCalFolder, calPreserveFolder);
                        l.LogLine("Cal Folders copied into Cal Preserve folder");
                    }
                }

            }
            // True even when nothing was copied.
            return Directory.Exists(calPreserveFolder);
        }

        /// <summary>
        /// Step 7. Puts the saved calibration files back over the baseline copies written in step
        /// 6.
        /// </summary>
        [Order(order: 7)]
        private static bool CopyBackCalFilesFolder()
        {

            string destCalFolder = tlockFolder + @"pdapps\cal\golf_0013\";

            if (Directory.Exists(calPreserveFolder) && Directory.Exists(destCalFolder))
            {
                l.LogLine("Cal Preserve folder exits");
                l.LogLine(calPreserveFolder);

                // Only top-level files are counted, so a preserve folder that holds only
                // subfolders is not copied back.
                string[] files = Directory.GetFiles(calPreserveFolder);

                if(files.Length > 0)
                {
                    l.LogLine("Files found in preserve folder");
                    l.LogLine("Copying cal files back");

                    // Copies the whole preserved tree, subfolders included, overwriting same-named
                    // baseline files in golf_0013.
                    Manager.CopyFilesRecursively(calPreserveFolder, destCalFolder);

                }
                else
                {
                    l.LogLine("No files found in cal preserve folder");
                }
                

            }
            else
            {
                l.LogLine("Cal Preserve or cal folders do not exists");
            }

            // Success only needs both folders to exist, whether or not any file was restored.
            return (Directory.Exists(calPreserveFolder) && Directory.Exists(destCalFolder));
        }

        /// <summary>
        /// Unordered. Unlike the other steps it starts from an empty CamProc folder, deleting
        /// everything left by a previous install.
        /// </summary>
        private static bool CreateAndCopyAndRenameCamprocFolder()
        {
            if (!Directory.Exists(camprocFolder))
            {
                Directory.CreateDirectory(camprocFolder);
                l.LogLine("camproc folder created");
            }
            else
            {
                l.LogLine("camproc folder already exists");
                l.LogLine("removing camproc folder");
                Directory.Delete(camprocFolder, true);
                Directory.CreateDirectory(camprocFolder);
                l.LogLine("camproc folder created");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\CamProc\";

            if (Directory.Exists(camprocFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, camprocFolder);
                l.LogLine("camproc copied");

                //Unzip file, Delete zip and edit Proc folder.
                List<string> zippedfiles = Directory.GetFiles(camprocFolder, "CamProc_a64_*.zip").ToList();

                if (zippedfiles.Count > 0)
                {
                    // Only the first match is used; any other matching archives are ignored.
                    string camprocGolfZip = zippedfiles[0];
                    l.LogLine("CamProc version: " + Path.GetFileNameWithoutExtension(camprocGolfZip));
                    string destFolder = camprocFolder + "Distro";

                    if (File.Exists(camprocGolfZip))
                    {
                        if (!Directory.Exists(destFolder))
                        {
                            if (File.Exists(camprocFolder + @"CamProc_a64")) //Need to delete or the extract will produce an error.
                            {
                                File.Delete(camprocFolder + @"CamProc_a64");
                                l.LogLine(camprocFolder + @"CamProc_a64" + " deleted");
                            }
                            else
                            {
                                l.LogLine(camprocFolder + @"CamProc_a64" + " not deleted");
                            }

                            // Extracts into the CamProc root; the rest of the method expects the
                            // archive to contain a Distro folder.
                            System.IO.Compression.ZipFile.ExtractToDirectory(camprocGolfZip, camprocFolder);
                            l.LogLine("CamProc Unzipped");
                        }
                        else
                        {
                            l.LogLine("CamProc already exists");
                        }



                        // If extraction produced no Distro folder, Directory.GetFiles throws here.
                        // InvokeMethods catches it and logs the step as CHECK.
                        string[] golfFiles = Directory.GetFiles(destFolder);

                        if (golfFiles.Length > 0)
                        {
                            string curFile = golfFiles[0];

                            // The new zip takes its name from the first file in Distro: a file
                            // Distro\CamProc_a64.bin gives C:\home\CamProc\CamProc_a64.zip, which
                            // is the marker the return checks.
                            string zipPath = (camprocFolder + Path.GetFileNameWithoutExtension(curFile) + ".zip");

                            if (File.Exists(zipPath))
                            {
                                File.Delete(zipPath);
                                l.LogLine("CamProc_a64.zip Deleted");

                            }
                            else
                            {
                                l.LogLine("CamProc_a64.zip not deleted");
                            }

                            // With the default overload the entries are stored relative to Distro,
                            // so the Distro folder itself is not part of the new archive.
                            System.IO.Compression.ZipFile.CreateFromDirectory(destFolder, zipPath);
                            l.LogLine("CamProc Zipped");
                            l.LogLine(zipPath + " created");


                            if (Directory.Exists(destFolder))
                            {
                                // The unpacked tree is removed, leaving the original archive and
                                // the repacked zip.
                                Directory.Delete(destFolder, true);
                                l.LogLine("Distro & unzipped CamProc Deleted");
                            }
                            else
                            {
                                l.LogLine("Distro & unzipped CamProc not deleted");
                            }
                        }
                        else
                        {
                            l.LogLine(destFolder + @" found no files");
                        }
                    }
                    else
                    {
                        l.LogLine(camprocGolfZip + @" does not exist");
                    }
                }
                else
                {
                    l.LogLine(camprocFolder + @" plus ""CamProc_a64_*.zip"" yield no results");
                }
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(camprocFolder) && File.Exists(camprocFolder + "CamProc_a64.zip"));
        }

        /// <summary>
        /// Success is any file at all at the top level of the overlays folder, with no named
        /// marker.
        /// </summary>
        private static bool CreateAndCopyOverlaysFolder()
        {
            if (!Directory.Exists(overlaysFolder))
            {
                Directory.CreateDirectory(overlaysFolder);
                l.LogLine("overlays folder created");
            }
            else
            {
                l.LogLine("overlays folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\overlays\";

            if (Directory.Exists(overlaysFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, overlaysFolder);
                l.LogLine("overlays folder copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(overlaysFolder) && (Directory.GetFiles(overlaysFolder).Length > 0));
        }

        /// <summary>
        /// Success requires the named video file to be present.
        /// </summary>
        private static bool CreateAndCopyDocFolder()
        {
            if (!Directory.Exists(docFolder))
            {
                Directory.CreateDirectory(docFolder);
                l.LogLine("doc folder created");
            }
            else
            {
                l.LogLine("doc folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\Doc\";

            if (Directory.Exists(docFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, docFolder);
                l.LogLine("support files copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(docFolder) && File.Exists(docFolder + "Aming_Nova_with_LMonitor.mp4"));

        }

        /// <summary>
        /// Success requires config_190.zip among the copied configs.
        /// </summary>
        private static bool CreateAndCopyConfigsFolder()
        {
            if (!Directory.Exists(configFolder))
            {
                Directory.CreateDirectory(configFolder);
                l.LogLine("configs folder created");
            }
            else
            {
                l.LogLine("configs folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\configs\";

            if (Directory.Exists(configFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, configFolder);
                l.LogLine("configs folder copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(configFolder) && File.Exists(configFolder + "config_190.zip"));

        }

        /// <summary>
        /// Success requires ThreshConfig.xml in the UpdatedFiles folder.
        /// </summary>
        private static bool CreateAndCopyUpdatedFilesFolder()
        {
            if (!Directory.Exists(updatedFilesFolder))
            {
                Directory.CreateDirectory(updatedFilesFolder);
                l.LogLine("configs folder created");
            }
            else
            {
                l.LogLine("configs folder already exists");
            }

            string source = Environment.CurrentDirectory + @"\BaselineFiles" + @"\Baseline Files" + @"\UpdatedFiles\";

            if (Directory.Exists(updatedFilesFolder) && Directory.Exists(source))
            {
                Manager.CopyFilesRecursively(source, updatedFilesFolder);
                l.LogLine("configs folder copied");
            }
            else
            {
                l.LogLine("error on copy");
            }

            return (Directory.Exists(updatedFilesFolder) && File.Exists(updatedFilesFolder + "ThreshConfig.xml"));

        }

    }
}
