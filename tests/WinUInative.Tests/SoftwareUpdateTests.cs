/*
 * Drives the Check for Updates command of a real frmMain and reads back the message boxes it
 * shows. Each test points the form at an update address, queues the Yes/No answers the dialogs
 * will get, runs the command on the Eto thread and waits for a final message. It then checks the
 * texts, and what was extracted under the user directory's Updates folder. The class shares the
 * update server fixture, and the whole Eto collection shares the Eto fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using WinUInative;
using Xunit;

namespace WinUInative.Tests
{
    /// <summary>
    /// Check for Updates (Eto program): the menu command on frmMain against the update server
    /// stand-in; the stand-in platform answers the message boxes and records what they said.
    /// </summary>
    [Collection("Eto")]
    public class SoftwareUpdateTests : IClassFixture<UpdateServerFixture>
    {
        private readonly EtoPlatformFixture _Eto;
        private readonly UpdateServerFixture _Server;

        public SoftwareUpdateTests(EtoPlatformFixture _Eto, UpdateServerFixture _Server)
        {
            this._Eto = _Eto;
            this._Server = _Server;
        }

        /// <summary>
        /// Runs Check for Updates against <paramref name="_Url"/> until a message box starting with
        /// <paramref name="_Last"/> shows; returns the texts of the message boxes shown.
        /// </summary>
        private string[] CheckForUpdates(string _Url, string _Last, params DialogResult[] _Answers)
        {
            // Shown is cleared first, so the returned texts belong to this check only.
            Eto.Mac.Platform.Shown.Clear();
            frmMain _Form = _Eto.Run(() => new frmMain(new string[0]));
            // After construction, reflection overwrites the private update address, so the command
            // contacts _Url and not the form's own server.
            typeof(frmMain).GetField("_SoftwareUpdateServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Form, _Url);
            foreach (DialogResult _Answer in _Answers)
            {
                // Answers are used in order, one per question box; for example, a single Yes
                // accepts the "Continue with update?" prompt.
                Eto.Mac.Platform.Answers.Enqueue(_Answer);
            }
            // Post queues the command on the UI thread without waiting, which leaves the test
            // thread free to poll Shown while the update runs.
            _Eto.Post(() => EtoPlatformFixture.Field<Command>(_Form, "cmdCheckForUpdates").Execute());
            // The predicate matches only the prefix, so the final message may carry more text; the
            // 90-second limit allows for the download and extraction.
            return _Eto.WaitFor(() => Eto.Mac.Platform.Shown.ToArray(), _S => _S.Any(_M => _M.StartsWith("Software update: " + _Last)), TimeSpan.FromSeconds(90));
        }

        [Fact]
        public void CheckForUpdates_NewerVersion_DownloadsVerifiesExtractsAndAsksToRestart()
        {
            string[] _Shown = CheckForUpdates(_Server.Url, "New version downloaded and verified.", DialogResult.Yes);

            // The first box must carry both versions exactly, with the question after a blank
            // line.
            Assert.Equal("Software update: Update found.\nInstalled version: 1.0.0.0.\nLatest version: 1.0.1.0.\n\nContinue with update?", _Shown[0]);
            Assert.True(File.Exists(Path.Combine(ControlHelper.UserDirectory, "Updates", UpdateServerFixture.Version, "TorsaNex")));
            Assert.False(File.Exists(Path.Combine(ControlHelper.UserDirectory, "Updates", UpdateServerFixture.Version, "Release.upd")));
        }

        [Fact]
        public void CheckForUpdates_PackageWithOtherMD5_IsRefused()
        {
            // A uniquely named subfolder of the server folder becomes its own update address, so
            // the altered index does not replace the good one that other tests read.
            string _Bad = Path.Combine(_Server.Folder, "bad_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Bad);
            File.Copy(Path.Combine(_Server.Folder, "TorsaNexinal_TorsaNex_LIN_1.0.1.0.zip"), Path.Combine(_Bad, "TorsaNexinal_TorsaNex_LIN_1.0.1.0.zip"));
            // The index pairs the real package with a digest that differs from the package's own.
            File.WriteAllText(Path.Combine(_Bad, "TorsaNexinal_Index_LIN.txt"), "TorsaNexinal_TorsaNex_LIN_1.0.1.0.zip " + new string('0', 32) + "\n");

            CheckForUpdates(_Server.Url + Path.GetFileName(_Bad) + "/", "Unable to verify and extract update package.", DialogResult.Yes);
            Assert.False(File.Exists(Path.Combine(ControlHelper.UserDirectory, "Updates", UpdateServerFixture.Version, "TorsaNex")));
        }

        [Fact]
        public void CheckForUpdates_IndexSentWithoutItsLength_IsReadWhole()
        {
            string _Index = File.ReadAllText(Path.Combine(_Server.Folder, "TorsaNexinal_Index_LIN.txt"));
            // The served index has the same text as the real one; answering No ends the check
            // right after the "Update found." question.
            CheckForUpdates(UpdateServerFixture.ServeOnceWithoutLength(_Index), "Update found.", DialogResult.No);
        }

        [Fact]
        public void CheckForUpdates_ServerNotAnswering_SaysCheckFailed()
        {
            // No question box is expected on a failed check, so no answers are queued.
            CheckForUpdates(string.Format("http://127.0.0.1:{0}/", UpdateServerFixture.FreePort()), "Unable to check for updates.");
        }
    }
}
