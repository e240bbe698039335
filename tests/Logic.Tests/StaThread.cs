using System;
using System.Threading;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Runs a test's Windows Forms work on a UI (STA) thread of its own; gives back its result, or fails with the
    /// given message when it does not end in time, or with the exception it threw.
    /// </summary>
    internal static class StaThread
    {
        public static T Run<T>(Func<T> _Work, int _Seconds, string _Timeout)
        {
            T _Result = default(T);
            Exception _Error = null;
            Thread _Thread = new Thread(() => { try { _Result = _Work(); } catch (Exception _ex) { _Error = _ex; } }) { IsBackground = true };
            _Thread.SetApartmentState(ApartmentState.STA);
            _Thread.Start();
            Assert.True(_Thread.Join(TimeSpan.FromSeconds(_Seconds)), _Timeout);
            if (_Error != null) throw new Exception("On the UI thread", _Error);
            return _Result;
        }

        public static void Run(Action _Work, int _Seconds, string _Timeout)
        {
            Run<object>(() => { _Work(); return null; }, _Seconds, _Timeout);
        }
    }
}
