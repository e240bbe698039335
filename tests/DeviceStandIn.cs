// Test helper (linked into both test projects): starts the instrument stand-in (stubs/device,
// device.sh) in a folder of its own under the temp folder, gives the full path of its COM1, and
// stops it again.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

public sealed class DeviceStandIn : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));

    public string Port => Path.Combine(Folder, "COM1");

    public DeviceStandIn(params string[] Options)
    {
        Run("start \"" + Folder + "\" " + string.Join(" ", Options));
    }

    /// <summary>
    /// Writes a PicoDOS program (not an app) to prog.run in the folder: a 28-byte big-endian header,
    /// <paramref name="TextBytes"/> text and 100 data bytes. Gives its path; <paramref name="Code"/> is
    /// what the instrument should load.
    /// </summary>
    public string WriteProgram(int TextBytes, out byte[] Code)
    {
        Code = Enumerable.Range(0, TextBytes + 100).Select(_I => (byte)(_I * 7)).ToArray();
        byte[] _Header = new byte[28];
        _Header[1] = 0x07;
        _Header[4] = (byte)(TextBytes >> 8); _Header[5] = (byte)TextBytes;
        _Header[9] = 0x64;
        string _Path = Path.Combine(Folder, "prog.run");
        File.WriteAllBytes(_Path, _Header.Concat(Code).ToArray());
        return _Path;
    }

    public void Dispose()
    {
        Run("stop \"" + Folder + "\"");
        Directory.Delete(Folder, true);
    }

    private static void Run(string Arguments)
    {
        string _Root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(_Root, "stubs", "device", "device.sh")))
            _Root = Path.GetDirectoryName(_Root.TrimEnd('/'));

        using (Process _Process = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(_Root, "stubs", "device", "device.sh") + "\" " + Arguments) { UseShellExecute = false }))
        {
            if (!_Process.WaitForExit(180000) || _Process.ExitCode != 0)
                throw new InvalidOperationException("device.sh " + Arguments + " failed");
        }
    }
}
