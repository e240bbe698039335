/*
 * Tests frmScript's script steps and the Diff engine. Private members are reached through
 * reflection. A step's Test(true) turns an expected text and a reply into Success or Fail.
 * ParseScript runs on an uninitialized form on its own thread under a time limit, and its _Script
 * list is then read. The last test drives the Scripts window's button handlers against a device on
 * a serial port from an STA thread, following the background worker through Run, Pause and Stop.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WinUI;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Tests in the WinForms collection run one at a time, so windows and static UI state from
    /// different classes do not overlap.
    /// </summary>
    [Collection("WinForms")]
    public class ScriptDiffTests
    {
        /// <summary>
        /// A script step as frmScript runs it: its expected text, the trimmed reply, Test(true).
        /// </summary>
        private static string RunStep(string Expected, string Received)
        {
            // Instructions is a private nested type, so it is found by name and built through its
            // non-public constructor.
            Type _Type = typeof(frmScript).GetNestedType("Instructions", BindingFlags.NonPublic);
            object _Instruction = Activator.CreateInstance(_Type, true);
            _Type.GetProperty("ExpectedReceive").SetValue(_Instruction, Expected);
            _Type.GetProperty("Received").SetValue(_Instruction, Received);
            _Type.GetMethod("Test").Invoke(_Instruction, new object[] { true });
            return _Type.GetProperty("Status").GetValue(_Instruction).ToString();
        }

        /// <summary>
        /// Line-ending differences are ignored and a changed or missing expected line fails. Extra
        /// reply lines before the expected text, such as the echoed G, pass, and so does a step
        /// with no expected text.
        /// </summary>
        [Theory]
        [InlineData("Main Menu\nSelection  [ ] ?", "Main Menu\r\nSelection  [ ] ?", "Success")]
        [InlineData("Main Menu\nSelection  [ ] ?", "Main Menu\r\nSelection  [X] ?", "Fail")]
        [InlineData("Main Menu\nConfig: MMP1\nSelection  [ ] ?", "Main Menu\r\nSelection  [ ] ?", "Fail")]
        [InlineData("Main Menu", "G\r\nMain Menu\r\nSelection  [ ] ?", "Success")]
        [InlineData(null, "C:\\>", "Success")]
        public void StepPassesUnlessAnExpectedLineIsChangedOrMissing(string Expected, string Received, string Status)
        {
            Assert.Equal(Status, RunStep(Expected, Received));
        }

        /// <summary>
        /// The steps ParseScript makes of <paramref name="_Text"/>; it fails when the parse does not
        /// end within 10 s.
        /// </summary>
        private static System.Collections.IList Parse(string _Text)
        {
            string _Path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(_Path, _Text);
            // Only ParseScript runs, so the form is not built.
            object _Form = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(frmScript));
            GC.SuppressFinalize(_Form);
            // Running the parse on a separate thread lets a parse that never ends be caught by the
            // Join timeout instead of hanging the test run.
            Thread _Parse = new Thread(() => typeof(frmScript).GetMethod("ParseScript", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_Form, new object[] { _Path }));
            _Parse.Start();
            bool _Ended = _Parse.Join(10000);
            if (!_Ended) _Parse.Abort();
            System.IO.File.Delete(_Path);
            Assert.True(_Ended, "The script's parse did not end");
            return (System.Collections.IList)typeof(frmScript).GetField("_Script", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Form);
        }

        [Fact]
        public void ParsedStepPassesAgainstTheDevicesReply()
        {
            // The first step is built from the send marker, the line G, the receive marker and two
            // expected lines.
            object _Step = Parse("--MRLsend 500 noCR\nG\n--MRLreceive\nMain Menu\nSelection  [ ] ?\n--MRLsend 100\n\n")[0];
            Type _Type = _Step.GetType();
            Assert.Equal("G", _Type.GetProperty("Send").GetValue(_Step));
            // The reply carries the echo of G and CRLF endings, and the step still passes.
            _Type.GetProperty("Received").SetValue(_Step, "G\r\nMain Menu\r\nSelection  [ ] ?");
            _Type.GetMethod("Test").Invoke(_Step, new object[] { true });
            Assert.Equal("Success", _Type.GetProperty("Status").GetValue(_Step).ToString());
        }

        /// <summary>
        /// Other "--MRL" lines are skipped like any line outside a step.
        /// </summary>
        [Fact]
        public void OtherMarkersAreLeftOut()
        {
            System.Collections.IList _Steps = Parse("--MRLsend 100\nA\n--MRLnote\n--MRLsend 100\nB\n");
            // --MRLnote neither makes a step of its own nor joins B to A's step.
            Assert.Equal(new object[] { "A", "B" }, _Steps.Cast<object>().Select(_S => _S.GetType().GetProperty("Send").GetValue(_S)).ToArray());
        }

        [Fact]
        public void SpansCoverBothSidesInOrder()
        {
            // Compare ignores the LF/CRLF difference. X is added at destination 0, A matches 0 to
            // 1, and B is deleted at source 1. C matches 2 to 2, D is replaced by Y at 3 and 3,
            // and Z is added at destination 4. -1 marks the side without a line.
            Diff.DiffResults _Result = Diff.Compare("A\nB\nC\nD", "X\r\nA\r\nC\r\nY\r\nZ");

            Assert.Equal(new[] { "AddDestination -1 0 1", "NoChange 0 1 1", "DeleteSource 1 -1 1", "NoChange 2 2 1", "Replace 3 3 1", "AddDestination -1 4 1" },
                _Result.Results.Select(_S => string.Format("{0} {1} {2} {3}", _S.Status, _S.SourceIndex, _S.DestIndex, _S.Length)).ToArray());
            // GetByIndex returns the line at that index on each side, so index 3 is D in the
            // source and Y in the destination.
            Assert.Equal("D", _Result.Source.GetByIndex(3).Line);
            Assert.Equal("Y", _Result.Destination.GetByIndex(3).Line);
        }

        /// <summary>
        /// The Scripts window as a user drives it: Run, Pause, Run to go on, Pause and Stop, then Run
        /// once more; then a script that fails to parse, after which the list shows the steps the
        /// window holds.
        /// </summary>
        [Fact]
        public void ScriptsWindow_PauseGoOnStopRunAgainAndAFailedLoad()
        {
            using (DeviceStandIn _Device = new DeviceStandIn())
            {
                string _Good = System.IO.Path.Combine(_Device.Folder, "good.txt"), _Bad = System.IO.Path.Combine(_Device.Folder, "bad.txt");
                System.IO.File.WriteAllText(_Good, string.Concat(Enumerable.Repeat("--MRLsend 1000\n\n", 4)));
                // The third marker carries the word soon where the other markers carry a number.
                System.IO.File.WriteAllText(_Bad, "--MRLsend 100\nA\n--MRLsend soon\nB\n");
                StaThread.Run(() =>
                {
                    BindingFlags _Private = BindingFlags.NonPublic | BindingFlags.Instance;
                    SerialCommunication _Serial = new SerialCommunication(_Device.Port);
                    frmScript _Form = new frmScript(_Serial);
                    BackgroundWorker _Worker = (BackgroundWorker)typeof(frmScript).GetField("bgwInstruction", _Private).GetValue(_Form);
                    // The form is not shown, and the worker reports to the thread pool (Mono's WinForms context posts to the first thread that made one).
                    _Worker.ProgressChanged -= (ProgressChangedEventHandler)Delegate.CreateDelegate(typeof(ProgressChangedEventHandler), _Form, typeof(frmScript).GetMethod("bgwInstruction_ProgressChanged", _Private));
                    SynchronizationContext.SetSynchronizationContext(null);
                    Action<string> _Click = _Name => typeof(frmScript).GetMethod(_Name + "_Click", _Private).Invoke(_Form, new object[] { null, EventArgs.Empty });
                    Func<string, bool> _Enabled = _Name => ((ToolStripButton)typeof(frmScript).GetField(_Name, _Private).GetValue(_Form)).Enabled;
                    // _Ended waits up to 30 s, polling every 50 ms, for the worker to finish, and
                    // fails if it is still busy.
                    Action _Ended = () => { for (DateTime _End = DateTime.Now.AddSeconds(30); _Worker.IsBusy && DateTime.Now < _End;) Thread.Sleep(50); Assert.False(_Worker.IsBusy); };
                    MethodInfo _Load = typeof(frmScript).GetMethod("LoadScript", _Private);

                    _Load.Invoke(_Form, new object[] { _Good });
                    _Click("btnRun");
                    _Click("btnPause");
                    _Click("btnRun");
                    // After Pause and Run the run has gone on: Run is disabled and Pause is
                    // enabled again.
                    Assert.Equal(new[] { false, true }, new[] { _Enabled("btnRun"), _Enabled("btnPause") });
                    _Click("btnPause");
                    _Click("btnStop");
                    _Ended();
                    _Click("btnRun");
                    Assert.True(_Worker.IsBusy);
                    _Click("btnStop");
                    _Ended();

                    // The parse error's message box is answered.
                    System.Windows.Forms.Timer _Answer = new System.Windows.Forms.Timer() { Interval = 100 };
                    // LoadScript blocks in the error's modal box; this timer still ticks inside
                    // that modal loop and closes every visible form.
                    _Answer.Tick += (_s, _e) => Application.OpenForms.Cast<Form>().Where(_F => _F.Visible).ToList().ForEach(_F => _F.Close());
                    _Answer.Start();
                    _Load.Invoke(_Form, new object[] { _Bad });
                    _Answer.Dispose();
                    // After the failed load the list view shows exactly as many items as _Script
                    // holds.
                    Assert.Equal(((System.Collections.IList)typeof(frmScript).GetField("_Script", _Private).GetValue(_Form)).Count, ((ListView)typeof(frmScript).GetField("ltvInstructions", _Private).GetValue(_Form)).Items.Count);
                    _Form.Dispose();
                    _Serial.Dispose();
                }, 120, "The Scripts window did not answer");
            }
        }
    }
}
