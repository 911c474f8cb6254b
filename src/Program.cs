/*
 * Enables a fixed set of IIS, WAS, WCF and related Windows features by running DISM once against
 * the running system. Main first makes sure the process holds administrator rights, relaunching
 * itself elevated and exiting if it does not. It then picks a feature list from the OS checks and
 * passes it as one argument string to dism.exe. Each OS check runs its own WMI query for the
 * product type and pairs it with the major and minor numbers from Environment.OSVersion. When no
 * check matches, DISM only lists features; any exception is shown in a message box instead of
 * being thrown.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Security.AccessControl;
using Microsoft.Win32;

 

namespace InstallIIS
{
    /// <summary>
    /// Holds no fields, so nothing is cached between OS checks and each check queries WMI again.
    /// </summary>
    class Program
    {

        /// <summary>
        /// The branch order matters: the server tests run before IsWindows10, which uses the same
        /// 6.2 version number and differs only in product type.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
               // Must run before DISM, because enabling features needs elevation; when the process
               // is not elevated this call does not return, because it ends the process.
               CheckAdministrator();
               // A full path is used, so DISM is found without relying on PATH.
               String cmdPath = @"C:\Windows\System32\dism.exe";
               // Fallback when no OS branch matches: DISM only prints the feature list and changes
               // nothing.
               String cmd = "/online /get-features";

               // Example: version 6.2 with product type 3 takes this branch, while 6.2 with
               // product type 1 falls through to the IsWindows10 branch.
               if (IsWindowsServer2012() || IsWindowsServer2012R2())
               {

                    // All features go to one DISM call with repeated /FeatureName switches; each
                    // appended piece starts with a space so the names stay separated.
                    cmd = "/Online /Enable-Feature /FeatureName:IIS-WebServerRole /FeatureName:IIS-WebServer";
                    cmd += " /FeatureName:IIS-CommonHttpFeatures /FeatureName:IIS-Security /FeatureName:IIS-RequestFiltering /FeatureName:IIS-StaticContent";
                    cmd += " /FeatureName:IIS-DefaultDocument /FeatureName:IIS-DirectoryBrowsing /FeatureName:IIS-HttpErrors /FeatureName:IIS-HttpRedirect";
                    cmd += " /FeatureName:IIS-ApplicationDevelopment /FeatureName:IIS-NetFxExtensibility /FeatureName:IIS-NetFxExtensibility45";
                    cmd += " /FeatureName:IIS-ISAPIExtensions /FeatureName:IIS-ISAPIFilter /FeatureName:IIS-ASPNET45 /FeatureName:IIS-HealthAndDiagnostics";
                    cmd += " /FeatureName:IIS-HttpLogging /FeatureName:IIS-LoggingLibraries /FeatureName:IIS-RequestMonitor /FeatureName:IIS-BasicAuthentication";
                    cmd += " /FeatureName:IIS-WindowsAuthentication /FeatureName:IIS-DigestAuthentication /FeatureName:IIS-ClientCertificateMappingAuthentication";
                    cmd += " /FeatureName:IIS-IISCertificateMappingAuthentication /FeatureName:IIS-URLAuthorization /FeatureName:IIS-IPSecurity /FeatureName:IIS-Performance";
                    cmd += " /FeatureName:IIS-HttpCompressionStatic /FeatureName:IIS-HttpCompressionDynamic /FeatureName:IIS-WebServerManagementTools";
                    cmd += " /FeatureName:IIS-ManagementConsole /FeatureName:IIS-ManagementScriptingTools /FeatureName:WAS-WindowsActivationService /FeatureName:WAS-ProcessModel";
                    cmd += " /FeatureName:WAS-NetFxEnvironment /FeatureName:WAS-ConfigurationAPI /FeatureName:NetFx4Extended-ASPNET45 /FeatureName:MSMQ /FeatureName:MSMQ-Services";
                    cmd += " /FeatureName:MSMQ-Server /FeatureName:WCF-HTTP-Activation45 /FeatureName:WCF-Pipe-Activation45 /FeatureName:WCF-MSMQ-Activation45";
                    cmd += " /FeatureName:WCF-TCP-PortSharing45 /FeatureName:Application-Server /FeatureName:AS-NET-Framework /FeatureName:Application-Server-WebServer-Support";
                    cmd += " /FeatureName:Application-Server-TCP-Port-Sharing /FeatureName:Application-Server-WAS-Support /FeatureName:Application-Server-HTTP-Activation";
                    cmd += " /FeatureName:Application-Server-MSMQ-Activation /FeatureName:Application-Server-TCP-Activation /FeatureName:Application-Server-Pipe-Activation";
                    cmd += " /FeatureName:WCF-HTTP-Activation /FeatureName:NetFx3ServerFeatures /FeatureName:NetFx3 /FeatureName:WCF-TCP-Activation45 /FeatureName:WCF-NonHTTP-Activation";

               } else if( IsWindows7()) {
                    cmd = "/Online /Enable-Feature /FeatureName:IIS-WebServerRole /FeatureName:IIS-WebServer /FeatureName:IIS-CommonHttpFeatures /FeatureName:IIS-HttpErrors";
                    cmd += " /FeatureName:IIS-HttpRedirect /FeatureName:IIS-ApplicationDevelopment /FeatureName:IIS-Security /FeatureName:IIS-URLAuthorization";
                    cmd += " /FeatureName:IIS-RequestFiltering /FeatureName:IIS-NetFxExtensibility /FeatureName:IIS-HealthAndDiagnostics /FeatureName:IIS-HttpLogging";
                    cmd += " /FeatureName:IIS-LoggingLibraries /FeatureName:IIS-RequestMonitor /FeatureName:IIS-HttpTracing /FeatureName:IIS-IPSecurity /FeatureName:IIS-Performance";
                    cmd += " /FeatureName:IIS-HttpCompressionDynamic /FeatureName:IIS-WebServerManagementTools /FeatureName:IIS-ManagementScriptingTools";
                    cmd += " /FeatureName:IIS-IIS6ManagementCompatibility /FeatureName:IIS-Metabase /FeatureName:IIS-ISAPIExtensions /FeatureName:IIS-ISAPIFilter";
                    cmd += " /FeatureName:IIS-StaticContent /FeatureName:IIS-DefaultDocument /FeatureName:IIS-DirectoryBrowsing /FeatureName:IIS-WebDAV /FeatureName:IIS-ASPNET";
                    cmd += " /FeatureName:IIS-ASP /FeatureName:IIS-CGI /FeatureName:IIS-ServerSideIncludes /FeatureName:IIS-CustomLogging /FeatureName:IIS-BasicAuthentication";
                    cmd += " /FeatureName:IIS-HttpCompressionStatic /FeatureName:IIS-ManagementConsole /FeatureName:IIS-ManagementService /FeatureName:IIS-WMICompatibility";
                    cmd += " /FeatureName:IIS-LegacyScripts /FeatureName:IIS-LegacySnapIn /FeatureName:NetFx3 /FeatureName:WCF-HTTP-Activation /FeatureName:WCF-NonHTTP-Activation";
                    cmd += " /FeatureName:IIS-WindowsAuthentication /FeatureName:IIS-DigestAuthentication /FeatureName:IIS-ClientCertificateMappingAuthentication";
                    cmd += " /FeatureName:IIS-IISCertificateMappingAuthentication /FeatureName:IIS-ODBCLogging";
                    cmd += " /FeatureName:WAS-WindowsActivationService /FeatureName:WAS-ProcessModel /FeatureName:WAS-NetFxEnvironment /FeatureName:WAS-ConfigurationAPI";
               }else if( IsWindows10())
               {

                    // Identical to the Windows 7 list up to the WAS features; the lines after that
                    // add the .NET 4.5, WebSockets and WCF 4.5 features.
                    cmd = "/Online /Enable-Feature /FeatureName:IIS-WebServerRole /FeatureName:IIS-WebServer /FeatureName:IIS-CommonHttpFeatures /FeatureName:IIS-HttpErrors";
                    cmd += " /FeatureName:IIS-HttpRedirect /FeatureName:IIS-ApplicationDevelopment /FeatureName:IIS-Security /FeatureName:IIS-URLAuthorization";
                    cmd += " /FeatureName:IIS-RequestFiltering /FeatureName:IIS-NetFxExtensibility /FeatureName:IIS-HealthAndDiagnostics /FeatureName:IIS-HttpLogging";
                    cmd += " /FeatureName:IIS-LoggingLibraries /FeatureName:IIS-RequestMonitor /FeatureName:IIS-HttpTracing /FeatureName:IIS-IPSecurity /FeatureName:IIS-Performance";
                    cmd += " /FeatureName:IIS-HttpCompressionDynamic /FeatureName:IIS-WebServerManagementTools /FeatureName:IIS-ManagementScriptingTools";
                    cmd += " /FeatureName:IIS-IIS6ManagementCompatibility /FeatureName:IIS-Metabase /FeatureName:IIS-ISAPIExtensions /FeatureName:IIS-ISAPIFilter";
                    cmd += " /FeatureName:IIS-StaticContent /FeatureName:IIS-DefaultDocument /FeatureName:IIS-DirectoryBrowsing /FeatureName:IIS-WebDAV /FeatureName:IIS-ASPNET";
                    cmd += " /FeatureName:IIS-ASP /FeatureName:IIS-CGI /FeatureName:IIS-ServerSideIncludes /FeatureName:IIS-CustomLogging /FeatureName:IIS-BasicAuthentication";
                    cmd += " /FeatureName:IIS-HttpCompressionStatic /FeatureName:IIS-ManagementConsole /FeatureName:IIS-ManagementService /FeatureName:IIS-WMICompatibility";
                    cmd += " /FeatureName:IIS-LegacyScripts /FeatureName:IIS-LegacySnapIn /FeatureName:NetFx3 /FeatureName:WCF-HTTP-Activation /FeatureName:WCF-NonHTTP-Activation";
                    cmd += " /FeatureName:IIS-WindowsAuthentication /FeatureName:IIS-DigestAuthentication /FeatureName:IIS-ClientCertificateMappingAuthentication";
                    cmd += " /FeatureName:IIS-IISCertificateMappingAuthentication /FeatureName:IIS-ODBCLogging";
                    cmd += " /FeatureName:WAS-WindowsActivationService /FeatureName:WAS-ProcessModel /FeatureName:WAS-NetFxEnvironment /FeatureName:WAS-ConfigurationAPI";

                    cmd += " /FeatureName:IIS-HostableWebCore /FeatureName:IIS-ASPNET45 /FeatureName:IIS-NetFxExtensibility45 /FeatureName:IIS-WebSockets";
                    cmd += " /FeatureName:IIS-ApplicationInit /FeatureName:IIS-CertProvider /FeatureName:NetFx4-AdvSrvs /FeatureName:NetFx4Extended-ASPNET45";
                    cmd += " /FeatureName:WCF-Services45 /FeatureName:WCF-HTTP-Activation45 /FeatureName:WCF-TCP-Activation45 /FeatureName:WCF-Pipe-Activation45";
                    cmd += " /FeatureName:WCF-TCP-PortSharing45";
               }
               

               // Started from this already elevated process, so DISM runs with the same
               // administrator token.
               Process p = Process.Start(cmdPath, cmd);
               // Blocks until DISM finishes, which keeps the process alive for the whole feature
               // install.
               p.WaitForExit();
               // Releases the process handle only; DISM has already exited at this point.
               p.Close();
            }
           catch (Exception error)
            {
               // Catches failures from the WMI queries, the casts, and Process.Start, for example
               // when dism.exe cannot be started.
               MessageBox.Show("Error message:" + error.Message);
            }
        }

       /// <summary>
       /// Returns normally only when the current token is in the Administrators role; otherwise it
       /// starts an elevated copy of this program and ends the current process.
       /// </summary>
       private static void CheckAdministrator(){

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Under UAC, an administrator account running without elevation is reported as not in
            // the role, so that case also leads to the relaunch.
            bool administrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!administrator){
                    // CodeBase gives the location of the running assembly, so the same program is
                    // started again.
                    ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
                    // The runas verb is only honoured through the shell, which is why shell
                    // execute is switched on.
                    startInfo.UseShellExecute = true;
                    startInfo.Verb = "runas"; //the runas verb relaunches the process with administrator rights
                try
                    {
                        // If the user declines the UAC prompt, Process.Start throws; the empty
                        // catch swallows that, and the program still exits below.
                        Process.Start(startInfo);
                    }
                    catch (Exception)
                    {

                    }
                    // Exit code 0 is used whether or not the relaunch succeeded, so only the
                    // elevated copy, if any, goes on to run DISM.
                    Environment.Exit(0);//close old process
              }
       }


        /// <summary>
        /// True only for version 6.2 together with WMI product type 3, the server value;
        /// workstations report 1 and domain controllers 2.
        /// </summary>
        private static bool IsWindowsServer2012()
        {
            uint productType = 0U;
            // Win32_OperatingSystem normally returns a single instance; the loop keeps the last
            // value read, and an empty result leaves productType at 0, giving false.
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    // The boxed WMI value is unboxed straight to uint; any other stored type would
                    // throw an InvalidCastException, which the catch in Main reports.
                    productType = (uint) mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2) && productType == 3U)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as IsWindowsServer2012, but for version 6.3.
        /// </summary>
        private static bool IsWindowsServer2012R2()
        {
            uint productType = 0U;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    productType = (uint)mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 3) && productType == 3U)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as IsWindowsServer2012, but for version 6.0.
        /// </summary>
        private static bool IsWindowsServer2008()
        {
            uint productType = 0U;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    productType = (uint) mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0) && productType == 3U)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Matches version 6.1 with product type 3; IsWindows7 matches the same version with type
        /// 1.
        /// </summary>
        private static bool IsWindowsServer2008R2()
        {
            uint productType = 0U;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    productType = (uint) mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) && productType == 3U)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for version 6.1 with product type 1; a server on 6.1 reports 3 and is rejected.
        /// </summary>
        private static bool IsWindows7()
        {
            uint productType = 0U;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    productType = (uint)mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) && productType == 1U)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for version 6.2 with product type 1. The version is the same one that
        /// IsWindowsServer2012 tests, so only the product type separates the two.
        /// </summary>
        private static bool IsWindows10()
        {
            uint productType = 0U;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject mo in query.Get())
                {
                    productType = (uint)mo.GetPropertyValue("ProductType");
                }
            }
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2) && productType == 1U)
            {
                return true;
            }
            return false;
        }
    }
}
