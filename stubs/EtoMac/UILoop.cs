// Stand-in for Eto's Mac platform (see Platform.cs): the application's UI loop, windows and timers.
// The loop runs on the thread that calls Application.Run; it executes Invoke, AsyncInvoke, posts of
// its SynchronizationContext (BackgroundWorker, await) and UITimer ticks. ShowModal runs it nested.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Eto.Forms;

namespace Eto.Mac
{
    /// <summary>
    /// Application: Run shows the main form (through Initialized) and loops until Quit; Quit raises
    /// Terminating and closes the open windows, the last first.
    /// </summary>
    public class ApplicationHandler : BagHandler
    {
        #region Loop state

        private static readonly BlockingCollection<Action> _Queue = new BlockingCollection<Action>();
        private static readonly List<TimerHandler> _Timers = new List<TimerHandler>();
        private static ApplicationHandler _Current;
        private static Thread _UIThread;
        private static volatile bool _Running;
        private static volatile bool _Quit;

        /// <summary>Set while Quit closes the windows, so that closing the main form does not quit again.</summary>
        internal static bool Quitting { get; private set; }
        private static PosixSignalRegistration[] _Signals;

        #endregion

        protected override object Default(string name, Type type)
        {
            return name == "CommonModifier" ? Keys.Application : name == "AlternateModifier" ? Keys.Alt : base.Default(name, type);
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            switch (name)
            {
                case "Initialize":
                case "Attach":
                    _Current = this;
                    _UIThread = Thread.CurrentThread;
                    SynchronizationContext.SetSynchronizationContext(new LoopContext());
                    break;
                case "Run":
                    Run();
                    break;
                case "Quit":
                    Quit();
                    break;
                case "Invoke":
                    Invoke((Action)args[0]);
                    break;
                case "AsyncInvoke":
                    _Queue.Add((Action)args[0]);
                    break;
                case "RunIteration":
                    while (_Queue.TryTake(out Action _Action))
                    {
                        Execute(_Action);
                    }
                    Tick();
                    break;
            }
            return base.Call(name, args, returnType);
        }

        private void Run()
        {
            _UIThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            _Quit = false;
            _Running = true;
            try
            {
                Raise(Widget, "OnInitialized", EventArgs.Empty);
                // Headless, the user closes the main form with Ctrl+C or a TERM signal.
                Form _MainForm = ((Application)Widget).MainForm;
                if (_MainForm != null && _Signals == null)
                {
                    Action<PosixSignalContext> _Close = delegate (PosixSignalContext _Context)
                    {
                        _Context.Cancel = true;
                        _Queue.Add(() => _MainForm.Close());
                    };
                    _Signals = new[] { PosixSignalRegistration.Create(PosixSignal.SIGINT, _Close), PosixSignalRegistration.Create(PosixSignal.SIGTERM, _Close) };
                }
                Loop(() => _Quit);
            }
            finally
            {
                _Running = false;
            }
        }

        private void Quit()
        {
            CancelEventArgs _Terminating = new CancelEventArgs();
            Raise(Widget, "OnTerminating", _Terminating);
            if (_Terminating.Cancel)
            {
                return;
            }
            try
            {
                Quitting = true;
                foreach (Window _Window in ((Application)Widget).Windows.Reverse().ToList())
                {
                    _Window.Close();
                    if (_Window.Handler is WindowHandler _Handler && _Handler.IsOpen)
                    {
                        return;
                    }
                }
            }
            finally
            {
                Quitting = false;
            }
            _Quit = true;
            _Queue.Add(() => { });
        }

        #region Loop

        /// <summary>Runs queued actions and due timer ticks until <paramref name="done"/> holds.</summary>
        internal static void Loop(Func<bool> done)
        {
            while (!done() && !_Quit)
            {
                // Queued actions are taken by polling with a 20 ms wait instead of being
                // dispatched by a Cocoa run loop as in Eto's Mac platform, so while the queue is
                // empty a due UITimer tick can run up to about 20 ms late.
                if (_Queue.TryTake(out Action _Action, 20))
                {
                    Execute(_Action);
                }
                Tick();
            }
        }

