/*
 * Checks that Install, with the desktop and programs shortcuts turned on, writes both .lnk files
 * pointing at the installed program. The test builds a temporary install tree with an empty
 * executable file and redirects the desktop through XDG_DESKTOP_DIR. It then runs Install with
 * context parameters and parses each link back with a small MS-SHLLINK reader. In finally it
 * restores the variable and removes both folders.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Text;
using WinUI;
using Xunit;

namespace Logic.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallWritesDesktopAndProgramsShortcutsToTheProgram()
        {
            string _Root = Path.Combine(Path.GetTempPath(), "inst_" + Guid.NewGuid().ToString("N"));
            string _Product = "TorsaNexTest_" + Guid.NewGuid().ToString("N");
            // The expected target is PF, then MN, then PN, then TorsaNex.exe, matching the
            // parameters set below.
            string _ExePath = Path.Combine(_Root, "pf", _Product, "TorsaNex", "TorsaNex.exe");
            string _Desktop = Path.Combine(_Root, "Desktop");
            // Mono takes the desktop folder from XDG_DESKTOP_DIR; its programs folder is empty, so
            // that shortcut goes to <Product> under the current folder.
            string _ProgramsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), _Product);
            string _OldDesktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Directory.CreateDirectory(Path.GetDirectoryName(_ExePath));
            File.WriteAllText(_ExePath, string.Empty);
            // The old value is saved first, so finally can put it back even when it was unset,
            // since setting null removes the variable.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _Desktop);
            try
            {
                InstallerOptions _Installer = new InstallerOptions();
                _Installer.Context = new InstallContext();
                _Installer.Context.Parameters["DI"] = "1";
                _Installer.Context.Parameters["PI"] = "1";
                _Installer.Context.Parameters["LA"] = "0";
                _Installer.Context.Parameters["PF"] = Path.Combine(_Root, "pf");
                _Installer.Context.Parameters["MN"] = _Product;
                _Installer.Context.Parameters["PN"] = "TorsaNex";
                _Installer.Install(new Hashtable());

                foreach (string _Shortcut in new[] { Path.Combine(_Desktop, "TorsaNex.lnk"), Path.Combine(_ProgramsDir, "TorsaNex.lnk") })
                {
                    string[] _Link = ReadLink(_Shortcut);
                    Assert.Equal(_ExePath, _Link[0]);
                    // StringData is checked as name, working folder and icon location: the product
                    // name, the program's folder and the program itself.
                    Assert.Equal(new[] { "TorsaNex", Path.GetDirectoryName(_ExePath), _ExePath }, new[] { _Link[1], _Link[2], _Link[3] });
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _OldDesktop);
                Directory.Delete(_Root, true);
                // The programs folder lies outside _Root, so it is removed on its own, and only if
                // Install created it.
                if (Directory.Exists(_ProgramsDir))
                {
                    Directory.Delete(_ProgramsDir, true);
                }
            }
        }

        /// <summary>
        /// Reads a .lnk back (MS-SHLLINK): LinkInfo's LocalBasePath, then the name, working
        /// folder and icon location of StringData.
        /// </summary>
        private static string[] ReadLink(string _Path)
        {
            byte[] _Bytes = File.ReadAllBytes(_Path);
            Assert.Equal(0x4C, BitConverter.ToInt32(_Bytes, 0));
            // LinkFlags sit at 0x14 in the header; the loop below reads only the StringData
            // entries whose flag bits are set.
            int _Flags = BitConverter.ToInt32(_Bytes, 0x14);
            int _Position = 0x4C;
            // When a LinkTargetIDList is present, its 2-byte size field is skipped along with the
            // list.
            if ((_Flags & 0x01) != 0)
            {
                _Position += 2 + BitConverter.ToUInt16(_Bytes, _Position);
            }
            Assert.True((_Flags & 0x02) != 0);
            // LocalBasePathOffset sits 0x10 into LinkInfo and counts from LinkInfo's start; the
            // path runs to the first zero byte after it.
            int _BasePath = _Position + BitConverter.ToInt32(_Bytes, _Position + 0x10);
            string _Target = Encoding.UTF8.GetString(_Bytes, _BasePath, Array.IndexOf(_Bytes, (byte)0, _BasePath) - _BasePath);
            _Position += BitConverter.ToInt32(_Bytes, _Position);

            string[] _Strings = new string[5];
            for (int i = 0; i < 5; i++)
            {
                // Bits 0x04 to 0x40 flag, in order, name, relative path, working folder, arguments
                // and icon location; absent entries stay null.
                if ((_Flags & (0x04 << i)) != 0)
                {
                    // Each entry is a character count followed by that many UTF-16 characters, so
                    // 5 characters take 12 bytes including the count.
                    int _Length = BitConverter.ToUInt16(_Bytes, _Position);
                    _Strings[i] = Encoding.Unicode.GetString(_Bytes, _Position + 2, _Length * 2);
                    _Position += 2 + _Length * 2;
                }
            }
            return new[] { _Target, _Strings[0], _Strings[2], _Strings[4] };
        }
    }
}
