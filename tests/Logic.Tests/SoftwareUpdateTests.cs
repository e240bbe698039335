using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WinUI;
using WinUInative.Tests;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Check for Updates (WinUI): the steps of frmMain's bgwSoftwareUpdate (Check, Download, Prepare)
    /// run through the form's own BackgroundWorker against the update server stand-in.
    /// </summary>
    [Collection("WinForms")]
    public class SoftwareUpdateTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture _Server;

        public SoftwareUpdateTests(UpdateServerFixture _Server)
        {
            this._Server = _Server;
        }

        /// <summary>
        /// Gives <paramref name="_Body"/>, on a thread with a frmMain whose update server is
        /// <paramref name="_Url"/>, a function that runs one worker step and returns its e.Result
        /// (the form's own completion handler, which shows the message boxes, is taken off).
        /// </summary>
        private static void WithForm(string _Url, Action<Func<object[], object[]>> _Body)
        {
            StaThread.Run(() =>
            {
                // Not disposed: its terminal saves its log on Dispose, and this form was never loaded.
                frmMain _Form = new frmMain(new string[0]);
                BindingFlags _Private = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(frmMain).GetField("_SoftwareUpdateServer", _Private).SetValue(_Form, _Url);
                typeof(frmMain).GetField("_FrmAsync", _Private).SetValue(_Form, new frmAsync("Software update", string.Empty, false));
                BackgroundWorker _Worker = (BackgroundWorker)typeof(frmMain).GetField("bgwSoftwareUpdate", _Private).GetValue(_Form);
                _Worker.RunWorkerCompleted -= (RunWorkerCompletedEventHandler)Delegate.CreateDelegate(typeof(RunWorkerCompletedEventHandler), _Form, typeof(frmMain).GetMethod("bgwSoftwareUpdate_RunWorkerCompleted", _Private));
                // The worker reports to the thread pool: Mono's WinForms context posts to the first thread that made one.
                SynchronizationContext.SetSynchronizationContext(null);
                object[] _Result = null;
                _Worker.RunWorkerCompleted += (_s, _e) => _Result = _e.Error == null ? (object[])_e.Result : new object[] { _e.Error };
                _Body(_Argument =>
                {
                    _Result = null;
                    _Worker.RunWorkerAsync(_Argument);
                    DateTime _End = DateTime.Now.AddSeconds(90);
                    while (_Result == null && DateTime.Now < _End)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.NotNull(_Result);
                    return _Result;
                });
            }, 300, "The update steps did not end");
        }

        [Fact]
        public void CheckDownloadPrepare_NewerVersionOnServer_DownloadsVerifiesAndExtractsInstaller()
        {
            WithForm(_Server.Url, _Step =>
            {
                // The index's first line names the package and its MD5; the version is part [3] of the name.
                object[] _Check = _Step(new object[] { "Check", "Normal" });
                Assert.Equal(new object[] { "Check", true, false, UpdateServerFixture.Version }, new[] { _Check[0], _Check[1], _Check[2], _Check[3] });
                Assert.Equal("TorsaNexinal_TorsaNex_LINUX_1.0.1.0.zip", _Check[5]);
                // The completion handler compares it with Application.ProductVersion, TorsaNex.exe's informational version.
                Assert.True(new Version((string)_Check[3]) > new Version(typeof(frmMain).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion));

                object[] _Download = _Step(new object[] { "Download", _Check[3], _Check[5], _Check[6] });
                Assert.True((bool)_Download[1]);

                object[] _Prepare = _Step(new object[] { "Prepare", _Download[2], _Download[3] });
                Assert.True((bool)_Prepare[1]);
                Assert.True(File.Exists(Path.Combine((string)_Prepare[2], "TorsaNex.")));
                Assert.False(File.Exists((string)_Download[2]));
                Directory.Delete((string)_Prepare[2], true);
            });
        }

        [Fact]
        public void Prepare_PackageWithOtherMD5_IsRefusedAndNotExtracted()
        {
            string _Folder = Path.Combine(_Server.Folder, "refused_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            string _Package = Path.Combine(_Folder, "Release.upd");
            File.Copy(Path.Combine(_Server.Folder, "TorsaNexinal_TorsaNex_LINUX_1.0.1.0.zip"), _Package);

            WithForm(_Server.Url, _Step => Assert.False((bool)_Step(new object[] { "Prepare", _Package, new string('0', 32) })[1]));
            Assert.False(File.Exists(Path.Combine(_Folder, "TorsaNex.")));
        }

        [Fact]
        public void Check_IndexSentWithoutItsLength_IsReadWhole()
        {
            string _Index = File.ReadAllText(Path.Combine(_Server.Folder, "TorsaNexinal_Index_LINUX.txt"));
            WithForm(UpdateServerFixture.ServeOnceWithoutLength(_Index), _Step =>
                Assert.Equal(new object[] { "Check", true, false, UpdateServerFixture.Version }, _Step(new object[] { "Check", "Normal" }).Take(4).ToArray()));
        }

        [Fact]
        public void Check_ServerNotAnswering_ReportsFailure()
        {
            WithForm(string.Format("http://127.0.0.1:{0}/", UpdateServerFixture.FreePort()), _Step =>
                Assert.Equal(new object[] { "Check", false, false }, _Step(new object[] { "Check", "Normal" })));
        }
    }
}