        /// <summary>Runs <paramref name="action"/> on the UI thread and waits for it; its exception comes back here.</summary>
        internal static void Invoke(Action action)
        {
            if (Thread.CurrentThread == _UIThread)
            {
                action();
                return;
            }
            Exception _Error = null;
            using (ManualResetEventSlim _Done = new ManualResetEventSlim())
            {
                _Queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception _Ex) { _Error = _Ex; }
                    finally { _Done.Set(); }
                });
                while (!_Done.Wait(100))
                {
                    if (_Quit && !_Running)
                    {
                        throw new InvalidOperationException("The application has quit.");
                    }
                }
            }
            if (_Error != null)
            {
                ExceptionDispatchInfo.Capture(_Error).Throw();
            }
        }

        /// <summary>An exception that leaves a queued action goes to Application.UnhandledException.</summary>
        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception _Ex)
            {
                Platform.Errors.Enqueue(_Ex);
                Console.Error.WriteLine("Unhandled exception on the UI thread: " + _Ex);
                try
                {
                    Raise(_Current?.Widget, "OnUnhandledException", new Eto.UnhandledExceptionEventArgs(_Ex, false));
                }
                catch (Exception _Inner)
                {
                    Console.Error.WriteLine(_Inner);
                }
            }
        }

        internal static void AddTimer(TimerHandler timer)
        {
            lock (_Timers)
            {
                if (!_Timers.Contains(timer))
                {
                    _Timers.Add(timer);
                }
            }
        }

        internal static void RemoveTimer(TimerHandler timer)
        {
            lock (_Timers)
            {
                _Timers.Remove(timer);
            }
        }

        private static void Tick()
        {
            TimerHandler[] _Due;
            lock (_Timers)
            {
                _Due = _Timers.Where(_T => _T.Due <= DateTime.UtcNow).ToArray();
            }
            foreach (TimerHandler _Timer in _Due)
            {
                _Timer.Restart();
                Execute(() => Raise(_Timer.Owner, "OnElapsed", EventArgs.Empty));
            }
        }

        /// <summary>Posts go to the loop, so BackgroundWorker callbacks and awaits come back to the UI thread.</summary>
        private class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                _Queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        #endregion
    }

    /// <summary>
    /// Form and Dialog: Show marks the window open, ShowModal runs the loop until Close; Close raises
    /// Closing (which may cancel) and Closed; closing the main form quits the application.
    /// </summary>
    public class WindowHandler : BagHandler
    {
        internal bool IsOpen { get; private set; }

        protected override object Get(string name, Type type)
        {
            if (name == "Bounds" || name == "RestoreBounds")
            {
                // Bounds is built from the Location and Size stored in this handler. Eto's Mac
                // platform reads it from the native window's frame instead.
                return new Eto.Drawing.Rectangle((Eto.Drawing.Point)Get("Location", typeof(Eto.Drawing.Point)), (Eto.Drawing.Size)Get("Size", typeof(Eto.Drawing.Size)));
            }
            return base.Get(name, type);
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            switch (name)
            {
                case "Show":
                    // Show only logs the title, marks the window open and sets Visible. Nothing is
                    // drawn, unlike Eto's Mac platform, which puts an NSWindow on screen.
                    Console.Error.WriteLine("[Eto.Mac stand-in] window shown: " + Get("Title", typeof(string)));
                    IsOpen = true;
                    Set("Visible", true, typeof(bool));
                    Raise(Widget, "OnShown", EventArgs.Empty);
                    break;
                case "ShowModal":
                    Console.Error.WriteLine("[Eto.Mac stand-in] dialog shown: " + Get("Title", typeof(string)));
                    IsOpen = true;
                    Set("Visible", true, typeof(bool));
                    Raise(Widget, "OnShown", EventArgs.Empty);
                    ApplicationHandler.Loop(() => !IsOpen);
                    break;
                case "Close":
                    Close();
                    break;
            }
            return base.Call(name, args, returnType);
        }

        private void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            CancelEventArgs _Closing = new CancelEventArgs();
            Raise(Widget, "OnClosing", _Closing);
            if (_Closing.Cancel)
            {
                return;
            }
            IsOpen = false;
            Console.Error.WriteLine("[Eto.Mac stand-in] window closed: " + Get("Title", typeof(string)));
            Set("Visible", false, typeof(bool));
            Raise(Widget, "OnClosed", EventArgs.Empty);
            if (Widget == Application.Instance?.MainForm && !ApplicationHandler.Quitting)
            {
                Application.Instance.Quit();
            }
        }
    }

    /// <summary>UITimer: ticks on the UI loop every Interval seconds while started.</summary>
    public class TimerHandler : BagHandler
    {
        internal DateTime Due { get; private set; }

        internal Widget Owner => Widget;

        internal void Restart()
        {
            Due = DateTime.UtcNow.AddSeconds((double)Get("Interval", typeof(double)));
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name == "Start")
            {
                Restart();
                ApplicationHandler.AddTimer(this);
            }
            else if (name == "Stop")
            {
                ApplicationHandler.RemoveTimer(this);
            }
            return base.Call(name, args, returnType);
        }
    }
}
