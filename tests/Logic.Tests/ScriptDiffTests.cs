using System;
using System.Linq;
using System.Reflection;
using WinUI;
using Xunit;

namespace Logic.Tests
{
    [Collection("WinForms")]
    public class ScriptDiffTests
    {
        /// <summary>
        /// A script step as frmScript runs it: its expected text, the trimmed reply, Test(true).
        /// </summary>
        private static string RunStep(string Expected, string Received)
        {
            Type _Type = typeof(frmScript).GetNestedType("Instructions", BindingFlags.NonPublic);
            object _Instruction = Activator.CreateInstance(_Type, true);
            _Type.GetProperty("ExpectedReceive").SetValue(_Instruction, Expected);
            _Type.GetProperty("Received").SetValue(_Instruction, Received);
            _Type.GetMethod("Test").Invoke(_Instruction, new object[] { true });
            return _Type.GetProperty("Status").GetValue(_Instruction).ToString();
        }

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

        [Fact]
        public void ParsedStepPassesAgainstTheDevicesReply()
        {
            string _Path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(_Path, "--MRLsend 500 noCR\nG\n--MRLreceive\nMain Menu\nSelection  [ ] ?\n--MRLsend 100\n\n");
            // Only ParseScript runs, so the form is not built.
            object _Form = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(frmScript));
            GC.SuppressFinalize(_Form);
            try
            {
                typeof(frmScript).GetMethod("ParseScript", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_Form, new object[] { _Path });
                object _Step = ((System.Collections.IList)typeof(frmScript).GetField("_Script", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Form))[0];
                Type _Type = _Step.GetType();
                Assert.Equal("G", _Type.GetProperty("Send").GetValue(_Step));
                _Type.GetProperty("Received").SetValue(_Step, "G\r\nMain Menu\r\nSelection  [ ] ?");
                _Type.GetMethod("Test").Invoke(_Step, new object[] { true });
                Assert.Equal("Success", _Type.GetProperty("Status").GetValue(_Step).ToString());
            }
            finally
            {
                System.IO.File.Delete(_Path);
            }
        }

        [Fact]
        public void SpansCoverBothSidesInOrder()
        {
            Diff.DiffResults _Result = Diff.Compare("A\nB\nC\nD", "X\r\nA\r\nC\r\nY\r\nZ");

            Assert.Equal(new[] { "AddDestination -1 0 1", "NoChange 0 1 1", "DeleteSource 1 -1 1", "NoChange 2 2 1", "Replace 3 3 1", "AddDestination -1 4 1" },
                _Result.Results.Select(_S => string.Format("{0} {1} {2} {3}", _S.Status, _S.SourceIndex, _S.DestIndex, _S.Length)).ToArray());
            Assert.Equal("D", _Result.Source.GetByIndex(3).Line);
            Assert.Equal("Y", _Result.Destination.GetByIndex(3).Line);
        }
    }
}
