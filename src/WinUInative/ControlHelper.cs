using System;
using System.Linq;

namespace WinUInative
{
    /// <summary>
    /// Static helpers for platform detection, application and per-user folders, and deferred work
    /// on the UI thread.
    /// </summary>
    public class ControlHelper
    {
        // Platform enumeration
        public enum Platform { Windows, Linux, Mac }
        /// <summary>
        /// Filled on the first GetPlatform call and reused afterwards; the detection can touch the
        /// file system, so later calls skip it.
        /// </summary>
        private static Platform? _PlatformCache = null;

        #region Environment Control Methods

        /// <summary>
        /// Returns the Current detected operating platform
        /// </summary>
        /// <returns></returns>
        public static Platform GetPlatform()
        {
            // Return Cache if there
            if (_PlatformCache != null)
            {
                // The cache never resets, so a platform detected once holds for the life of the
                // process.
                return (Platform)_PlatformCache;
            }

            // Set the default
            Platform Result = Platform.Windows;

            // Detect the current platform
            switch (Environment.OSVersion.Platform)
            {
                // Unix is treated as Mac only when all four root folders exist; if any one is
                // missing the result is Linux.
                case PlatformID.Unix:
                    // Well, there are chances MacOSX is reported as Unix instead of MacOSX.
                    // Instead of platform check, we'll do a feature checks (Mac specific root folders)
                    if (System.IO.Directory.Exists("/Applications")
                    && System.IO.Directory.Exists("/System")
                    && System.IO.Directory.Exists("/Users")
                    && System.IO.Directory.Exists("/Volumes"))
                        Result = Platform.Mac;
                    else
                        Result = Platform.Linux;
                    break;
                // Any other PlatformID, including every Windows variant, keeps the Windows
                // default.
                case PlatformID.MacOSX:
                    Result = Platform.Mac;
                    break;
            }

            // Cache results for future use
            _PlatformCache = Result;


            // Return the detected platform
            return Result;
        }

        /// <summary>
        /// Returns the calling Applications installed directory path
        /// </summary>
        public static string ApplicationDirectory
        {
            get
            {
                // The program's own folder: run as `dotnet TorsaNex.dll` the process's main module is dotnet itself.
                return System.AppContext.BaseDirectory;
            }
        }


        /// <summary>
        /// Returns a per user writable, program folder under the users local app folder specific for application data
        /// </summary>
        public static string UserDirectory
        {
            get
            {
                // The folder name comes from the assembly holding frmMain. The path is only built
                // here; nothing creates the directory.
                return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), typeof(frmMain).Assembly.GetName().Name);
            }
        }

        #endregion

        #region Thread Helpers
        /// <summary>
        /// Will delay process with out locking the UI up and run method
        /// </summary>
        /// <param name="Delay">How long to wait, in milliseconds</param>
        public static void RunCodeWithDelay(int Delay, Action Method)
        {
            // Create thread to handle
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // The outer catch stops a failing Sleep or Invoke from ending the process on this
                // background thread.
                try
                {
                    // Wait until timeout is done
                    System.Threading.Thread.Sleep(Delay);

                    // call back to UI to run the code
                    try
                    {
                        // fastest way to see if the form is still valid from a thread
                        Eto.Forms.Application.Instance.Invoke(new Action(() =>
                        {
                            // Runs on the UI thread through Invoke; when the application is
                            // already closing, the inner catch swallows the failure.
                            Method();
                        }));
                    }
                    catch (Exception) { }
                }
                catch (Exception) { }
            }));

            // Start thread
            t.Start();
        }
        #endregion

    }
}
