// Test helper (linked into both test projects): starts the instrument stand-in (stubs/device,
// device.sh) in a folder of its own under the temp folder, gives the full path of its COM1, and
// stops it again.
using System;
using System.Diagnostics;
using System.IO;

public sealed class DeviceStandIn : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));

    public string Port => Path.Combine(Folder, "COM1");

    public DeviceStandIn(params string[] Options)
    {
        Run("start \"" + Folder + "\" " + string.Join(" ", Options));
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
