using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Eto;
using Eto.Forms;
using WinUInative;
using Xunit;

namespace WinUInative.Tests
{
    /// <summary>
    /// Runs Eto's Application on a dedicated UI thread with the stand-in Mac platform (stubs/EtoMac), as
    /// MainClass does, and runs test code there. Eto allows one Application per process, so every test
    /// class that drives the Eto program joins the "Eto" collection and shares this fixture. The user's
    /// folders (settings, logs) point at a fresh temporary folder for the whole test run.
    /// </summary>
    public sealed class EtoPlatformFixture : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly Thread _UIThread;
        private volatile bool _Disposing;

        /// <summary>The temporary folder that stands for the user's home.</summary>
        public string UserFolder { get; } = Path.Combine(Path.GetTempPath(), "TorsaNexTests_" + Guid.NewGuid().ToString("N"));

        public EtoPlatformFixture()
        {
            // GetFolderPath gives an empty path for a folder that does not exist, so both are made.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(UserFolder, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(UserFolder, "data")).FullName);

            ManualResetEventSlim _Started = new ManualResetEventSlim();
            _UIThread = new Thread(() =>
            {
                Application _Application = new Application(Platforms.Mac64);
                _Application.Initialized += delegate { _Started.Set(); };
                // Application.Quit (the program's Exit) ends one Run; the next test gets a new one.
                while (!_Disposing)
                {
                    _Application.Run();
                }
            })
            { IsBackground = true, Name = "Eto UI thread" };
            _UIThread.Start();
            if (!_Started.Wait(Timeout))
            {
                throw new TimeoutException("The Eto application did not start.");
            }
        }

        /// <summary>Runs <paramref name="func"/> on the UI thread and returns its result.</summary>
        public T Run<T>(Func<T> func)
        {
            Task<T> _Task = Task.Run(() => Application.Instance.Invoke(func));
            if (Task.WaitAny(new Task[] { _Task }, Timeout) < 0)
            {
                throw new TimeoutException("The UI thread did not run the action in time.");
            }
            return _Task.GetAwaiter().GetResult();
        }

        public void Run(Action action)
        {
            Run(() => { action(); return true; });
        }

        /// <summary>
        /// Queues <paramref name="action"/> on the UI thread without waiting, for actions that open a
        /// modal dialog (the test then drives the dialog with <see cref="Run{T}"/>).
        /// </summary>
        public void Post(Action action)
        {
            Application.Instance.AsyncInvoke(action);
        }

        /// <summary>Reads <paramref name="probe"/> on the UI thread until it gives a value that <paramref name="until"/> accepts.</summary>
        public T WaitFor<T>(Func<T> probe, Func<T, bool> until, TimeSpan? timeout = null)
        {
            DateTime _End = DateTime.UtcNow + (timeout ?? Timeout);
            T _Value = Run(probe);
            while (!until(_Value))
            {
                if (DateTime.UtcNow > _End)
                {
                    throw new TimeoutException("Last value: " + (_Value is System.Collections.Generic.IEnumerable<string> _E ? string.Join("|", _E) : (object)_Value));
                }
                Thread.Sleep(100);
                _Value = Run(probe);
            }
            return _Value;
        }

        /// <summary>
        /// Creates the program's main window with the given arguments and queues its Show, as MainClass
        /// does; Show runs Load, which may open a modal dialog (argument install), so this does not wait for it.
        /// Messages shown before are dropped (see <see cref="TakeShown"/>).
        /// </summary>
        public frmMain StartMain(params string[] args)
        {
            TakeShown();
            frmMain _Form = Run(() => new frmMain(args));
            Post(() => _Form.Show());
            return _Form;
        }

        /// <summary>What message boxes and the about dialog showed since the last call ("Caption: Text").</summary>
        public string[] TakeShown()
        {
            System.Collections.Generic.List<string> _Shown = new System.Collections.Generic.List<string>();
            while (Eto.Mac.Platform.Shown.TryDequeue(out string _Text))
            {
                _Shown.Add(_Text);
            }
            return _Shown.ToArray();
        }

        /// <summary>The open window of type <typeparamref name="T"/> (e.g. a modal dialog), waiting for it to open.</summary>
        public T WaitForWindow<T>() where T : Window
        {
            return WaitFor(() => Application.Instance.Windows.OfType<T>().LastOrDefault(), _W => _W != null);
        }

        /// <summary>The menu item with this text anywhere in the form's menu (application, help and sub-menus too).</summary>
        public static ButtonMenuItem MenuItem(Form form, string text)
        {
            MenuBar _Menu = form.Menu;
            return _Menu.Items.Concat(_Menu.ApplicationItems).Concat(_Menu.HelpItems).Concat(new[] { _Menu.QuitItem, _Menu.AboutItem })
                .SelectMany(Flatten).OfType<ButtonMenuItem>().First(_I => _I.Text == text);
        }

        private static System.Collections.Generic.IEnumerable<MenuItem> Flatten(MenuItem item)
        {
            return new[] { item }.Concat((item as ButtonMenuItem)?.Items.SelectMany(Flatten) ?? Enumerable.Empty<MenuItem>());
        }

        /// <summary>A private field of the program's form (its controls and commands).</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public void Dispose()
        {
            _Disposing = true;
            Application.Instance.AsyncInvoke(() => Application.Instance.Quit());
            _UIThread.Join(Timeout);
            try { Directory.Delete(UserFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Eto")]
    public class EtoCollection : ICollectionFixture<EtoPlatformFixture>
    {
    }
}
