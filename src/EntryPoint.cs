/*
 * Starts the program: unless the registry log level is "1", it first requires every DLL under the
 * executable's folder to carry a trusted signature status, then reads the startup mode from the
 * command line. Only the background, click and foreground modes go on, and only when no other
 * process runs the same executable; then a WPF App is run with that mode. Any exception in this
 * path is logged and the process ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evritra.CertificateValidation;
using Microsoft.Win32;

namespace FendeNo
{
    public class EntryPoint
    {
        private static readonly string ClassName = "EntryPoint";
        private static readonly string ParentSubkeyPath = @"Software\Evritra";
        private static readonly string Subkey = "AIScreenshotAddin";
        private static readonly string SubkeyPath = ParentSubkeyPath + "\\" + Subkey;

        private static string GetAssemblyDirectory()
        {
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Logger.Debug("GetAssemblyDirectory", " dll is in directory: " + assemblyPath);
            return assemblyPath;
        }

        /// <summary>
        /// Reads a value from the program's key in the 64-bit view of the local machine hive,
        /// looking up the upper-cased value name; a missing key, a missing value or an error all
        /// give an empty string.
        /// </summary>
        private static string ReadRegItem(string valueName)
        {
            var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var subKey = rootKey.OpenSubKey(SubkeyPath);
            if (subKey == null)
            {
                Logger.Debug("ReadRegItem", "， invoked, valueName: " + valueName + ", sub key not found");
                return "";
            }

            try
            {
                if (subKey.GetValue(valueName.ToUpper()) == null)
                {
                    Logger.Debug("ReadRegItem", ", invoked, valueName: " + valueName + ", value name not found");
                    return "";
                }

                return subKey.GetValue(valueName.ToUpper()).ToString();
            }
            catch (Exception exception)
            {
                Logger.Exception("ReadRegItem", exception);
                return "";
            }
        }

        [STAThread()]
        public static void Main(string[] args)
        {
            // Log level "1" skips the signature check entirely; any other value, a missing one
            // included, enforces it.
            string logLevel = ReadRegItem("LogLevel");
            if (logLevel != "1")
            {
                HashSet<TrustStatus> valid = new HashSet<TrustStatus>
                {
                    TrustStatus.Trusted,
                    TrustStatus.LegacyTrusted
                };

                Logger.Debug(ClassName, "Main===================================================");
                TrustStatus status = TrustStatus.UnTrusted;
                // Searches all subfolders and matches the extension case-insensitively; the first
                // DLL whose status is neither Trusted nor LegacyTrusted ends Main before any
                // window opens.
                foreach (var file in Directory.EnumerateFiles(GetAssemblyDirectory(), "*", SearchOption.AllDirectories).
                    Where(s => s.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
                {
                    status = FileValidator.GetTrustStatus(file);
                    if (!valid.Contains(status))
                    {
                        return;
                    }
                }
            }

            try
            {
                string startupMode = GetCommandLineArgs();

                // Any other mode, such as "-unknown" from extra arguments, is only logged.
                if (startupMode == "-background" || startupMode == "-click" || startupMode == "-foreground")
                {
                    var instanceResult = GetRunningInstance();
                    bool lookupSucceeded = instanceResult.Item1;
                    System.Diagnostics.Process currentInstance = instanceResult.Item2;

                    // A failed lookup also exits, so the app doesn't start when it can't tell
                    // whether another copy is running.
                    if (!lookupSucceeded)
                    {
                        return;
                    }

                    if (currentInstance == null)
                    {
                        // OnExplicitShutdown keeps the process running after its windows close,
                        // until Shutdown is called.
                        var app = new App(startupMode) { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
                        app.Run();
                    }
                    else
                    {
                        Logger.Debug(ClassName, "Existing instance is running, exit me");
                    }
                }
                else
                {
                    Logger.Debug(ClassName, "Not handle arg: " + startupMode);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(ClassName, e);
            }
        }

        /// <summary>
        /// Returns (true, process) for another process with the same name and the same executable
        /// path, (true, null) when none is found, and (false, null) if inspecting the processes
        /// throws.
        /// </summary>
        public static (bool, System.Diagnostics.Process) GetRunningInstance()
        {
            try
            {
                var current = System.Diagnostics.Process.GetCurrentProcess();
                var processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);

                foreach (var process in processes)
                {
                    // Reading MainModule can throw for a process this one may not inspect, which
                    // ends the whole scan as failed.
                    if ((process.Id != current.Id) && (process.MainModule.FileName == current.MainModule.FileName))
                    {
                        return (true, process);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(ClassName, e);
                return (false, null);
            }

            return (true, null);
        }

        /// <summary>
        /// Maps the argument count to a mode: "app.exe" alone gives "-click", "app.exe -background"
        /// gives "-background", and two or more arguments give "-unknown".
        /// </summary>
        public static string GetCommandLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the executable path
            switch (args.Length)
            {
                case 1: // when invoked by double click
                    return "-click";
                case 2: // the arg takes effect
                    return args[1];
                default:
                    return "-unknown";
            }
        }
    }
}
