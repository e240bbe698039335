// Stand-in for ShellLink, the Windows COM wrapper (IShellLink/IPersistFile) that InstallerOptions
// writes its shortcuts with: that wrapper needs the Windows shell, which Mono on Linux does not
// have. This replacement writes the .lnk file itself in the Shell Link binary format (MS-SHLLINK):
// the header, a LinkInfo holding the target path, StringData with the description, working folder
// and icon, and the terminal block.
using System;
using System.IO;
using System.Text;

namespace WinUI
{
    public class ShellLink : IDisposable
    {
        public string Description { get; set; }
        public string IconPath { get; set; }
        public int IconIndex { get; set; }
        public string Target { get; set; }
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Writes the shortcut to _Path.
        /// </summary>
        public void Save(string _Path)
        {
            FileInfo _Target = new FileInfo(Target);

            using (BinaryWriter _Writer = new BinaryWriter(File.Create(_Path)))
            {
                // ShellLinkHeader: size, CLSID, flags HasLinkInfo | HasName | HasWorkingDir |
                // HasIconLocation | IsUnicode, the target's attributes, times and size, icon
                // index, SW_SHOWNORMAL, no hot key, reserved.
                _Writer.Write(0x4C);
                _Writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                _Writer.Write(0x02 | 0x04 | 0x10 | 0x40 | 0x80);
                _Writer.Write(_Target.Exists ? (int)_Target.Attributes : 0);
                _Writer.Write(_Target.Exists ? _Target.CreationTimeUtc.ToFileTimeUtc() : 0L);
                _Writer.Write(_Target.Exists ? _Target.LastAccessTimeUtc.ToFileTimeUtc() : 0L);
                _Writer.Write(_Target.Exists ? _Target.LastWriteTimeUtc.ToFileTimeUtc() : 0L);
                _Writer.Write(_Target.Exists ? (int)_Target.Length : 0);
                _Writer.Write(IconIndex);
                _Writer.Write(1);
                _Writer.Write((short)0);
                _Writer.Write((short)0);
                _Writer.Write(0L);

                // LinkInfo: a 0x24 byte header, a VolumeID (fixed drive, empty label), the target
                // as LocalBasePath in ANSI and in Unicode, each with an empty CommonPathSuffix.
                byte[] _Ansi = Encoding.Default.GetBytes(Target + "\0");
                byte[] _Unicode = Encoding.Unicode.GetBytes(Target + "\0");
                int _VolumeIDOffset = 0x24;
                int _LocalBasePathOffset = _VolumeIDOffset + 0x11;
                int _CommonPathSuffixOffset = _LocalBasePathOffset + _Ansi.Length;
                int _LocalBasePathOffsetUnicode = _CommonPathSuffixOffset + 1;
                int _CommonPathSuffixOffsetUnicode = _LocalBasePathOffsetUnicode + _Unicode.Length;
                _Writer.Write(_CommonPathSuffixOffsetUnicode + 2);
                _Writer.Write(0x24);
                _Writer.Write(1);
                _Writer.Write(_VolumeIDOffset);
                _Writer.Write(_LocalBasePathOffset);
                _Writer.Write(0);
                _Writer.Write(_CommonPathSuffixOffset);
                _Writer.Write(_LocalBasePathOffsetUnicode);
                _Writer.Write(_CommonPathSuffixOffsetUnicode);
                _Writer.Write(0x11);
                _Writer.Write(3);
                _Writer.Write(0);
                _Writer.Write(0x10);
                _Writer.Write((byte)0);
                _Writer.Write(_Ansi);
                _Writer.Write((byte)0);
                _Writer.Write(_Unicode);
                _Writer.Write((short)0);

                // StringData in the order the format gives: name, working folder, icon location.
                foreach (string _Text in new string[] { Description, WorkingDirectory, IconPath })
                {
                    _Writer.Write((short)(_Text ?? string.Empty).Length);
                    _Writer.Write(Encoding.Unicode.GetBytes(_Text ?? string.Empty));
                }

                // TerminalBlock
                _Writer.Write(0);
            }
        }

        public void Dispose()
        {
        }
    }
}
