/*
 * Copies text to and reads text from the system clipboard, and tells Windows, Linux and macOS
 * apart. GetPlatform picks the route on each call. On Windows the WinForms Clipboard is used with
 * up to three tries. On Linux and macOS the xclip, pbcopy or pbpaste program is started, and the
 * text passes through its standard input or output. ShellStartInfo uses the same detection to open
 * a path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Logic
{
    /// <summary>
    /// Helper class for clipboard access and platform detection.
    /// </summary>
    public class ControlHelper
    {
        #region Helper methods
        //=====================================================================
        /// <summary>
        /// Protect the clipboard from intermittent access
        /// </summary>
        /// <param name="_Text"></param>
        public static void SendToClipboard(String _Text)
        {
            // Null or empty text leaves the clipboard untouched on every platform.
            if (!String.IsNullOrEmpty(_Text))
            {
                Platform Platform = GetPlatform();
                if (Platform == Platform.Windows)
                {
                    // A thrown exception counts as one failed try and loops again, while success
                    // breaks out; after three failures the text is dropped without an error.
                    Int32 Attempt = 0;
                    Int32 AttemptsMax = 3;

                    //on Windows
                    while (Attempt < AttemptsMax)
                    {
                        try
                        {
                            System.Windows.Forms.Clipboard.SetText(_Text);
                        }
                        catch (Exception)
                        {
                            Attempt++;
                            continue;
                        }
                        break;
                    }
                }
                else if (Platform == Platform.Linux)
                {
                    // xclip takes the text from its standard input into the CLIPBOARD selection;
                    // redirecting input requires UseShellExecute to be false.
                    System.Diagnostics.Process XsellCopy = new System.Diagnostics.Process
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = "xclip",
                            Arguments = "-selection clipboard",
                            UseShellExecute = false,
                            RedirectStandardOutput = false,
                            RedirectStandardInput = true
                        }
                    };

                    // An exception from starting the program, for example when it is not
                    // installed, is not caught here and reaches the caller.
                    XsellCopy.Start();
                    XsellCopy.StandardInput.Write(_Text);
                    // Closing standard input ends the text for the child, which otherwise keeps
                    // waiting for more, so WaitForExit would not return.
                    XsellCopy.StandardInput.Close();
                    XsellCopy.WaitForExit();
                    XsellCopy.Dispose();
                }
                else if (Platform == Platform.Mac)
                {
                    // Same pattern as the Linux branch, with pbcopy reading the text from standard
                    // input.
                    System.Diagnostics.Process XsellCopy = new System.Diagnostics.Process
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = "pbcopy",
                            Arguments = "-pboard general -Prefer txt",
                            UseShellExecute = false,
                            RedirectStandardOutput = false,
                            RedirectStandardInput = true
                        }
                    };

                    XsellCopy.Start();
                    XsellCopy.StandardInput.Write(_Text);
                    XsellCopy.StandardInput.Close();
                    XsellCopy.WaitForExit();
                    XsellCopy.Dispose();
                }
            }
        }

        //=====================================================================
        /// <summary>
        /// Read text from the clipboard, protected from intermittent access
        /// </summary>
        public static string GetFromClipBoard()
        {
            // Returned as it is when the clipboard holds no text or every read fails.
            string txt = string.Empty;

            Platform Platform = GetPlatform();
            if (Platform == Platform.Windows)
            {
                // All three passes run with no early exit, and exceptions are swallowed; each pass
                // that finds text overwrites txt, so the result is the last successful read.
                Int32 Attempt = 0;
                Int32 AttemptsMax = 3;

                //on Windows
                while (Attempt < AttemptsMax)
                {
                    try
                    {
                        if (Clipboard.ContainsText())
                        {
                            txt = Clipboard.GetText();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Attempt++;
                }
            }
            else if (Platform == Platform.Linux)
            {
                // The -o option makes xclip print the CLIPBOARD selection to standard output,
                // which is redirected to be read here.
                System.Diagnostics.Process XsellCopy = new System.Diagnostics.Process
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "xclip",
                        Arguments = "-selection clipboard -o",
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    }
                };

                XsellCopy.Start();
                // Reading the output to its end before WaitForExit keeps the child from blocking
                // on a full pipe while this process waits for it.
                txt = XsellCopy.StandardOutput.ReadToEnd();
                XsellCopy.WaitForExit();
                XsellCopy.Dispose();
            }
            else if (Platform == Platform.Mac)
            {
                // pbpaste writes the general pasteboard to standard output, which is read the same
                // way as on Linux.
                System.Diagnostics.Process XsellCopy = new System.Diagnostics.Process
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "pbpaste",
                        Arguments = "-pboard general",
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    }
                };

                XsellCopy.Start();
                txt = XsellCopy.StandardOutput.ReadToEnd();
                XsellCopy.WaitForExit();
                XsellCopy.Dispose();
            }

            return txt;
        }
        //=====================================================================
        /// <summary>
        /// Detect the current OS platform
        /// </summary>
        public static Platform GetPlatform()
        {
            // Windows is the fallback: any PlatformID other than Unix or MacOSX stays Windows.
            Platform Platform = Platform.Windows;
            PlatformID _Platform = System.Environment.OSVersion.Platform;

            if (_Platform != PlatformID.Unix)
            {
                if (_Platform == PlatformID.MacOSX)
                {
                    Platform = Platform.Mac;
                }
            }
            else
            {
                // macOS can report Unix, so a Unix system with all four of these top-level folders
                // counts as Mac; if any one is missing, it counts as Linux.
                if (Directory.Exists("/Applications") && Directory.Exists("/System") && Directory.Exists("/Users") && Directory.Exists("/Volumes"))
                {
                    Platform = Platform.Mac;
                }
                else
                {
                    Platform = Platform.Linux;
                }
            }
            return Platform;
        }
        /// <summary>
        /// For checking OS Platform
        /// </summary>
        public enum Platform
        {
            /// <summary>
            /// These are the values GetPlatform returns, and each clipboard branch tests one of
            /// them.
            /// </summary>
            Windows,
            Linux,
            Mac
        }
        /// <summary>
        /// Start information that opens a file, folder or address with the desktop's opener. Mono on
        /// Linux no longer hands a shell-execute start to xdg-open, so there xdg-open is started itself.
        /// </summary>
        public static ProcessStartInfo ShellStartInfo(String _Path)
        {
            // The quotes keep a path with spaces as one xdg-open argument, e.g. /tmp/a b.txt is
            // passed as "/tmp/a b.txt"; other platforms get a start info whose file name is the
            // path.
            return GetPlatform() == Platform.Linux ? new ProcessStartInfo("xdg-open", "\"" + _Path + "\"") : new ProcessStartInfo(_Path);
        }
        public static String ApplicationDirectory
        {
            // The program's own folder: under Mono the process's main module is mono itself.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
        #endregion
    }//end class ControlHelper
}
