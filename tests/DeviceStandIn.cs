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
    /// Writes a PicoDOS program to prog.run in the folder: a 28-byte big-endian header,
    /// <paramref name="TextBytes"/> text and 100 data bytes. Gives its path; <paramref name="Code"/> is
    /// what the file holds after its header. An <paramref name="App"/> goes to prog.app, with type
    /// code 0x601B, textAddr 0xE40000 and 8 more header bytes.
    /// </summary>
    public string WriteProgram(int TextBytes, out byte[] Code, bool App = false)
    {
        Code = Enumerable.Range(0, TextBytes + 100).Select(_I => (byte)(_I * 7)).ToArray();
        byte[] _Header = new byte[App ? 36 : 28];
        _Header[1] = 0x07;
        _Header[4] = (byte)(TextBytes >> 8); _Header[5] = (byte)TextBytes;
        _Header[9] = 0x64;
        if (App)
        {
            _Header[0] = 0x60; _Header[1] = 0x1B; _Header[23] = 0xE4;
            for (int i = 28; i < 36; i++)
                _Header[i] = 0xA5;
        }
        string _Path = Path.Combine(Folder, App ? "prog.app" : "prog.run");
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
