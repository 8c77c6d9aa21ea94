/*
 * Prepares this PC and the cameras listed in the CameraAddresses app setting. It gives the first
 * suitable wired adapter a static address, pings every camera, and then runs PowerShell scripts
 * from the BaselineFiles folder, passing them camera addresses and source folders. The steps share
 * two static flags: ethernetSet gates pinging, and pingSuccedeed gates every script step, so a
 * step only does work after the earlier steps have succeeded in the same process. Each script step
 * launches PowerShell.exe with escaped single-quoted arguments, logs the command, output and
 * errors, waits up to ten seconds for exit and treats exit code 0 as success.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;

namespace MelreLia
{
    /// <summary>
    /// All state is static, so the flags persist across calls for the life of the process.
    /// ipAddresses is split once during type initialization with no trimming, so "a, b" yields " b"
    /// with a leading space. If the setting is absent, Split on null throws and every later use of
    /// the class throws TypeInitializationException.
    /// </summary>
    class Connections
    {
        /// <summary>
        /// Shared by every step, which sends its progress, command lines, script output and error
        /// text through it.
        /// </summary>
        static Logger l = new Logger{LogFilePath = "log.txt"};
        /// <summary>
        /// Every step loops over or joins this array, so adding a camera to CameraAddresses in
        /// App.config changes the ping target count and the number of per-camera transfers
        /// required for success.
        /// </summary>
        static string[] ipAddresses = ConfigurationManager.AppSettings["CameraAddresses"].Split(',');

        /// <summary>
        /// Set only by NewSetNetworkSettings after a successful EnableStatic. It is never cleared
        /// in this class, so once true it stays true. PingCameras refuses to run while it is false.
        /// </summary>
        public static bool ethernetSet = false;
        /// <summary>
        /// Assigned by each PingCameras call that gets past its guard and finishes its loop. All
        /// the script steps return false without launching anything while it is false.
        /// </summary>
        public static bool pingSuccedeed = false;

        // Escapes a value for use inside a single-quoted PowerShell string
        static string EscapeForPowerShell(string value){
            // Doubling the quote is how a single-quoted PowerShell literal holds one quote, so
            // "it's" becomes it''s inside the quotes. Null passes through as null, which
            // interpolation renders as nothing.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Step 1 walks the IP-enabled adapter configurations and matches each by MAC to a
        /// Win32_NetworkAdapter and to a .NET NetworkInterface. It assigns a static address to the
        /// first physical, up, Ethernet interface that lacks a gateway or a DHCP server, and
        /// returns ethernetSet, which may still be true from an earlier call.
        /// </summary>
        [Order(1)]
        static bool NewSetNetworkSettings(){
            // Both WMI collections are fetched once up front, and the adapter collection is then
            // searched again for every configuration.
            ManagementClass networkAdapter = new ManagementClass("Win32_NetworkAdapter");

            ManagementObjectCollection adapters = networkAdapter.GetInstances();

            ManagementClass adapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");

            ManagementObjectCollection networkConfigurations = adapterConfiguration.GetInstances();

            foreach (ManagementObject networkConfiguration in networkConfigurations)
            {
                // Configurations without IP enabled are skipped, and the cast assumes the property
                // holds a non-null boolean.
                if ((bool)networkConfiguration["IPEnabled"])
                {
                    string description = networkConfiguration["Description"]?.ToString();
                    string macAddress = networkConfiguration["MACAddress"]?.ToString();

                    
                    // Find the corresponding network adapter by MAC address
                    ManagementObject adapter = adapters.Cast<ManagementObject>().FirstOrDefault(a => a["MACAddress"]?.ToString() == macAddress);
                    
                    // Null when no adapter shares the configuration's MAC. A null MAC matches the
                    // first adapter whose MAC is also null.
                    if (adapter != null)
                    {
                        // Starts false, so a missing property or a failed lookup leaves the
                        // adapter treated as non-physical and skipped.
                        bool isPhysicalAdapter = false;

                        try
                        {
                            // Check if the property exists before accessing it
                            if (adapter.Properties["PhysicalAdapter"] != null)
                            {
                                isPhysicalAdapter = (bool)adapter["PhysicalAdapter"];
                            }
                        }
                        catch (ManagementException ex)
                        {
                            // The error is only logged, and the loop carries on with the next
                            // configuration.
                            l.LogLine($"Error accessing PhysicalAdapter property: {ex.Message}");
                        }

                        if (isPhysicalAdapter)
                        {
                            // Check the network adapter's interface type and operational status
                            l.LogLine($"Description: {description}");
                            l.LogLine($"MAC Address: {macAddress}");
                            // WMI reports the MAC with colons, e.g. "00:1A:2B:3C:4D:5E", while
                            // PhysicalAddress.ToString gives "001A2B3C4D5E", so the colons are
                            // stripped before the string comparison.
                            NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.GetPhysicalAddress().ToString() == macAddress?.Replace(":", ""));
                            
                            if (networkInterface != null)
                            {
                                l.LogLine($"Interface Type: {networkInterface.NetworkInterfaceType}");
                                l.LogLine($"Operational Status: {networkInterface.OperationalStatus}");
                                // Wireless, loopback and down interfaces fall through here without
                                // any change.
                                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                                {
                                    // Check if there is an active connection on this interface
                                    IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();

                                    // An interface with both a gateway and a DHCP server counts as
                                    // already connected and is left untouched. That path does not
                                    // set ethernetSet, so if it is the only candidate the method
                                    // returns false.
                                    if (ipProperties.GatewayAddresses.Count > 0 & ipProperties.DhcpServerAddresses.Count > 0) {
                                        l.LogLine("Internet: Connected");
                                    }
                                    else {
                                        l.LogLine("Internet: Not Connected");
                                        try
                                        {
                                            // One address and one mask are passed as
                                            // single-element arrays, paired by position as
                                            // EnableStatic expects.
                                            ManagementBaseObject newIP = networkConfiguration.GetMethodParameters("EnableStatic");
                                            newIP["IPAddress"] = new string[] { "10.0.0.99" };
                                            newIP["SubnetMask"] = new string[] { "255.255.255.0" };
                                            ManagementBaseObject result = networkConfiguration.InvokeMethod("EnableStatic", newIP, null);
                                            // EnableStatic returns 0, or 1 when a reboot is needed; any other code is a failure.
                                            if ((uint)result["ReturnValue"] > 1) throw new ManagementException("EnableStatic returned " + result["ReturnValue"]);

                                            // Reached only when ReturnValue is 0 or 1, so the
                                            // reboot-required result also counts as success.
                                            l.LogLine("IP Address set to 10.0.0.99 with Subnet Mask 255.255.255.0");
                                            ethernetSet = true;
                                            // Blocks the calling thread for 5 seconds after the
                                            // change, so the next step starts only after this
                                            // pause.
                                            Thread.Sleep(5000);
                                            l.LogLine("");
                                            // Leaves the configuration loop, so at most one
                                            // adapter is reconfigured per call. On failure the
                                            // catch logs the error and the loop tries the next
                                            // configuration.
                                            break; // Stop after first adapter
                                        }
                                        catch (Exception ex)
                                        {
                                            // Catches the ManagementException thrown above as well
                                            // as any error from the WMI invocation, and
                                            // ethernetSet keeps its previous value.
                                            l.LogLine("Error setting IP address: " + ex.Message);
                                        }
                                    }    
                                }
                            }
                        }
                    }
                }
            }
            // Checks the static flag, so a true value left by an earlier call suppresses this
            // message even if nothing was set during this call.
            if(!ethernetSet){

                l.WriteLine("Error setting Ethernet");
            }
            return ethernetSet;
        }

        /// <summary>
        /// Step 2 pings each configured address once, in sequence, reusing one Ping instance.
        /// </summary>
        [Order(2)]
        static bool PingCameras(){
            if(!ethernetSet){
                l.LogLine("Ethernet not set");
                l.LogLine("Not Pinging Cameras");
                return false;
            }
            int successfulPingCount = 0;
            // The timeout applies per address, so the worst case is about 4 seconds per camera,
            // e.g. 12 seconds for three unreachable cameras.
            int timeoutMilliseconds = 4000;
            using (Ping pingSender = new Ping()){
                foreach (string ipAddress in ipAddresses){
                    // Send throws PingException for failures such as an unresolvable name. That
                    // exception leaves the method before the flag below is assigned, so
                    // pingSuccedeed keeps its previous value.
                    PingReply reply = pingSender.Send(ipAddress, timeoutMilliseconds);

                    if (reply.Status == IPStatus.Success){
                        l.LogLine($"Ping to {ipAddress} successful.");
                        l.LogLine($"Roundtrip time: {reply.RoundtripTime} ms");
                        successfulPingCount++;
                    }
                    else{
                        l.LogLine($"Ping to {ipAddress} failed.");
                    }
                }
            }
            // The check is all-or-nothing, so three addresses with two replies give false.
            // Assigning false explicitly means a later failed run clears an earlier success.
            if(successfulPingCount == ipAddresses.Length){
                pingSuccedeed = true;
            }
            else{
                pingSuccedeed = false;
            }
            l.LogLine(pingSuccedeed ? "Ping Succeded" : "Ping Failed");
            return pingSuccedeed;
        }

        /// <summary>
        /// Step 3 makes one PowerShell run that receives all camera addresses as a single
        /// comma-joined string, and success is that run's exit code.
        /// </summary>
        [Order(3)]
        static bool AutomatePutTTYConnection(){
            // Only pingSuccedeed is checked, and ethernetSet is logged for context. pingSuccedeed
            // can only become true after PingCameras passes its ethernetSet guard.
            if(!pingSuccedeed){
                l.LogLine(ethernetSet ? "Ethernet Set" : "Ethernet not set");
                l.LogLine(pingSuccedeed ? "Ping Succedeed" : "Ping not succedeed");
                l.LogLine("Not automating PuTTY Connection");
                return false;
            }
            // Resolves against the process's current directory, not the executable's folder, so
            // launching from another directory makes the scripts appear to be missing.
            string powerShellScriptsFolderPath = System.Environment.CurrentDirectory + "\\BaselineFiles\\";
            string powerShellScriptPath = powerShellScriptsFolderPath +  "AutomatePuttyConnection.ps1";

            string camArrayString = string.Join(",", ipAddresses);

            if (Directory.Exists(powerShellScriptsFolderPath) && File.Exists(powerShellScriptPath))
            {
                string command = "PowerShell.exe";
                // The call operator & runs the script at a quoted path, and the outer double
                // quotes keep the whole call as one -Command argument. The inner values are
                // escaped so that a quote in a path or address cannot end its literal.
                string arguments = "-Command \"& '" + EscapeForPowerShell(powerShellScriptPath) + "' -CamArrayStr '"  + EscapeForPowerShell(camArrayString) + "'\" ";

                // Create a new process to execute the command
                Process process = new Process();
                // UseShellExecute must be false for output redirection to work, and CreateNoWindow
                // hides the console.
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = command,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                // The full command line is logged before the start, so a failing run can be
                // repeated by hand.
                l.LogLine($"{command} {arguments}");
                // Start the process
                process.Start();
                // Starts draining standard error asynchronously, and its result is collected only
                // after standard output reaches its end.
                Task<string> errorRead = process.StandardError.ReadToEndAsync();

                // Capture the command output (optional)
                using (StreamReader outputReader = process.StandardOutput)
                {
                    // Standard error is read on another thread meanwhile, so neither pipe can fill
                    // and stall the script; both are read before WaitForExit, so the method blocks
                    // until the script closes its output. The 10 second wait only bounds the time
                    // after the streams are closed.
                    string output = outputReader.ReadToEnd();
                    l.LogLine("Output Messages:");
                    l.LogLine(output);
                }

                // Capture the error messages (optional)
                using (StreamReader errorReader = process.StandardError)
                {
                    // Result blocks until the error stream ends, and only then does the using
                    // block dispose the reader.
                    string errorMessage = errorRead.Result;
                    l.LogLine("Error Messages:");
                    l.LogLine(errorMessage);
                }

                // Add a delay or wait indefinitely for the process to exit
                if (!process.WaitForExit(10000))
                {
                    // Reached only if the script is still running 10 seconds after both streams
                    // closed. Kill is followed by an unbounded wait so that ExitCode below can be
                    // read.
                    l.LogLine("Process timed out.");
                    // Terminate the process forcefully if needed
                    process.Kill();
                    process.WaitForExit();
                }else{
                    l.LogLine("Process completed.");
                }
                // Check the exit code of the process
                bool wasSuccessful = process.ExitCode == 0;
                // Dispose comes after ExitCode is read, because reading ExitCode from a disposed
                // Process throws.
                process.Dispose();
                l.LogLine("command " + (wasSuccessful? "succeeded": "failed"));
                // Returns the outcome of this single run, which covers all cameras at once.
                return wasSuccessful;
                
            }else{
                l.LogLine($"{powerShellScriptsFolderPath} or {powerShellScriptPath} does not exist");
                return false;
            }
        }

        /// <summary>
        /// Step 4 runs SendCamProc.ps1 once per camera in sequence, passing one address and the
        /// folder from Directories.GetCamProcFolder.
        /// </summary>
        [Order(4)]
        static bool SendCamProc(){
            if(!pingSuccedeed){
                l.LogLine(ethernetSet ? "Ethernet Set" : "Ethernet not set");
                l.LogLine(pingSuccedeed ? "Ping Succedeed" : "Ping not succedeed");
                l.LogLine("Not sending CamProc to camera");
                return false;
            }
            string powerShellScriptsFolderPath = System.Environment.CurrentDirectory + "\\BaselineFiles\\";
            string powerShellScriptPath = powerShellScriptsFolderPath +  "SendCamProc.ps1";
            if(Directory.Exists(powerShellScriptsFolderPath) && File.Exists(powerShellScriptPath)){
                int camProcTransferCount = 0;
                // Each camera gets its own process and its own wait of up to 10 seconds, so the
                // total time grows with the number of addresses.
                for(int i = 0;i < ipAddresses.Length; i++){
                    string camStr = ipAddresses[i];
                    string sourcePath = Directories.GetCamProcFolder();

                    // Command and arguments
                    string command = "PowerShell.exe";
                    // Uses the same quoting scheme as the other steps, with -CamStr and
                    // -SourcePath single-quoted and escaped.
                    string arguments = $"-Command \"& \'{EscapeForPowerShell(powerShellScriptPath)}\' -CamStr '{EscapeForPowerShell(camStr)}' -SourcePath '{EscapeForPowerShell(sourcePath)}' \"";
                    
                    // Create a new process to execute the command
                    Process process = new Process();
                    // An empty WorkingDirectory with UseShellExecute false makes the child start
                    // in this process's current directory.
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = command,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = ""

                    };
                    l.LogLine($"{command} {arguments}");
                    // Start the process
                    process.Start();
                    Task<string> errorRead = process.StandardError.ReadToEndAsync();

                    // Capture the command output (optional)
                    using (StreamReader outputReader = process.StandardOutput)
                    {
                        string output = outputReader.ReadToEnd();
                        l.LogLine("Output Messages:");
                        l.LogLine(output);
                    }

                    // Capture the error messages (optional)
                    using (StreamReader errorReader = process.StandardError)
                    {
                        string errorMessage = errorRead.Result;
                        l.LogLine("Error Messages:");
                        l.LogLine(errorMessage);
                    }

                    // Add a delay or wait indefinitely for the process to exit
                    if (!process.WaitForExit(10000))
                    {
                        l.LogLine("Process timed out.");
                        // Terminate the process forcefully if needed
                        process.Kill();
                        process.WaitForExit();
                    }else{
                        l.LogLine("Process completed.");
                    }
                    // Check the exit code of the process
                    bool wasSuccessful = process.ExitCode == 0;
                    process.Dispose();
                    l.LogLine("command " + (wasSuccessful? "succeeded": "failed"));
                    // A failed camera does not stop the loop, so the later cameras are still
                    // attempted.
                    camProcTransferCount += (wasSuccessful? 1: 0);
                }
                // For example, three cameras with exit codes 0, 1 and 0 give a count of 2, so the
                // step reports false.
                return camProcTransferCount == ipAddresses.Length;
            }else{
                l.LogLine($"{powerShellScriptsFolderPath} or {powerShellScriptPath} does not exist");
                return false;
            }
        }

        /// <summary>
        /// Step 5 follows the same per-camera pattern as SendCamProc, using SendUpdateFiles.ps1 and
        /// the folder from Directories.GetUpdatedFilesFolder.
        /// </summary>
        [Order(5)]
        static bool SendUpdateFiles(){
            if(!pingSuccedeed){
                l.LogLine(ethernetSet ? "Ethernet Set" : "Ethernet not set");
                l.LogLine(pingSuccedeed ? "Ping Succedeed" : "Ping not succedeed");
                l.LogLine("Not sending config to camera");
                return false;
            }
            // These two lines only write text to the log, and no file is opened here.
            l.LogLine("This process sends any files that need to be updated from factory files.");
            l.LogLine("ThreshConfig.xml");
            string powerShellScriptsFolderPath = System.Environment.CurrentDirectory + "\\BaselineFiles\\";
            string powerShellScriptPath = powerShellScriptsFolderPath +  "SendUpdateFiles.ps1";

            if(Directory.Exists(powerShellScriptsFolderPath) && File.Exists(powerShellScriptPath)){
                int updateFilesTransferCount = 0;
                for(int i = 0;i < ipAddresses.Length; i++){
                    string camStr = ipAddresses[i];
                    string sourcePath = Directories.GetUpdatedFilesFolder();
                    // Command and arguments
                    string command = "PowerShell.exe";
                    string arguments = $"-Command \"& '{EscapeForPowerShell(powerShellScriptPath)}' -CamStr '{EscapeForPowerShell(camStr)}' -SourcePath '{EscapeForPowerShell(sourcePath)}' \"";
                    
                    // Create a new process to execute the command
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = command,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = ""

                    };
                    l.LogLine($"{command} {arguments}");

                    // Start the process
                    process.Start();
                    Task<string> errorRead = process.StandardError.ReadToEndAsync();

                    // Capture the command output (optional)
                    using (StreamReader outputReader = process.StandardOutput)
                    {
                        string output = outputReader.ReadToEnd();
                        l.LogLine("Output Messages:");
                        l.LogLine(output);
                    }

                    // Capture the error messages (optional)
                    using (StreamReader errorReader = process.StandardError)
                    {
                        string errorMessage = errorRead.Result;
                        l.LogLine("Error Messages:");
                        l.LogLine(errorMessage);
                    }

                    // Add a delay or wait indefinitely for the process to exit
                    if (!process.WaitForExit(10000))
                    {
                        l.LogLine("Process timed out.");
                        // Terminate the process forcefully if needed
                        process.Kill();
                        process.WaitForExit();
                    }else{
                        l.LogLine("Process completed.");
                    }
                    // Check the exit code of the process
                    bool wasSuccessful = process.ExitCode == 0;
                    process.Dispose();
                    l.LogLine("command " + (wasSuccessful? "succeeded": "failed"));
                    // Counts the successes, and every camera must succeed for the return below to
                    // be true.
                    updateFilesTransferCount += (wasSuccessful? 1: 0);
                }
                return updateFilesTransferCount == ipAddresses.Length;
            }else{
                l.LogLine($"{powerShellScriptsFolderPath} or {powerShellScriptPath} does not exist");
                return false;
            }
        }

        /// <summary>
        /// Step 6 makes per-camera runs of SendConfig.ps1 that also pass the last octet of the
        /// address as -IpLast.
        /// </summary>
        [Order(6)]
        static bool SendConfig(){
            if(!pingSuccedeed){
                l.LogLine(ethernetSet ? "Ethernet Set" : "Ethernet not set");
                l.LogLine(pingSuccedeed ? "Ping Succedeed" : "Ping not succedeed");
                l.LogLine("Not sending config to camera");
                return false;
            }
            string powerShellScriptsFolderPath = System.Environment.CurrentDirectory + "\\BaselineFiles\\";
            string powerShellScriptPath = powerShellScriptsFolderPath +  "SendConfig.ps1";

            if(Directory.Exists(powerShellScriptsFolderPath) && File.Exists(powerShellScriptPath)){
                int configTransferCount = 0;
                for(int i = 0;i < ipAddresses.Length; i++){
                    string camStr = ipAddresses[i];
                    string ipLast = camStr.Split('.')[3];
                    string sourcePath = Directories.GetConfigFolder();

                    // Command and arguments
                    string command = "PowerShell.exe";
                    // -IpLast is passed as a bare token without quotes, while the other values are
                    // single-quoted and escaped.
                    string arguments = $" -Command \"& '{EscapeForPowerShell(powerShellScriptPath)}' -CamStr '{EscapeForPowerShell(camStr)}' -IpLast {ipLast} -SourcePath '{EscapeForPowerShell(sourcePath)}' \"";
                    
                    // Create a new process to execute the command
                    Process process = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = command,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardError = true,
                            RedirectStandardOutput = true,
                            WorkingDirectory = ""

                        }
                    };
                    l.LogLine($"{command} {arguments}");
                    // Start the process
                    process.Start();
                    Task<string> errorRead = process.StandardError.ReadToEndAsync();

                    // Capture the command output (optional)
                    using (StreamReader outputReader = process.StandardOutput)
                    {
                        string output = outputReader.ReadToEnd();
                        l.LogLine("Output Messages:");
                        l.LogLine(output);
                    }

                    // Capture the error messages (optional)
                    using (StreamReader errorReader = process.StandardError)
                    {
                        string errorMessage = errorRead.Result;
                        l.LogLine("Error Messages:");
                        l.LogLine(errorMessage);
                    }

                    // Add a delay or wait indefinitely for the process to exit
                    if (!process.WaitForExit(10000))
                    {
                        l.LogLine("Process timed out.");
                        // Terminate the process forcefully if needed
                        process.Kill();
                        process.WaitForExit();
                    }else{
                        l.LogLine("Process completed.");
                    }
                    // Check the exit code of the process
                    bool wasSuccessful = process.ExitCode == 0;
                    process.Dispose();
                    l.LogLine("command " + (wasSuccessful? "succeeded": "failed"));
                    configTransferCount += (wasSuccessful? 1: 0);
                }
                // True only when every camera's run exited with code 0.
                return configTransferCount == ipAddresses.Length;
            }else{
                l.LogLine($"{powerShellScriptsFolderPath} or {powerShellScriptPath} does not exist");
                return false;
            }
        }

        /// <summary>
        /// Step 7 makes one PowerShell run for all cameras, passing the overlays folder and the
        /// name of one file found in it.
        /// </summary>
        [Order(7)]
        static bool SendOverlays(){
            if(!pingSuccedeed){
                l.LogLine(ethernetSet ? "Ethernet Set" : "Ethernet not set");
                l.LogLine(pingSuccedeed ? "Ping Succedeed" : "Ping not succedeed");
                l.LogLine("Not sending overlays to camera");
                return false;
            }
            string powerShellScriptsFolderPath = System.Environment.CurrentDirectory + "\\BaselineFiles\\";
            string powerShellScriptPath = powerShellScriptsFolderPath +  "SendOverlays.ps1";

            string camArrayString = string.Join(",", ipAddresses);
            string sourcePath = Directories.GetOverlaysFolder();
            
            // Extract the file name from the path
            string sourceFile = "";
            // A missing folder gives an empty list rather than an exception, so the script still
            // runs.
            string[] overlayFiles = Directory.Exists(sourcePath) ? Directory.GetFiles(sourcePath) : new string[0];
            if(overlayFiles.Length > 0){
                // Only the first file is used, and Directory.GetFiles does not guarantee any
                // order, so with several files in the folder the choice is not fixed.
                sourceFile = Path.GetFileName(overlayFiles[0]);
                l.LogLine(sourceFile + " found");
            }else{
                // Finding no file does not stop the step, since sourceFile stays empty and is
                // still passed as -SourceFile.
                l.LogLine("overlays file not found");
            }
            if(Directory.Exists(powerShellScriptsFolderPath) && File.Exists(powerShellScriptPath)){
                // Command and arguments
                string command = "PowerShell.exe";
                // As in AutomatePutTTYConnection, the address list goes in as one joined
                // -CamArrayStr value instead of one run per camera.
                string arguments = $"-Command \"& '{EscapeForPowerShell(powerShellScriptPath)}' -CamArrayStr '{EscapeForPowerShell(camArrayString)}' -SourcePath '{EscapeForPowerShell(sourcePath)}' -SourceFile '{EscapeForPowerShell(sourceFile)}' \"";
                
                // Create a new process to execute the command
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = command,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    WorkingDirectory = ""

                };
                l.LogLine($"{command} {arguments}");
                // Start the process
                process.Start();
                Task<string> errorRead = process.StandardError.ReadToEndAsync();

                // Capture the command output (optional)
                using (StreamReader outputReader = process.StandardOutput)
                {
                    string output = outputReader.ReadToEnd();
                    l.LogLine("Output Messages:");
                    l.LogLine(output);
                }

                // Capture the error messages (optional)
                using (StreamReader errorReader = process.StandardError)
                {
                    string errorMessage = errorRead.Result;
                    l.LogLine("Error Messages:");
                    l.LogLine(errorMessage);
                }

                // Add a delay or wait indefinitely for the process to exit
                if (!process.WaitForExit(10000))
                {
                    l.LogLine("Process timed out.");
                    // Terminate the process forcefully if needed
                    process.Kill();
                    process.WaitForExit();
                }else{
                    l.LogLine("Process completed.");
                }
                // Check the exit code of the process
                bool wasSuccessful = process.ExitCode == 0;
                process.Dispose();
                l.LogLine("command " + (wasSuccessful? "succeeded": "failed"));
                return wasSuccessful;
                
            }else{
                // Returns false here without logging which path was missing.
                return false;
            }
        }
    }
}
