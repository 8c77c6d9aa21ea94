/*
 * Runs the whole install as one console session. It extracts BaselineFiles.zip, reads the version
 * from the release notes, then runs the steps of Directories, Settings and Connections in that
 * order through the reflection runner InvokeMethods. It then waits for the device to come back,
 * pinging it through Connections.PingCameras. Progress goes to the console and status.txt through
 * status_logger, while per-step detail goes only to log.txt through log_logger, the same file the
 * Directories logger appends to. Both files are copied into the Support folder at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Principal;

using System.Reflection;
using System.Configuration;
using System.Threading;
using System.Text.RegularExpressions;
using System.Media;
using System.Net.NetworkInformation;


namespace MelreLia
{
    class Installer
    {
        /// <summary>
        /// Used only to build status text.
        /// </summary>
        private static readonly string CONFIGURATION_NAME = "LORVIVIO Pro";

        /// <summary>
        /// Returns the first regex match on the first line of BaselineFiles\ReleaseNotes.txt. A
        /// missing file, an empty file or no match all leave the built-in default in place and are
        /// only logged.
        /// </summary>
        private static string RetrieveVersion(Logger l)
        {
            string version = "MSI 0.62"; //placeholder, first rsgpro release

            string path = Environment.CurrentDirectory + @"\BaselineFiles" + @"\ReleaseNotes.txt";
            if(File.Exists(path))
            {
                List<string> lines = File.ReadAllLines(path).ToList();
                if (lines.Count() > 0)
                {
                    string firstLine = lines.First();
                    // A first line "Release MSI v1.05 notes" yields "MSI v1.05".
                    Regex r = new Regex(@"MSI v\d+.\d+");
                    if (r.IsMatch(firstLine))
                    {
                        version = r.Match(firstLine).Value;
                    }
                    else
                    {
                        l.LogLine("Version doesn't match");
                    }
                }
                else
                {
                    l.LogLine("File is empty");
                }
            }
            else
            {
                l.LogLine("File " + path + " not found");
            }
            

            return version;
        }

        /// <summary>
        /// Must run before any Directories step, because those steps copy from the folder this
        /// creates.
        /// </summary>
        private static Boolean UnzipBaselineFiles(Logger l)
        {
            string dirname = "BaselineFiles";
            if (Directory.Exists(dirname))
            {
                // Cleared first because ZipFile.ExtractToDirectory throws if a file it would write
                // already exists, and a previous run leaves the folder behind.
                Directory.Delete(dirname, true);
            }
            string path = Environment.CurrentDirectory + @"\" + dirname + ".zip";
            if (File.Exists(path))
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(path, dirname);
                l.LogLine("baseline files unzipped");
            }
            else
            {
                l.LogLine("error on unzip");
            }

            // False when the zip is missing, since any old folder was deleted above.
            return Directory.Exists(dirname);
        }
       
        static void Main(string[] args)
        {
            //Create all the loggers par instances
            string status_file_src = "status.txt";
            string log_file_src = "log.txt";
            // Both loggers append, so each run adds to the files from earlier runs; the separator
            // and timestamp mark where this run begins.
            Logger status_logger = new Logger() { LogFilePath = status_file_src };
            Logger log_logger = new Logger() { LogFilePath = log_file_src };

            DateTime time = DateTime.Now;
            log_logger.LogLine(log_logger.sep);
            log_logger.LogLine(time.ToString("g"));
            log_logger.LogLine(log_logger.sep);

            //print if user is admin or not
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            log_logger.LogLine("Is Admin:" + isAdmin.ToString());
            log_logger.LogLine("BaselineFiles trying to unzipped");
            if (UnzipBaselineFiles(log_logger))
                log_logger.LogLine("SUCCESS");
            else
                log_logger.LogLine("CHECK");

            log_logger.LogLine(status_logger.sep);
            string installationversion = RetrieveVersion(log_logger);
            status_logger.WriteLine(CONFIGURATION_NAME + " Installer Version: " + installationversion);
            status_logger.WriteLine(status_logger.sep);

            //START - pre install
            string main_action = CONFIGURATION_NAME + " installer";
            status_logger.WriteLine(main_action + " started");

            //CREATING DIRECTORY AND COPY FILES ACTION--------------------------------------
            string action = "Creating directories and copying files";
            status_logger.WriteLine(action);
            // Settings and Connections run only after every directory step has finished, each
            // step's failure having been logged rather than raised.
            InvokeMethods(typeof(Directories), log_logger);
            status_logger.WriteLine("");
            status_logger.WriteLine(status_logger.sep);

            //SET Env-Variables ACTION ---------------------------------------
            action = "Setting environment variables";
            status_logger.WriteLine(action);
            InvokeMethods(typeof(Settings), log_logger);
            status_logger.WriteLine("");
            status_logger.WriteLine(status_logger.sep);


            //START CONNECTION with CAMERAS --------------------------------------
            action = "Starting " + CONFIGURATION_NAME + " connections";
            status_logger.WriteLine(action);
            InvokeMethods(typeof(Connections), log_logger);
            status_logger.WriteLine("");
            status_logger.WriteLine(status_logger.sep);


            status_logger.WriteLine(CONFIGURATION_NAME + " rebooted");
            status_logger.WriteLine("Waiting for " + CONFIGURATION_NAME + " to turn back on");

            // 15 one-second waits plus up to 10 pings, each counted as one unit of the progress
            // bar; the 15 waits alone bring it to 60% (15 of 25).
            int totalSeconds = 15;
            int pingTotal = 10;
            int grandTotal = totalSeconds + pingTotal;

             for (int i = 0; i < totalSeconds; i++)
            {
                Thread.Sleep(1000);
                DisplayProgressBar(i+1, grandTotal); 
            }

            // Looked up by name among static non-public methods, invoked without arguments and
            // cast to bool; if it is absent, res stays false and the device is reported as not
            // back online.
            MethodInfo methodPing = typeof(Connections).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                       .Where(x => x.Name == "PingCameras")
                       .FirstOrDefault();
            bool res = false;
            if (methodPing == null)
            {
                log_logger.LogLine("Ping Cameras Not Found");
            }
            else
            {
                log_logger.LogLine("Ping Cameras Found");
                int count = 0;
                // Stops at the first successful ping or after 10 attempts. "Back online" is
                // printed only if a ping succeeded.
                do
                {
                    res = (bool)methodPing.Invoke(null, null);
                    // The first attempt draws 15 of 25 again, so the bar only moves on from the
                    // second attempt.
                    DisplayProgressBar(totalSeconds + count, grandTotal);
                    Thread.Sleep(500);

                    count++;
                } while (!res && count < pingTotal);

                DisplayProgressBar(totalSeconds + pingTotal, grandTotal);
            }

            status_logger.WriteLine("");
            status_logger.WriteLine(CONFIGURATION_NAME + (res ? " is back online" : " is not back online"));

            status_logger.WriteLine(status_logger.sep);
            status_logger.WriteLine(main_action + " finished");
            // Copied last so that the status file already holds the "finished" line; overwrite is
            // on, so earlier copies are replaced.
            File.Copy(status_file_src, Directories.GetSupportFolder() + "status.txt", true);
            File.Copy(log_file_src, Directories.GetSupportFolder() + "log.txt", true);

            //Console enter to exit.
            Console.WriteLine("Press Enter to exit ...");
            // Keeps the console window open until input arrives.
            Console.Read();

        }
        /// <summary>
        /// Runs every static non-public method of the given type that returns bool, logging its
        /// name, its result and a separator for each. Methods returning anything else are skipped.
        /// </summary>
        private static void InvokeMethods(Type type, Logger l)
        {
            // get method with priority first
            var prioritizedMethods = type
                       .GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                       .Where(m => m.GetCustomAttributes(typeof(OrderAttribute), false).Length > 0)
                       .OrderBy(m => ((OrderAttribute)m.GetCustomAttributes(typeof(OrderAttribute), false).First()).Order);

            // get others below
            var methods = type
                          .GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                          .Where(m => m.GetCustomAttributes(typeof(OrderAttribute), false).Length == 0)
                          .OrderBy(m => Guid.NewGuid());

            var sorted = prioritizedMethods.Concat(methods).ToArray();
            // The total counts only the bool methods, matching the methods that are actually run.
            int size = sorted.Count(m => m.ReturnType == typeof(bool));
            int count = 0;
            foreach (var method in sorted)
            {
                if (method.ReturnType == typeof(bool))
                {
                    l.LogLine(method.Name);

                    bool res = false;

                    // Any exception from the step is caught and logged, res stays false so the
                    // step counts as CHECK, and the remaining steps still run.
                    try
                    {
                        res = (bool)method.Invoke(null, null);//Invoke the method of the installer that is about to be executed.
                    }
                    catch (Exception e)
                    {
                        l.LogLine(e.Message);
                    }


                    l.LogLine(res ? "SUCCESS" : "CHECK");
                    l.LogLine(l.sep);

                    count++;
                    // The bar counts only the methods that run, so it reaches 100% after the last.
                    DisplayProgressBar(count, size);
                    Thread.Sleep(500);

                }
            }
        }


        /// <summary>
        /// The leading carriage return redraws the bar over the same console line each time.
        /// </summary>
        static void DisplayProgressBar(int progress, int total)
        {
            const int iMaxWidth = 50;

            // Display based on number of oh... things
            int currentBarWidth = (int)((double)progress / total * iMaxWidth);

            Console.Write("\r[");
            Console.Write(new string('#', currentBarWidth));
            Console.Write(new string(' ', iMaxWidth - currentBarWidth));
            Console.Write(String.Format("] {0}%", progress*100 / total));
        }
    }
}
