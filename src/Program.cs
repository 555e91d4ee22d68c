/*
 * Application entry point that enforces a single running instance, routes console, debug, trace
 * and unhandled-exception output into NLog, records system details, offers settings recovery after
 * a crash, checks the license and then starts the WPF App behind a splash screen. A registry crash
 * flag links one run to the next: FatalExceptionHandler sets it before killing the process, and
 * the next start reads it to restore or clear the per-user config, using the backup that
 * BackupConfig writes on each clean start. Flush drains every output channel and runs both on exit
 * and before a crash report.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using WELNEVEL.NAVIS.BugReporter;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.Properties;
using WELNEVEL.NAVIS.SplashScreen;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using NLog;
using NLog.Config;
using NLog.Targets;
using WELNEVEL.SystemEx.Localization;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Security;

namespace WELNEVEL.NAVIS
{
    public class Navis
    {
        #region fields

        public const string SPLASH_SCREEN_IMAGESRC = "/;component/icons/navis2011_calrorex_ng.jpg";
        public const bool SPLASH_SCREEN_SHOW_PRODUCT_NAME = false;

        /// <summary>
        /// Stays null until LoggerInitialization has run, so any code reached before that point
        /// cannot rely on it.
        /// </summary>
        private static Logger logger = null;
        private static TextWriterTraceListener debugerListener = null;
        public static string PRODUCT_NAME;

        #endregion

        #region methods

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                try
                {
                    PRODUCT_NAME = TH.Localise("title_long");
                    // Counts every process with this executable's name, the current one included,
                    // so a count above one means an earlier instance is running.
                    if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                    {
                        MessageBox.Show("Application is already running, please terminate the previous instance first.");
                        return;
                    }

                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                    // Makes NLog throw on its own errors instead of swallowing them, so a broken
                    // logging setup surfaces as an exception here.
                    LogManager.ThrowExceptions = true;
                    LoggerInitialization();
                    logger = LogManager.GetCurrentClassLogger();

                    // From here on, Console output and error text become log entries under the
                    // loggers named stdout and stderr.
                    Console.SetOut(new LoggerWriter("stdout"));
                    Console.SetError(new LoggerWriter("stderr"));

                    // One listener serves both Debug and Trace, writing through a LoggerWriter
                    // named debug; Flush drains it later.
                    debugerListener = new TextWriterTraceListener(new LoggerWriter("debug"));
                    Debug.Listeners.Add(debugerListener);
                    Trace.Listeners.Add(debugerListener);

                    WriteSystemInfo();

                    // The backup is refreshed only after a clean previous run, so after a crash
                    // the copy from the last clean start is still there for HandlePreviousCrash to
                    // restore.
                    if (CheckPreviousCrash())
                    {
                        logger.Fatal("Previous crash detected.");
                        HandlePreviousCrash();
                    }
                    else
                    {
                        BackupConfig();
                    }

                    // The splash stays up through licensing and main-window construction and is
                    // closed just before the message loop starts; the progress values are
                    // fractions, 0 here, then 0.15 and 0.80.
                    Splasher.ShowSplash(new NavisSplashScreen { ProductName = PRODUCT_NAME, ShowProductName=SPLASH_SCREEN_SHOW_PRODUCT_NAME, ImageSource=SPLASH_SCREEN_IMAGESRC });
                    SplashScreenMessageListener.Instance.ReceiveMessage("Loading application");
                    SplashScreenMessageListener.Instance.ReceiveProgress(0);

                    #region License manager

                    string mapApplicationFeatureName = "Navis 2012";

                    LicenseManager mlm = LicenseManager.Instance;
                    // When the feature is not licensed, the code forces one refresh and then shows
                    // the license dialog repeatedly until the feature is licensed or the user
                    // gives up.
                    if (mlm.IsFeatureLicensed(mapApplicationFeatureName) == false)
                    {
                        // try refresh license
                        mlm.RefreshLicense(true);

                        // try license manager if refresh license code from central strore fails
                        while (mlm.IsFeatureLicensed(mapApplicationFeatureName) == false)
                        {
                            // With no stored code, as on a first run, the dialog opens without the
                            // error box.
                            if (string.IsNullOrEmpty(mlm.LicenseCode) == false)
                            {
                                MessageBox.Show(string.Format("No valid license: '{0}'", mapApplicationFeatureName), "License error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            Window dialog = new LicenseManagerWindow();

                            bool? dr = dialog.ShowDialog();

                            // Closing the dialog without OK while still unlicensed exits Main, and
                            // the finally block still flushes. An accepted code that lacks the
                            // feature loops back to the dialog, and a feature already licensed
                            // through Acquire lets startup continue even after Cancel.
                            if (dr != true && mlm.IsFeatureLicensed(mapApplicationFeatureName) == false)
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        // NeedRefreshLicense returns the days until an online refresh is due: 0
                        // forces a refresh now, and any value under 30 other than -1 only offers
                        // one.
                        int days = mlm.NeedRefreshLicense();
                        if (days == 0)
                        {
                            MessageBoxResult mbr = MessageBox.Show("You need refresh the license online, do you want refresh it now?", "Licence refresh", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (mbr == MessageBoxResult.Yes)
                            {
                                LicenseManagerResponse response = mlm.RefreshLicense(true);
                                // Declining or a failed refresh ends startup; a null response gets
                                // an error box, while a response carrying an Error exits without
                                // one here.
                                if (response == null || response.Error != null)
                                {
                                    if (response == null)
                                        MessageBox.Show("Can not refresh license.", "Licence refresh", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        else if (days < 30 && days != -1)
                        {
                            // For example, days = 12 asks whether to refresh with 12 days left and
                            // continues whatever the answer; days = 45 skips the prompt.
                            MessageBoxResult mbr = MessageBox.Show(string.Concat("You have ", days, " days to online refresh license, do you want refresh it now?"), "Licence refresh", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (mbr == MessageBoxResult.Yes)
                            {
                                mlm.RefreshLicense(true);
                            }
                        }
                    }

                    #endregion

                    // Constructing App sets Application.Current, so the dispatcher handler can
                    // only be attached after this line and before any UI work runs on the
                    // dispatcher.
                    var app = new App();
                    Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                    app.InitializeComponent();

                    SplashScreenMessageListener.Instance.ReceiveMessage("Loading plugins");
                    SplashScreenMessageListener.Instance.ReceiveProgress(0.15);

                    var mainWindow = new MainWindow();
                    app.MainWindow = mainWindow;

                    SplashScreenMessageListener.Instance.ReceiveMessage("Initialize visual components");
                    SplashScreenMessageListener.Instance.ReceiveProgress(0.80);

                    Splasher.CloseSplash();

                    mainWindow.Title = TH.Localise("title_long");
                    // Blocks until the application shuts down, for example after a license
                    // release; the finally block then flushes the logs.
                    app.Run(mainWindow);
                }
                finally
                {
                    Flush();
                }
            }
            catch (Exception exc)
            {
                // Startup failures, including the wrapped logger initialization error, end up here
                // and the fatal handler then kills the process.
                FatalExceptionHandler("Main Exception", exc);
            }

            // Reached on a normal exit; FatalExceptionHandler kills the process. An early return
            // before LoggerInitialization leaves the logger null.
            if (logger != null) logger.Info("Application has been terminated.");
        }

        /// <summary>
        /// Resolves the machine account name to a SecurityIdentifier and returns its string form;
        /// any lookup failure is logged and yields an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Security.Principal.NTAccount.#ctor(System.String)")]
        private static string GetFingerPrintMachineSid()
        {
            try
            {
                NTAccount f = new NTAccount(Environment.MachineName + "\\\\");
                SecurityIdentifier s = f.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                return s.ToString();
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetFingerPrintMachineSid", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Queries WMI Win32_Processor and returns the ProcessorId of the first instance only; no
        /// instances, a null property value or a WMI error all end in an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Management.ManagementClass.#ctor(System.String)")]
        private static string GetFingerPrintProcessorId()
        {
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                    using (ManagementObjectCollection moc =  mc.GetInstances()) 
                
                        foreach (ManagementObject mo in moc)
                        {
                            return mo.Properties["ProcessorId"].Value.ToString();
                        }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetFingerPrintProcessorId", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes hardware, OS, process memory, assembly and user-role details at Fatal level, so
        /// they are logged even when lower levels are filtered out, then flushes so they are on
        /// disk before the UI starts.
        /// </summary>
        private static void WriteSystemInfo()
        {
            logger.Fatal("HW[ProcessorID]: " + GetFingerPrintProcessorId());
            logger.Fatal("HW[MachineSid]: " + GetFingerPrintMachineSid());
            logger.Fatal("OS[Version]: " + Environment.OSVersion.VersionString);
            logger.Fatal("OS[Platform]: " + Environment.OSVersion.Platform);
            logger.Fatal("OS[x64]: " + Environment.Is64BitOperatingSystem);
            logger.Fatal("OS[Monitor size]: " + System.Windows.Forms.SystemInformation.PrimaryMonitorSize);
            using (Process process = Process.GetCurrentProcess())
            {
                logger.Fatal("Process[x64]: " + Environment.Is64BitProcess);
                logger.Fatal("Process[Working set]: " + process.WorkingSet64);
                logger.Fatal("Process[Min working set]: " + process.MinWorkingSet);
                logger.Fatal("Process[Max working set]: " + process.MaxWorkingSet);
                logger.Fatal("Process[Peak working set]: " + process.PeakWorkingSet64);
                logger.Fatal("Process[Private memory]: " + process.PrivateMemorySize64);
                logger.Fatal("Process[Paged memory]: " + process.PagedSystemMemorySize64);
                logger.Fatal("Process[Nonpaged memory]: " + process.NonpagedSystemMemorySize64);
                logger.Fatal("Process[Virtual memory]: " + process.VirtualMemorySize64);
            }
            logger.Fatal("Assembly[CodeBase]: " + Assembly.GetExecutingAssembly().GetName().CodeBase);
            logger.Fatal("Assembly[Version]: " + Assembly.GetExecutingAssembly().GetName().Version);
            logger.Fatal("Assembly[Processor Architecture]: " + Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture);
            logger.Fatal("User[Admistrator role]: " + (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)));
            LogManager.Flush();
        }

        private static System.Configuration.Configuration GetConfig()
        {
            // PerUserRoamingAndLocal opens the per-user local config file that holds user-scoped
            // settings; its FilePath is the file that gets backed up, restored or deleted.
            return System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
        }

        private static void BackupConfig()
        {
            System.Configuration.Configuration conf = GetConfig();
            // The backup sits next to the config with an extra ".b" suffix, and
            // ConfigurationSaveMode.Full writes every property, not only the changed ones.
            string destination = conf.FilePath + ".b";
            logger.Info("BackupConfig to " + destination);
            conf.SaveAs(destination, System.Configuration.ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Yes restores the ".b" backup if one exists; No leads to a second prompt that can delete
        /// the config so that user settings fall back to their defaults.
        /// </summary>
        private static void HandlePreviousCrash()
        {
            System.Configuration.Configuration conf = GetConfig();
            string source = conf.FilePath;

            MessageBoxResult res = MessageBox.Show("Previous crash detected.\r\nWould you like to restore previous user settings ?", "Crash recovery", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (res == MessageBoxResult.Yes)
            {
                if (File.Exists(source + ".b"))
                {
                    try
                    {
                        // The file is deleted first because File.Copy without overwrite throws
                        // when the destination exists; RefreshSection makes the next read of
                        // userSettings use the replaced file.
                        File.Delete(source);
                        File.Copy(conf.FilePath + ".b", conf.FilePath);
                        System.Configuration.ConfigurationManager.RefreshSection("userSettings");
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException("restore config not succesful", ex);
                    }
                }
            }
            else if (res == MessageBoxResult.No)
            {
                res = MessageBox.Show("Would you like to clear user settings ?", "Crash recovery", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res == MessageBoxResult.Yes)
                {
                    try
                    {
                        File.Delete(source);
                        System.Configuration.ConfigurationManager.RefreshSection("userSettings");
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException("remove config not succesful", ex);
                    }
                }
            }
            // The flag is cleared whatever was chosen, even if the restore failed, so the prompt
            // appears only once per crash.
            SetPreviousCrash(false);
        }

        private static string GetCrashFlagRegistryPath()
        {
            // A 32-bit process on a 64-bit OS uses the Wow6432Node path, and every other
            // combination uses the plain path.
            if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
            {
                return @"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\T-Mapy\Navis";
            }
            else
            {
                return @"HKEY_CURRENT_USER\SOFTWARE\T-Mapy\Navis";
            }
        }

        private static bool CheckPreviousCrash()
        {
            object value = Registry.GetValue(GetCrashFlagRegistryPath(), "Crash", null);
            // Only the string "1" counts as a crash; a missing key or value gives null and means
            // no crash.
            return value != null && ((string)value).Equals("1");
        }

        private static void SetPreviousCrash(bool p)
        {
            string value = p ? "1" : "0";
            Registry.SetValue(GetCrashFlagRegistryPath(), "Crash", value);
        }

        /// <summary>
        /// Replaces the FileName and ArchiveFileName of every named file target with their text
        /// passed through EvaluateEnvironmentVariables, so the log paths are resolved before the
        /// first entry is written. A layout that is not a SimpleLayout, or a missing configuration,
        /// fails here and is rethrown wrapped to Main's outer catch.
        /// </summary>
        private static void LoggerInitialization()
        {
            try
            {
                NLog.Config.LoggingConfiguration config = LogManager.Configuration;
                
                foreach (var target in config.ConfiguredNamedTargets)
                {
                    if (target is FileTarget)
                    {
                        FileTarget ft = target as FileTarget;
                        if (ft.FileName != null)
                        {
                            ft.FileName = ((NLog.Layouts.SimpleLayout)ft.FileName).Text.EvaluateEnvironmentVariables();
                        }
                        if (ft.ArchiveFileName != null)
                        {
                            ft.ArchiveFileName = ((NLog.Layouts.SimpleLayout)ft.ArchiveFileName).Text.EvaluateEnvironmentVariables();
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                throw new Exception("Logger initialization failed.", exc);
            }
        }

        /// <summary>
        /// Last-resort handler that logs, flushes, sets the crash flag, then either breaks into an
        /// attached debugger or files a crash report, and finally kills the process. Each step is
        /// guarded so that one failure cannot stop the rest; the log call is wrapped because logger
        /// is still null when initialization itself failed.
        /// </summary>
        public static void FatalExceptionHandler(string name, object exception)
        {
            try
            {
                logger.Fatal("[{0}] => {1}", name, exception);
            }
            catch
            {
            }
            try
            {
                Flush();
            }
            catch
            {
            }
            // The flag is set before any reporting, so the next start offers settings recovery
            // even if the report step fails.
            SetPreviousCrash(true);
            if (Debugger.IsAttached)
            {
                MessageBox.Show(string.Format("Bug report is disabled because of attached debugger.\n\n{0}", exception), "Fatal error", MessageBoxButton.OK);
                Debugger.Break();
            }            
            else
            {
                // Each detail defaults to "?" and is replaced by the exception message if
                // gathering it fails, so the report is still sent with whatever could be
                // collected.
                string license = "?";
                string version = "?";
                string comments = "?";
                try
                {
                    version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
                }
                catch (Exception ex)
                {
                    version = ex.Message;
                }
                try
                {
                    comments = string.Format("{0} Platform:{1} x64:{2}", Environment.OSVersion.VersionString, Environment.OSVersion.Platform, Environment.Is64BitOperatingSystem);
                }
                catch (Exception ex)
                {
                    comments = ex.Message;
                }

                try
                {
                    LicenseManager lm = LicenseManager.Instance;
                    license = lm.LicenseCode;
                }
                catch (Exception ex)
                {
                    license = ex.Message;
                }

                try
                {
                    string rmuri = Settings.Default.RmUri;
                    string rmpid = Settings.Default.RmPid;
                    string rmreporterId = Settings.Default.RmCrashReporter;
                    string rmpsw = Settings.Default.RmPsw;
                    var rmparams = new RedmineRestParams(rmuri, rmpid, "Crash", rmreporterId, rmpsw,
                                                  string.Format("[{0}] {1}", Reporter.GetApplicationName(), name),
                                                  comments, version, license);
                    var cpathsA = new string[] { "$(APPLICATION_USERLOCAL_DIRECTORY)".EvaluateEnvironmentVariables() };
                    var cpathsR = new string[]{
                        Path.Combine("$(APPLICATION_USERLOCAL_DIRECTORY)".EvaluateEnvironmentVariables(), "Data"),
                        Path.Combine("$(APPLICATION_USERLOCAL_DIRECTORY)".EvaluateEnvironmentVariables(), "Tracks")
                    };
                    try
                    {
                        // If the crash report throws, the same parameters and paths are sent
                        // through BugReport instead.
                        Reporter.CrashReport(rmparams, exception, cpathsA, cpathsR, null);
                    }
                    catch
                    {
                        Reporter.BugReport(rmparams, exception, cpathsA, cpathsR, null);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Crash report execution failed.\n\n{0}", ex), "Fatal error", MessageBoxButton.OK);
                }
            }

            // Killing ends the process at once, so neither the dispatcher nor the rest of Main
            // runs after a fatal error.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Flushes stdout, stderr, the debug listener and NLog, each in its own try so that one
        /// failure cannot skip the rest; debugerListener is null if Main returned before creating
        /// it, and the catch absorbs that.
        /// </summary>
        private static void Flush()
        {
            try
            {
                Console.Out.Flush();
            }
            catch
            {
            }
            try
            {
                Console.Error.Flush();
            }
            catch
            {
            }
            try
            {
                debugerListener.Flush();
            }
            catch
            {
            }
            try
            {
                LogManager.Flush();
            }
            catch
            {
            }
        }

        private static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Passes null when the event arguments are null; the exception is not marked handled,
            // since FatalExceptionHandler kills the process anyway.
            FatalExceptionHandler("Dispatcher Unhandled Exception", e == null ? null : e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, which is why FatalExceptionHandler takes an
            // object rather than an Exception.
            FatalExceptionHandler("Unhandled Exception", e == null ? null : e.ExceptionObject);
        }

        #endregion
    }
}
