/*
 * Loads a text script of send and receive steps, runs the steps in order over a serial connection
 * on a BackgroundWorker, and shows a line-by-line comparison of expected and received text for
 * each step. ParseScript fills _Script, and LoadScript lists each step in ltvInstructions with its
 * Tag set to the step's 1-based Index; every handler maps back with Index - 1, so list rows and
 * _Script entries must stay in the same order. The worker sends object[] messages through
 * ReportProgress, and ProgressChanged uses them on the UI thread to colour rows and move the
 * progress bar. _PauseRequested is shared between the toolbar handlers and the worker, while Stop
 * and failed steps end a run through CancelAsync. Export writes a text report, and the copy
 * buttons put the result lists on the clipboard.
 */
using Logic;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WinUI
{
    public partial class frmScript : Form
    {
        /// <summary>
        /// The same connection is used both for direct WriteAndRead calls and, through
        /// _DeviceHelper, for file uploads.
        /// </summary>
        SerialCommunication _Serial;
        DeviceHelper _DeviceHelper;
        /// <summary>
        /// Null until the first ParseScript call on an existing file; each such call replaces the
        /// list.
        /// </summary>
        List<Instructions> _Script;


        /// <summary>
        /// Both the form's own writes and the DeviceHelper it creates here share the
        /// SerialCommunication that is passed in.
        /// </summary>
        public frmScript(SerialCommunication _Serial)
        {
            InitializeComponent();

            this._Serial = _Serial;
            _DeviceHelper = new DeviceHelper(this._Serial);
        }

        /// <summary>
        /// Reads a script in which a line starting "--MRLsend &lt;waitMs&gt; [noCR | File:
        /// &lt;path&gt;]" opens a step, the lines up to the next "--MRL" line are the text to send,
        /// and an optional "--MRLreceive" section holds the expected reply. Lines before the first
        /// marker are skipped. For example "--MRLsend 500", "ver", "--MRLreceive", "OK" gives one
        /// step with Send "ver", WaitTime 500 and ExpectedReceive "OK". On a parse error the loop
        /// stops, so _Script keeps only the steps that came before the bad one.
        /// </summary>
        private void ParseScript(string ScriptPath)
        {
            // Errors are kept here and thrown after the try, so parse errors and I/O exceptions
            // reach the caller the same way.
            Exception _Exception = null;

            try{
                if (File.Exists(ScriptPath)){
                    _Script = new List<Instructions>();
                    StringBuilder _SendBuilder = new StringBuilder();
                    StringBuilder _ReceiveBuilder = new StringBuilder();
                    string _Line = null;

                    using (var sr = new StreamReader(ScriptPath)){
                        _Line = sr.ReadLine();

                        do{
                            // Both inner loops stop while _Line still holds the next "--MRL"
                            // marker, so this test sees that marker without reading a new line.
                            // Other "--MRL" lines are skipped like any other line.
                            if (_Line.StartsWith("--MRLsend") || _Line.StartsWith("--MRLreceive")){
                                Instructions _Instruction = new Instructions();
                                _Instruction.SendCR = true;


                                //Stuff to send, file or test
                                if (_Line.StartsWith("--MRLsend")){
                                    // Splitting on spaces with empty entries removed turns
                                    // "--MRLsend 250 noCR" into ["--MRLsend", "250", "noCR"]. A
                                    // file path in _Temp[3] therefore only holds the text up to
                                    // its first space.
                                    string[] _Temp = _Line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                    int _WaitTime;

                                    // A marker with no number, or with text such as "abc" where
                                    // the number should be, stops the whole parse.
                                    if ((_Temp.Length <= 1) || (!int.TryParse(_Temp[1], out _WaitTime))){
                                        _Exception = new Exception(string.Format("Unable to parse wait time for:\n{0}", _Line));
                                        // This break leaves the outer do-while, because the
                                        // enclosing if blocks are not loops.
                                        break;
                                    }
                                    else{
                                        _Instruction.WaitTime = _WaitTime;
                                    }


                                    // The body lines are read even for a File: step, but for such
                                    // a step they are thrown away by the Clear below, and Send
                                    // holds the path instead.
                                    if (!sr.EndOfStream){
                                        do{
                                            _Line = sr.ReadLine();

                                            if (!_Line.StartsWith("--MRL")){
                                                _SendBuilder.AppendLine(_Line);
                                            }
                                        }
                                        while (!sr.EndOfStream && !_Line.StartsWith("--MRL"));
                                    }


                                    if (_Temp.Length > 2){
                                        // The comparison ignores case, so "nocr" also turns off
                                        // the carriage return.
                                        if (string.Compare(_Temp[2], "noCR", true) == 0){
                                            _Instruction.SendCR = false;
                                        }
                                        else if (string.Compare(_Temp[2], "File:", true) == 0){
                                            if (_Temp.Length > 3)
                                            {
                                                _Instruction.IsFile = true;
                                                _Instruction.Send = _Temp[3];
                                                if (!File.Exists(_Instruction.Send))
                                                {
                                                    _Exception = new Exception(string.Format("Unable to find file in:\n{0}", _Line));
                                                    break;
                                                }
                                            }
                                            else{
                                                _Exception = new Exception(string.Format("Unable to parse file name for:\n{0}", _Line));
                                                break;
                                            }
                                        }
                                    }

                                    if (!_Instruction.IsFile){
                                        // AppendLine added a line break after the last body line.
                                        // Removing the final Environment.NewLine drops that trailing
                                        // "\r\n" ("\n" on Mono), so "A\r\nB\r\n" becomes "A\r\nB".
                                        _SendBuilder.Remove(_SendBuilder.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                                        // Any text after the wait time other than noCR or File: is
                                        // ignored, and such a step is sent as a normal text step.
                                        _Instruction.Send = _SendBuilder.ToString();
                                    }
                                    _SendBuilder.Clear();
                                }


                                //Expected response if any
                                if (!sr.EndOfStream && _Line.StartsWith("--MRLreceive")){
                                    do{
                                        _Line = sr.ReadLine();

                                        if (!_Line.StartsWith("--MRL")){
                                            _ReceiveBuilder.AppendLine(_Line);
                                        }
                                    }
                                    while (!sr.EndOfStream && !_Line.StartsWith("--MRL"));
                                
                                    // Drops the final line break added by AppendLine, in the same
                                    // way as for the send text.
                                    _ReceiveBuilder.Remove(_ReceiveBuilder.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                                    _Instruction.ExpectedReceive = _ReceiveBuilder.ToString();
                                    _ReceiveBuilder.Clear();
                                }


                                // Index is the 1-based position in _Script. The list Tag,
                                // ProgressChanged and the export all subtract 1 from it to find
                                // the row or the step again.
                                _Instruction.Index = _Script.Count + 1;
                                _Script.Add(_Instruction);
                            }
                            else{
                                _Line = sr.ReadLine();
                            }
                        }
                        while (!sr.EndOfStream);
                    }
                }
            }
            catch (Exception ex){
                _Exception = ex;
            }

            if (_Exception != null){
                throw _Exception;
            }
        }

        /// <summary>
        /// Runs only when exactly one row is selected. It shows the step's send text and its
        /// comparison.
        /// </summary>
        private void ltvInstructions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ltvInstructions.SelectedItems.Count == 1){
                // The Tag holds the 1-based Index set in LoadScript, so a Tag of 3 reads
                // _Script[2].
                Instructions _Instruction = _Script[(int)ltvInstructions.SelectedItems[0].Tag - 1];

                txtSend.Text = _Instruction.Send;
                PopulateResults(_Instruction);
            }
        }

        /// <summary>
        /// Test() without Force builds the comparison only once per run. An untested step is
        /// compared with itself, so every row is shown white in the expected list and the received
        /// list stays empty. After a run, both lists get one row per line and share the row counter
        /// x, so row 5 on the left faces row 5 on the right. Green marks equal lines and coral
        /// marks replaced lines or expected lines that are missing. Yellow marks extra received
        /// lines, and grey fills the empty side.
        /// </summary>
        private void PopulateResults(Instructions _Instruction)
        {
            _Instruction.Test();

            Diff.DiffResults Comparison = _Instruction.Result;

            ltvExpected.Items.Clear();
            ltvReceived.Items.Clear();

            int x = 1;
            ListViewItem _ExpectedItem;
            ListViewItem _ReceivedItem;

            // The branch below depends on the step's overall status, not on the status of the
            // span.
            foreach (var S in Comparison.Results){
                if (_Instruction.Status == Instructions.InstructionStatus.Initial){
                    // Same
                    for (int r = 0; r < S.Length; r++){
                        // The "000" format pads the row number, so row 7 shows as "007". Numbers
                        // from 1000 up show four digits.
                        _ExpectedItem = new ListViewItem(x.ToString("000"));

                        _ExpectedItem.BackColor = Color.White;

                        // Source is the expected text, because Test compares ExpectedReceive
                        // against the received text.
                        _ExpectedItem.SubItems.Add(Comparison.Source.GetByIndex(S.SourceIndex + r).Line);

                        ltvExpected.Items.Add(_ExpectedItem);

                        x++;
                    }
                }
                else{
                    switch (S.Status){
                        case DiffResultSpanStatus.DeleteSource:
                            for (int r = 0; r < S.Length; r++){
                                _ExpectedItem = new ListViewItem(x.ToString("000"));
                                _ReceivedItem = new ListViewItem(x.ToString("000"));

                                _ExpectedItem.BackColor = Color.LightCoral;
                                _ExpectedItem.SubItems.Add(Comparison.Source.GetByIndex(S.SourceIndex + r).Line);

                                _ReceivedItem.BackColor = Color.LightGray;
                                _ReceivedItem.SubItems.Add(string.Empty);

                                ltvExpected.Items.Add(_ExpectedItem);
                                ltvReceived.Items.Add(_ReceivedItem);

                                x++;
                            }
                            break;

                        case DiffResultSpanStatus.NoChange:
                            for (int r = 0; r < S.Length; r++){
                                _ExpectedItem = new ListViewItem(x.ToString("000"));
                                _ReceivedItem = new ListViewItem(x.ToString("000"));

                                _ExpectedItem.BackColor = Color.LightGreen;
                                _ExpectedItem.SubItems.Add(Comparison.Source.GetByIndex(S.SourceIndex + r).Line);

                                _ReceivedItem.BackColor = Color.LightGreen;
                                _ReceivedItem.SubItems.Add(Comparison.Destination.GetByIndex(S.DestIndex + r).Line);

                                ltvExpected.Items.Add(_ExpectedItem);
                                ltvReceived.Items.Add(_ReceivedItem);

                                x++;
                            }
                            break;

                        case DiffResultSpanStatus.AddDestination:
                            for (int r = 0; r < S.Length; r++){
                                _ExpectedItem = new ListViewItem(x.ToString("000"));
                                _ReceivedItem = new ListViewItem(x.ToString("000"));

                                _ExpectedItem.BackColor = Color.LightGray;
                                _ExpectedItem.SubItems.Add(string.Empty);

                                _ReceivedItem.BackColor = Color.LightYellow;
                                _ReceivedItem.SubItems.Add(Comparison.Destination.GetByIndex(S.DestIndex + r).Line);

                                ltvExpected.Items.Add(_ExpectedItem);
                                ltvReceived.Items.Add(_ReceivedItem);

                                x++;
                            }
                            break;

                        case DiffResultSpanStatus.Replace:
                            for (int r = 0; r < S.Length; r++){
                                _ExpectedItem = new ListViewItem(x.ToString("000"));
                                _ReceivedItem = new ListViewItem(x.ToString("000"));

                                _ExpectedItem.BackColor = Color.LightCoral;
                                _ExpectedItem.SubItems.Add(Comparison.Source.GetByIndex(S.SourceIndex + r).Line);

                                _ReceivedItem.BackColor = Color.LightCoral;
                                _ReceivedItem.SubItems.Add(Comparison.Destination.GetByIndex(S.DestIndex + r).Line);

                                ltvExpected.Items.Add(_ExpectedItem);
                                ltvReceived.Items.Add(_ReceivedItem);

                                x++;
                            }
                            break;
                    }
                }                

                // Fits the last column again after each span's rows are added.
                ltv_Resize(ltvExpected, null);
                ltv_Resize(ltvReceived, null);
            }
        }

        /// <summary>
        /// A column width of -1 or -2 asks the ListView to size the column itself. Two-column lists
        /// get -2, so their Text column is sized to the header, which for a last column means
        /// filling the remaining width. The one-column instruction list gets -1, which sizes the
        /// column to its longest entry. Lists with no items are left unchanged.
        /// </summary>
        private void ltv_Resize(object sender, EventArgs e)
        {
            if (((ListView)sender).Items.Count > 0){
                ((ListView)sender).Columns[((ListView)sender).Columns.Count - 1].Width = ((ListView)sender).Columns.Count * -1;
            }
        }

        private void frmScript_Load(object sender, EventArgs e)
        {
            ltv_Resize(ltvInstructions, null);
            ltv_Resize(ltvExpected, null);
            ltv_Resize(ltvReceived, null);
        }

        /// <summary>
        /// Export is enabled for any file that is chosen, even when parsing it reported an error.
        /// </summary>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            if (ofdScript.ShowDialog() == DialogResult.OK){
                LoadScript(ofdScript.FileName);
                btnExport.Enabled = true;
            }
        }

        /// <summary>
        /// Disables the run buttons before parsing and enables Run only when ParseScript did not
        /// throw. Then it rebuilds the instruction list and resets the time display from whatever
        /// _Script now holds.
        /// </summary>
        private void LoadScript(string _ScriptPath)
        {
            Exception _Exception = null;

            btnRun.Enabled = btnPause.Enabled = btnStop.Enabled = false;

            try{
                ParseScript(_ScriptPath);
            }
            catch (Exception ex){
                _Exception = ex;
                // The error is only shown here; the method still goes on to list the steps it has.
                MessageBox.Show(this, string.Format("Error reading script file:\n{0}", ex.Message));
            }


            if (_Exception == null){
                btnRun.Enabled = true;
                btnPause.Enabled = btnStop.Enabled = false;
            }

            // After a parse error the list shows the steps parsed so far, which _Script now holds.
            ltvInstructions.Items.Clear();

            foreach (var Instruction in _Script){
                // The Tag links the row to its step through Index, which ProgressChanged and
                // SelectedIndexChanged use.
                ltvInstructions.Items.Add(new ListViewItem(new string[] {Instruction.DisplayText}){Tag=Instruction.Index});
            }

            ltv_Resize(ltvInstructions, null);

            ResetStatusView();
        }

        /// <summary>
        /// Total time is the sum of all wait times in milliseconds, and the progress bar counts in
        /// the same unit. For example, waits of 500 and 1500 give 2000, shown as "2.00 seconds".
        /// </summary>
        private void ResetStatusView()
        {
            int _TotalTime = _Script.Sum(_S =>  _S.WaitTime);
            lblTotalTime.Text = lblRemainingTime.Text = (_TotalTime / 1000.0).ToString("0.00 seconds");
            pgbScript.Maximum = _TotalTime;
            pgbScript.Value = 0;
        }

        /// <summary>
        /// Set and cleared on the UI thread and polled by the worker between steps. btnRun_Click
        /// uses it to tell a resume from a fresh start.
        /// </summary>
        bool _PauseRequested;
        /// <summary>
        /// While paused, Run clears the pause flag, so the waiting worker continues, and gives Pause
        /// back. Otherwise it resets every step and starts a fresh run.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // Locks the list so a user selection cannot call Test on steps while the worker runs;
            // Pause unlocks it.
            ltvInstructions.Enabled = false;

            if (!_PauseRequested){
                foreach (var Instruction in _Script){
                    // Clears the results of the previous run, so that PopulateResults builds each
                    // comparison again.
                    Instruction.Reset();
                }

                foreach (ListViewItem _ListItem in ltvInstructions.Items){
                    _ListItem.BackColor = Color.White;
                }

                ResetStatusView();

                btnLoad.Enabled = btnExport.Enabled = btnRun.Enabled = false;
                btnPause.Enabled = btnStop.Enabled = true;
                bgwInstruction.RunWorkerAsync();
            }
            else{
                _PauseRequested = false;
                btnRun.Enabled = false;
                btnPause.Enabled = true;
            }
        }

        /// <summary>
        /// Runs each step in order on the worker thread. Before each step it waits while a pause is
        /// requested, checking every 100 ms, and it returns if cancellation is pending. Because of
        /// this, Stop or a failed step ends the run only after the current step is done. All UI
        /// changes go through ReportProgress messages whose first element is the action name and
        /// whose second is the step Index.
        /// </summary>
        private void bgwInstruction_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (var Instruction in _Script){
                while (_PauseRequested){
                    System.Threading.Thread.Sleep(100);

                    if (bgwInstruction.CancellationPending){
                        // This break only leaves the pause loop. The check below then ends the
                        // worker.
                        break;
                    }
                }

                if (bgwInstruction.CancellationPending){
                    return;
                }


                bgwInstruction.ReportProgress(0, new object[] { "Prepare", Instruction.Index });


                if (Instruction.IsFile){
                    bool _Success = true;
                    bgwInstruction.ReportProgress(0, new object[] {"StartUpload", Instruction.Index});

                    // Forwards each upload progress event to the UI as an "UploadProgress"
                    // message. An error event cancels the run after this step.
                    EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = (_s, _e) =>{
                        if (_e.Error){
                            _Success = false;
                            bgwInstruction.CancelAsync();
                            return;
                        }

                        bgwInstruction.ReportProgress(0, new object[] { "UploadProgress", Instruction.Index, _e });
                    };
                    // The handler is removed after the upload, so later uploads do not report
                    // through this step's closure.
                    _DeviceHelper.UploadProgress += _Progress;

                    // FileTest below receives the return value of this call.
                    _Success = _DeviceHelper.UploadProgram_CF2(Instruction.Send, SerialCommunication.BaudRates.n115200);
                    _DeviceHelper.UploadProgress -= _Progress;
                    Instruction.FileTest(_Success);


                    // For file steps the wait time is a pause after the upload, while text steps
                    // pass it to WriteAndRead.
                    System.Threading.Thread.Sleep(Instruction.WaitTime);

                    if (Instruction.Status == Instructions.InstructionStatus.Fail){
                        bgwInstruction.CancelAsync();
                    }

                    bgwInstruction.ReportProgress(0, new object[] { "EndUpload", Instruction.Index });
                }
                else{
                    // Sends the text, adding a carriage return unless the step was marked noCR,
                    // and reads the reply within the step's wait time.
                    string _ActualString = _Serial.WriteAndRead(Instruction.Send, Instruction.WaitTime, Instruction.SendCR);

                    if (string.IsNullOrEmpty(_ActualString)){
                        _ActualString = string.Empty;
                    }

                    // A null or empty reply becomes "", and Trim removes leading and trailing
                    // whitespace before the comparison.
                    _ActualString = _ActualString.Trim();
                    Instruction.Received = _ActualString;
                    // Force makes Test compare against the new reply and set Success or Fail, even
                    // when a Result exists.
                    Instruction.Test(true);

                    if (Instruction.Status == Instructions.InstructionStatus.Fail){
                        bgwInstruction.CancelAsync();
                    }
                }

                bgwInstruction.ReportProgress(0, new object[] { "Result", Instruction.Index });                
            }
        }


        /// <summary>
        /// Holds the time bar's [Value, Maximum] while the bar shows an upload's 0 to 100 percent.
        /// StartUpload fills it, and EndUpload restores the bar from it and sets it back to null.
        /// </summary>
        int[] _pgbState = null;
        private void bgwInstruction_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The message layout is [action, Index] or, for "UploadProgress", [action, Index,
            // transfer args].
            string _Action = ((object[])e.UserState)[0].ToString();
            Instructions _Instruction = _Script[((int)((object[])e.UserState)[1]) - 1];

            if (string.Compare(_Action, "Prepare") == 0){
                ltvInstructions.SelectedIndices.Clear();
                ltvInstructions.SelectedIndices.Add((_Instruction.Index - 1));
                ltvInstructions.EnsureVisible(_Instruction.Index - 1);
                ltvInstructions.Items[_Instruction.Index - 1].BackColor = Color.LightYellow;
            }
            else if (string.Compare(_Action, "Result") == 0){
                ltvInstructions.SelectedIndices.Clear();
                ltvInstructions.SelectedIndices.Add((_Instruction.Index - 1));
                ltvInstructions.EnsureVisible(_Instruction.Index - 1);

                ltvInstructions.Items[_Instruction.Index - 1].BackColor = _Instruction.Status == Instructions.InstructionStatus.Success ? Color.LightGreen : _Instruction.Status == Instructions.InstructionStatus.Fail ? Color.LightCoral : Color.White;


                // Moves the time bar by the step's own wait time. With a maximum of 2000 and a
                // first step of 500, the value becomes 500 and the label shows "1.50 seconds"
                // remaining.
                pgbScript.Value += _Instruction.WaitTime;

                int _Remaining = pgbScript.Maximum - pgbScript.Value;
                lblRemainingTime.Text = (_Remaining / 1000.0).ToString("0.00 seconds");
            }
            else if (string.Compare(_Action, "StartUpload") == 0){
                _pgbState = new int[] { pgbScript.Value, pgbScript.Maximum };

                pgbScript.Value = 0;
                pgbScript.Maximum = 100;

                // Upload percent takes over the bar until EndUpload.
                lblFilePercent.Text = "File - 0%";
            }
            else if (string.Compare(_Action, "UploadProgress") == 0){
                var _UploadProgress = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[2];

                // The label rounds and the bar truncates, so 42.7 percent shows "File - 43%" with
                // a bar value of 42.
                lblFilePercent.Text = string.Format("File - {0:0}%", _UploadProgress.PercentComplete);
                pgbScript.Value = Convert.ToInt32(Math.Floor(_UploadProgress.PercentComplete));
            }
            else if (string.Compare(_Action, "EndUpload") == 0){
                pgbScript.Value = 0;
                pgbScript.Maximum = _pgbState[1];
                pgbScript.Value = _pgbState[0];

                lblFilePercent.Text = string.Empty;
                _pgbState = null;
            }
        }

        /// <summary>
        /// Runs after the worker returns, whether all steps ran or the run was cancelled. It gives
        /// back the list and the Load, Export and Run buttons.
        /// </summary>
        private void bgwInstruction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ltvInstructions.SelectedIndices.Clear();
            ltvInstructions.Enabled = true;

            btnLoad.Enabled = btnExport.Enabled = btnRun.Enabled = true;
            btnPause.Enabled = btnStop.Enabled = false;
        }

        /// <summary>
        /// While paused, Pause is disabled and Run is enabled. Resuming therefore goes through
        /// btnRun_Click, which clears the flag. The instruction list is unlocked during a pause so
        /// that finished steps can be inspected.
        /// </summary>
        private void btnPause_Click(object sender, EventArgs e)
        {
            _PauseRequested = !_PauseRequested;

            btnPause.Enabled = !_PauseRequested;
            btnRun.Enabled = _PauseRequested;
            ltvInstructions.Enabled = _PauseRequested;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Clearing the flag makes the next Run start a fresh run rather than a resume.
            _PauseRequested = false;
            bgwInstruction.CancelAsync();
        }


        /// <summary>
        /// Asks for report type 1 (all steps) or type 2 (one step), then for a file. A null choice
        /// or a cancelled save dialog writes nothing.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            var _Choices = new List<frmChoices.Options.Items>(){new frmChoices.Options.Items(){Description = "Full report", Value = 1, Selected = true}, new frmChoices.Options.Items(){Description = "Selected Instruction", Value = 2}};
            var _ExportType = frmChoices.ShowForm(new frmChoices.Options(){Title = "Export Options", Header = "Choose the type of report to export.", Multiple = false, ChoiceItems = _Choices, DropDown = false}, true, 248);

            if (_ExportType != null){
                if (sfdExport.ShowDialog() == DialogResult.OK){
                    StringBuilder _Output = new StringBuilder();
                    int _Type = (int)_ExportType[0];

                    if (_Type == 1){
                        _Output.AppendFormat("{0} script execution full report.\r\n\r\n", Application.ProductName);
                        _Output.AppendFormat("File: {0}\r\n", ofdScript.FileName);

                        // The run counts as failed if any step failed. With no failure but at
                        // least one untested step, it is "Incomplete", so 2 successes and 1
                        // untested step give "Incomplete".
                        bool _Success = _Script.Count(_C => _C.Status == Instructions.InstructionStatus.Fail) == 0;

                        if (_Success && _Script.Count(_C => _C.Status == Instructions.InstructionStatus.Initial) > 0){
                            _Output.AppendFormat("Result: {0}.\r\n\r\n", "Incomplete");
                        }
                        else{
                            _Output.AppendFormat("Result: {0}.\r\n\r\n", _Success ? "Completed successfully" : "Failed");
                        }

                        _Output.AppendFormat("Details: [{0} step{1}]\r\n\r\n", _Script.Count, (_Script.Count == 1) ? string.Empty : "s");

                        foreach (Instructions _Instruction in _Script){
                            _Output.AppendFormat("Step {0}: {1}.\r\n", _Instruction.Index, _Instruction.Status == Instructions.InstructionStatus.Success ? "Completed successfully" : _Instruction.Status == Instructions.InstructionStatus.Fail ? "Failed" : "Not tested");

                            // Untested steps get only their status line.
                            if (_Instruction.Status != Instructions.InstructionStatus.Initial){
                                _Output.AppendFormat("->Data sent:{0}\r\n", _Instruction.IsFile ? " [File]" : string.Empty);
                                _Output.AppendLine(_Instruction.Send);

                                if (!_Instruction.IsFile){
                                    _Output.AppendLine("->Response received:");
                                    _Output.AppendLine(_Instruction.Received);

                                    // The expected text is written only for failed steps, to set
                                    // it beside the wrong reply.
                                    if (_Instruction.Status == Instructions.InstructionStatus.Fail){
                                        _Output.AppendLine("->Expected response:");
                                        _Output.AppendLine(_Instruction.ExpectedReceive);
                                    }
                                }
                            }

                            _Output.AppendLine();
                        }
                    }
                    else if (_Type == 2){
                        if (ltvInstructions.SelectedIndices.Count == 0){
                            // With nothing selected, the last step is selected. This raises
                            // SelectedIndexChanged, which fills the two result lists for that step
                            // before they are written below.
                            ltvInstructions.SelectedIndices.Add(ltvInstructions.Items.Count - 1);
                        }

                        _Output.AppendFormat("{0} script execution single instruction report.\r\n\r\n", Application.ProductName);
                        _Output.AppendFormat("File: {0}\r\n\r\n", ofdScript.FileName);

                        // The list row index is the step's position, so it indexes _Script
                        // directly.
                        Instructions _Instruction = _Script[ltvInstructions.SelectedIndices[0]];

                        _Output.AppendFormat("Step {0} of {2}: {1}.\r\n", _Instruction.Index, _Instruction.Status == Instructions.InstructionStatus.Success ? "Completed successfully" : _Instruction.Status == Instructions.InstructionStatus.Fail ? "Failed" : "Not tested", _Script.Count);
                        _Output.AppendFormat("->Data sent:{0}\r\n", _Instruction.IsFile ? " [File]" : string.Empty);
                        _Output.AppendLine(_Instruction.Send);

                        if (!_Instruction.IsFile){
                            _Output.AppendLine("->Expected response:");

                            // Takes the rows as shown, each as "row number<TAB>text", rather than
                            // the raw ExpectedReceive string.
                            foreach (ListViewItem _Item in ltvExpected.Items){
                                _Output.AppendFormat("{0}\t", _Item.Text);
                                _Output.AppendLine(_Item.SubItems[1].Text);
                            }
                            

                            if (_Instruction.Status != Instructions.InstructionStatus.Initial){
                                _Output.AppendLine("->Response received:");

                                foreach (ListViewItem _Item in ltvReceived.Items){
                                    _Output.AppendFormat("{0}\t", _Item.Text);
                                    _Output.AppendLine(_Item.SubItems[1].Text);
                                }                                
                            }
                        }

                        _Output.AppendLine();
                    }

                    // Replaces any existing file at the chosen path.
                    using (StreamWriter sw = new StreamWriter(sfdExport.FileName)){
                        sw.Write(_Output.ToString());
                        sw.Flush();
                        sw.Close();
                    }                    
                }
            }
        }

        private void btnCopyExpected_Click(object sender, EventArgs e)
        {
            CopyListViewText(ltvExpected);
        }

        private void btnCopyActual_Click(object sender, EventArgs e)
        {
            CopyListViewText(ltvReceived);
        }

        /// <summary>
        /// Writes one "row number&lt;TAB&gt;text" line per row. Every row in the two result lists
        /// gets exactly one subitem in PopulateResults, so SubItems[1] exists.
        /// </summary>
        private void CopyListViewText(ListView ltv)
        {
            StringBuilder _Builder = new StringBuilder();

            foreach (ListViewItem _Item in ltv.Items){
                _Builder.AppendFormat("{0}\t", _Item.Text);
                _Builder.AppendLine(_Item.SubItems[1].Text);
            }

            ControlHelper.SendToClipboard(_Builder.ToString());
        }

        /// <summary>
        /// One script step: what to send, how long to wait, the expected and received text, and the
        /// outcome. Status changes only through Test, FileTest and Reset.
        /// </summary>
        class Instructions
        {
            public enum InstructionStatus{
                Initial,
                Success,
                Fail
            }

            InstructionStatus _Status;

            public string Send { get; set; }
            public bool SendCR { get; set; }
            public string ExpectedReceive { get; set; }
            public string Received { get; set; }
            public int WaitTime { get; set; }
            public bool IsFile { get; set; }
            /// <summary>
            /// Set by ParseScript in this form; other code can only read it.
            /// </summary>
            public int Index { get; internal set; }
            public Diff.DiffResults Result { get; private set; }

            /// <summary>
            /// Without Force, it builds a Result only when none exists. Force always compares
            /// against Received and sets the status. Only replaced or deleted spans fail a step, so
            /// extra received lines, such as expected "OK" and received "OK" followed by "ready",
            /// still count as a success.
            /// </summary>
            public void Test(bool Force = false)
            {
                if((Result == null) || Force){
                    Diff.DiffResults _Result = new Diff.DiffResults();

                    if ((_Status == InstructionStatus.Initial) && !Force){
                        // An untested step is compared with itself, which gives only unchanged
                        // spans, so the expected text can be shown without deciding an outcome.
                        _Result = Diff.Compare(ExpectedReceive, ExpectedReceive);
                    }
                    else{
                        _Result = Diff.Compare(ExpectedReceive, Received);

                        int _Changed = _Result.Results.Count(_C => _C.Status == DiffResultSpanStatus.Replace);
                        int _Deleted = _Result.Results.Count(_C => _C.Status == DiffResultSpanStatus.DeleteSource);
                        bool _Same = (_Changed + _Deleted) == 0;

                        _Status = _Same ? InstructionStatus.Success : InstructionStatus.Fail;
                    }
                    

                    Result = _Result;
                }
            }

            /// <summary>
            /// Sets the outcome of an upload step directly, without a comparison, and leaves Result
            /// untouched.
            /// </summary>
            public void FileTest(bool IsSuccess)
            {
                _Status = IsSuccess ? InstructionStatus.Success : InstructionStatus.Fail;
            }

            /// <summary>
            /// Keeps the parsed data (Send, WaitTime, Index) and clears only the run data.
            /// </summary>
            public void Reset()
            {
                Received = null;
                Result = null;

                _Status = InstructionStatus.Initial;
            }

            public InstructionStatus Status
            {
                get{
                    return _Status;
                }
            }

            public string DisplayText
            {
                get{
                    // Step 3 with a wait of 500 shows as "3: 500 ms".
                    return string.Format("{0}: {1} ms", Index, WaitTime);
                }
            }
        }
    }
}
