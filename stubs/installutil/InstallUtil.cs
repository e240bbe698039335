// Stand-in for the installer host (Windows Installer running the custom action, or .NET's
// InstallUtil.exe) that runs WinUI's InstallerOptions. Mono's installutil.exe cannot be that host:
// it rejects /KEY=value options, never gives the installer a Context (so Context.Parameters is
// out of reach), runs Install for /u as well, and Mono's InstallContext would turn "1" into "true"
// and lower-case every value. This host does what InstallUtil does for the calls the project
// makes: each [RunInstaller(true)] Installer of the given assembly gets a Context whose Parameters
// hold the /KEY=value options as given, then
//   InstallUtil /KEY=value ... ASSEMBLY             Install, then Commit (Rollback if Install throws)
//   InstallUtil /u /KEY=value ... ASSEMBLY          Uninstall
//   InstallUtil /rollback /KEY=value ... ASSEMBLY   Install, then Rollback, as when a later step of
//                                                   the installation fails
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
    static class Program
    {
        static int Main(string[] args)
        {
            string _Action = "install";
            InstallContext _Context = new InstallContext();
            List<string> _Assemblies = new List<string>();

            foreach (string _Arg in args)
            {
                // On Linux an absolute path starts with "/" as options do: a file is the assembly.
                if ((!_Arg.StartsWith("/") && !_Arg.StartsWith("-")) || System.IO.File.Exists(_Arg))
                {
                    _Assemblies.Add(_Arg);
                }
                else if (string.Compare(_Arg.Substring(1), "u", true) == 0 || string.Compare(_Arg.Substring(1), "uninstall", true) == 0)
                {
                    _Action = "uninstall";
                }
                else if (string.Compare(_Arg.Substring(1), "rollback", true) == 0)
                {
                    _Action = "rollback";
                }
                else
                {
                    int _Equals = _Arg.IndexOf('=');
                    _Context.Parameters[_Equals < 0 ? _Arg.Substring(1) : _Arg.Substring(1, _Equals - 1)] = _Equals < 0 ? string.Empty : _Arg.Substring(_Equals + 1);
                }
            }

            if (_Assemblies.Count == 0)
            {
                Console.Error.WriteLine("Usage: InstallUtil [/u | /rollback] [/KEY=value ...] ASSEMBLY");
                return 1;
            }

            foreach (string _Path in _Assemblies)
            {
                _Context.Parameters["assemblypath"] = System.IO.Path.GetFullPath(_Path);
                foreach (Type _Type in Assembly.LoadFrom(_Path).GetTypes())
                {
                    RunInstallerAttribute _Run = (RunInstallerAttribute)Attribute.GetCustomAttribute(_Type, typeof(RunInstallerAttribute));
                    if (!_Type.IsSubclassOf(typeof(Installer)) || _Run == null || !_Run.RunInstaller)
                    {
                        continue;
                    }

                    Installer _Installer = (Installer)Activator.CreateInstance(_Type);
                    _Installer.Context = _Context;
                    Hashtable _State = new Hashtable();
                    Console.WriteLine("{0}: {1}", _Type.FullName, _Action);

                    if (_Action == "uninstall")
                    {
                        _Installer.Uninstall(_State);
                        continue;
                    }

                    try
                    {
                        _Installer.Install(_State);
                    }
                    catch (Exception _Exception)
                    {
                        Console.Error.WriteLine(_Exception.Message);
                        _Installer.Rollback(_State);
                        return 1;
                    }

                    if (_Action == "rollback")
                    {
                        _Installer.Rollback(_State);
                    }
                    else
                    {
                        _Installer.Commit(_State);
                    }
                }
            }
            return 0;
        }
    }
}
