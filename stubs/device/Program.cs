// Stand-in for the instrument (a RentaTor moored profiler running PicoDOS) that TorsaNex talks to on
// its serial port: there is no instrument here. It sits on one end of a socat pseudo-terminal pair
// (device.sh starts it; the programs open the other end as COM1) and answers as the project's code
// expects (DeviceHelper.cs, SerialCommunication.cs and frmMain.UpdateStatusBar of both programs):
// echoes 10-20 ms late, each answer in one write with its prompt as the very last bytes, CRLF.
//
// Usage: dotnet Device.dll PTY [--config MMP1] [--serial SN12345] [--password admin]
//
// What it understands, typed in the terminal:
//   Main menu (Selection  [ ] ? ): Enter or Ctrl+C shows the menu with the device's clock, the
//     configuration and the serial number; 4 puts it to sleep; q asks for the admin password and
//     enters PicoDOS (C:\>), a wrong password answers "Incorrect password".
//   Asleep: three Ctrl+C in a row wake it to the menu; anything else is answered "?".
//   PicoDOS (C:\>): LOAD baud start size (CF2 upload, the data is kept in load.bin),
//     LO ;B3 (TT8 S-record upload, the records are kept in srec.txt), G and D:PROFILER (run the
//     program: back to the menu), GS D:PROFILER (run it, save it, back to C:\>).
//   In the menu and in PicoDOS:
//     xsend FILE   the device sends FILE by X-Modem (lrzsz sx): then start "X-Modem receive".
//     xrecv FILE   the device receives FILE by X-Modem (lrzsz rx): then start "X-Modem send".
//   Files are read and written in the current folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Device
{
    public static class Program
    {
        #region Types

        private enum States { Menu, Password, Pico, Asleep, Load, Blocks, Zeros, SRecords, SRecordsEnd }

        #endregion Types

        #region Fields

        private const string PICO = "C:\\>";

        private static string _PtyPath;
        private static FileStream _Port;
        private static string _Config = "MMP1";
        private static string _Serial = "SN12345";
        private static string _Password = "admin";

        private static States _State = States.Menu;
        private static StringBuilder _Line = new StringBuilder();
        private static int _CtrlC;
        private static DateTime _LastRead = DateTime.Now;
        private static int _LoadSize;
        private static List<byte> _Block = new List<byte>();
        private static MemoryStream _Loaded;
        private static int _Zeros;
        private static List<string> _Records;
        private static string[] _Transfer;
        private static readonly Random _Random = new Random();

        #endregion Fields

        public static void Main(string[] args)
        {
            _PtyPath = args[0];
            for (int i = 1; i < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--config": _Config = args[i + 1]; break;
                    case "--serial": _Serial = args[i + 1]; break;
                    case "--password": _Password = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            _Port = new FileStream(_PtyPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Log("ready on " + _PtyPath);

            byte[] _Buffer = new byte[4096];
            int _Count;
            while ((_Count = Read(_Buffer)) > 0)
            {
                // A transfer the host gave up (cancel) leaves the device waiting: after 10 s of
                // silence it is back in PicoDOS.
                if (_State >= States.Load && (DateTime.Now - _LastRead).TotalSeconds > 10)
                {
                    Log("transfer abandoned");
                    _State = States.Pico;
                }
                _LastRead = DateTime.Now;

                StringBuilder _Reply = new StringBuilder();
                for (int i = 0; i < _Count && _Transfer == null; i++)
                    Handle(_Buffer[i], _Reply);

                if (_Reply.Length > 0)
                {
                    Thread.Sleep(_Random.Next(10, 21));
                    _Port.Write(Encoding.Latin1.GetBytes(_Reply.ToString()));
                    _Port.Flush();
                }
                if (_Transfer != null)
                    RunTransfer();
            }
            Log("port closed");
        }

        #region Protocol

        private static void Handle(byte b, StringBuilder Reply)
        {
            switch (_State)
            {
                case States.Asleep:
                    if (b == 3 && ++_CtrlC == 3)
                    {
                        Log("woken");
                        _State = States.Menu;
                        Reply.Append("^C" + Menu());
                    }
                    else
                    {
                        if (b != 3)
                            _CtrlC = 0;
                        Reply.Append('?');
                    }
                    break;

                case States.Load:
                    if (b == '+')
                    {
                        _State = States.Blocks;
                        Reply.Append('=');
                    }
                    break;

                case States.Blocks:
                    // Each block: 2-byte big-endian length, the data, 2 status bytes.
                    _Block.Add(b);
                    if (_Block.Count >= 4 && _Block.Count == 4 + (_Block[0] << 8 | _Block[1]))
                    {
                        _Loaded.Write(_Block.ToArray(), 2, _Block.Count - 4);
                        _Block.Clear();
                        Reply.Append('=');
                        if (_Loaded.Length >= _LoadSize)
                        {
                            File.WriteAllBytes("load.bin", _Loaded.ToArray());
                            Log("loaded " + _Loaded.Length + " bytes into load.bin");
                            _State = States.Zeros;
                            _Zeros = 0;
                        }
                    }
                    break;

                case States.Zeros:
                    // Three zero bytes end the upload, each answered; the last with the prompt.
                    if (b == 0)
                    {
                        Reply.Append(++_Zeros < 3 ? "\r\n" : "\r\n" + PICO);
                        if (_Zeros == 3)
                            _State = States.Pico;
                    }
                    break;

                case States.SRecords:
                    if (b == 0xFF)
                    {
                        File.WriteAllLines("srec.txt", _Records);
                        Log("loaded " + _Records.Count + " S records into srec.txt");
                        _State = States.SRecordsEnd;
                    }
                    else if (b == '\r')
                    {
                        if (_Line.Length > 0)
                            _Records.Add(_Line.ToString());
                        _Line.Clear();
                    }
                    else if (b != '\n')
                        _Line.Append((char)b);
                    break;

                case States.SRecordsEnd:
                    // 0xFF 0x25 ends the records: the 0x25 is echoed alone (the host reads one byte
                    // and discards the rest, after which .NET raises DataReceived again only once
                    // more bytes have come than were discarded); Y runs the program.
                    if (b == 0x25)
                        Reply.Append('%');
                    else if (b == 'Y')
                    {
                        _State = States.Pico;
                        Reply.Append("\r\n" + PICO);
                    }
                    break;

                default:
                    // A command line in the menu, at the password prompt or in PicoDOS.
                    if (b == 3)
                    {
                        _Line.Clear();
                        if (_State == States.Password)
                            _State = States.Menu;
                        Reply.Append("^C" + (_State == States.Pico ? "\r\n" + PICO : Menu()));
                    }
                    else if (b == '\r')
                    {
                        Reply.Append(Command(_Line.ToString().Trim()));
                        _Line.Clear();
                    }
                    else if (b == 8 || b == 127)
                    {
                        if (_Line.Length > 0)
                        {
                            _Line.Length--;
                            Reply.Append("\b \b");
                        }
                    }
                    else if (b != '\n')
                    {
                        _Line.Append((char)b);
                        Reply.Append(_State == States.Password ? '*' : (char)b);
                    }
                    break;
            }
        }

        private static string Command(string Line)
        {
            Log(_State + ": " + (_State == States.Password ? new string('*', Line.Length) : Line));
            string[] _Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (_State != States.Password && _Words.Length == 2 && (_Words[0] == "xsend" || _Words[0] == "xrecv"))
                return Transfer(_Words[0] == "xsend", _Words[1]);

            switch (_State)
            {
                case States.Password:
                    if (Line == _Password)
                    {
                        _State = States.Pico;
                        return "\r\nPicoDOS\r\n" + PICO;
                    }
                    _State = States.Menu;
                    return "\r\nIncorrect password" + Menu();

                case States.Menu:
                    if (Line == "4")
                    {
                        _State = States.Asleep;
                        _CtrlC = 0;
                        return "\r\nSuspended ... ";
                    }
                    if (Line == "q" || Line == "Q")
                    {
                        _State = States.Password;
                        return "\r\nPassword: ";
                    }
                    return Menu();

                default:
                    if (_Words.Length == 4 && _Words[0] == "LOAD")
                    {
                        // LOAD baud start size, all hexadecimal.
                        _LoadSize = Convert.ToInt32(_Words[3], 16);
                        Log(string.Format("LOAD at {0} baud to 0x{1}, {2} bytes", Convert.ToInt32(_Words[1], 16), _Words[2], _LoadSize));
                        _Loaded = new MemoryStream();
                        _Block.Clear();
                        _State = States.Load;
                        return "\r+";
                    }
                    if (_Words.Length > 0 && _Words[0] == "LO")
                    {
                        _Records = new List<string>();
                        _State = States.SRecords;
                        return "\r\nWaiting for S Records ...";
                    }
                    if (Line == "G" || Line == "D:PROFILER")
                    {
                        _State = States.Menu;
                        return Menu();
                    }
                    if (Line == "GS D:PROFILER")
                        return Menu() + "\r\nD:PROFILER saved\r\n" + PICO;
                    return (Line.Length == 0 ? "\r\n" : "\r\nUnknown command: " + Line + "\r\n") + PICO;
            }
        }

        /// <summary>
        /// The main-menu block: clock, configuration (with the space after it) and serial number in the
        /// places frmMain.UpdateStatusBar reads them, the date line padded to 30 characters.
        /// </summary>
        private static string Menu()
        {
            const string RULE = "______________________________\r\n";
            return "\r\nRentaTor Research Laboratories, Inc.\r\n" +
                "Moored Profiler Firmware 5.00\r\n" +
                "S/N: " + _Serial + "\r\n" +
                RULE + "Config: " + _Config + " \r\n" +
                RULE + "Main Menu\r\n" +
                RULE + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture).PadRight(30) + "\r\n" +
                "<4> Sleep           <Q> PicoDOS\r\n" +
                "Selection  [ ] ? ";
        }

        #endregion Protocol

        #region X-Modem

        private static string Transfer(bool Send, string FileName)
        {
            if (Send && !File.Exists(FileName))
                return "\r\nNo file " + FileName + "\r\n" + (_State == States.Pico ? PICO : "Selection  [ ] ? ");

            _Transfer = new string[] { Send ? "sx -k -b" : "rx -c -b -U", FileName };
            return Send
                ? "\r\nSending " + FileName + " (" + new FileInfo(FileName).Length + " bytes) by X-Modem: start the X-Modem receive.\r\n"
                : "\r\nReady to receive " + FileName + " by X-Modem: start the X-Modem send.\r\n";
        }

        /// <summary>
        /// Hands the pty to lrzsz (through socat) until the transfer ends; nothing is sent after it.
        /// </summary>
        private static void RunTransfer()
        {
            ProcessStartInfo _Start = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
            _Start.ArgumentList.Add("-c");
            // Through socat's pipe: lrzsz flushes its terminal on exit, which on the pty itself would drop its last ACK.
            _Start.ArgumentList.Add("exec socat FILE:\"$0\",raw,echo=0 EXEC:\"" + _Transfer[0] + " $1\"");
            _Start.ArgumentList.Add(_PtyPath);
            _Start.ArgumentList.Add(_Transfer[1]);
            using (Process _Process = Process.Start(_Start))
            {
                _Process.WaitForExit();
                Log(_Transfer[0] + " " + _Transfer[1] + " ended with " + _Process.ExitCode);
            }
            _Transfer = null;
        }

        #endregion X-Modem

        #region Port

        private static int Read(byte[] Buffer)
        {
            try
            {
                return _Port.Read(Buffer, 0, Buffer.Length);
            }
            catch (IOException)
            {
                return 0;
            }
        }

        private static void Log(string Text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + Text);
        }

        #endregion Port
    }
}
