using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ADCUnit.Units;

namespace ADCUnit
{
    internal class CommandLine
    {
        public static void ConsoleMain(IList<string> args)
        {
            var commandLine = new ADCCommandLine();
            // The int returned by Run becomes the process exit code; Main returns void, so this is
            // how a shell or script sees success (0), bad arguments (1) or failed tests (8).
            Environment.ExitCode = commandLine.Run(args);
        }

        /// <summary>
        /// Holds every parsed option in instance fields, so one instance serves one Run call.
        /// </summary>
        private class ADCCommandLine
        {
            private const string FlagVerbose = "--verbose";
            private const string FlagAutoTests = "--auto";

            /// <summary>
            /// Commands and flags are compared after trimming and lowering, so `TEST` or `
            /// --Verbose ` also match.
            /// </summary>
            private const string CommandTest = "test";
            private const string CommandShow = "show";

            /// <summary>
            /// Options carry their value after the colon; the prefix is matched ignoring case but
            /// the value keeps the argument's case, e.g. `-Output:Html` sets _output to `Html`.
            /// </summary>
            private const string OptionOutput = "-output:";
            private const string OptionFixture = "-fixture:";

            /// <summary>
            /// Stays empty until InitArgs finds that the last argument is an existing directory; it
            /// is then an absolute path.
            /// </summary>
            private string _adcDirPath = "";
            private string _output = "";
            private string _fixture = "";

            // ReSharper disable InconsistentNaming
            private FrmADCUnitTests _formUnitTests;
            // ReSharper restore InconsistentNaming

            private CommandType _command;
            private bool _verbose;
            private bool _autoTests;

            private List<TestData> _testDataCollection;

            /// <summary>
            /// Test is the first member and so the default of _command: when no command word is
            /// given, Run runs the tests.
            /// </summary>
            private enum CommandType
            {
                Test,
                Show
            }

            /// <summary>
            /// Each value is the process exit code for one outcome; Success must stay 0, because
            /// InitTestsCollection relies on FirstOrDefault yielding default(ExitCode), which is 0,
            /// when every file loads.
            /// </summary>
            [Flags]
            enum ExitCode
            {
                Success = 0,
                InvalidArgs = 1,
                ADCDirNotFound = 2,
                ConfigFileNotFound = 3,
                TestsDirNotFound = 4,
                UnitsDirNotFound = 5,
                NoTests = 6,
                CannotLoadTestFile = 7,
                TestFailed = 8,
                CannotLoadFixtureFile = 9,
                ShowWithError = 10,
                CannotLoadADC = 11,
            }

            /// <summary>
            /// The colour is reset after each write so later plain Console output is not tinted.
            /// </summary>
            static void WriteLineIn(ConsoleColor color, string text)
            {
                Console.ForegroundColor = color;
                Console.WriteLine(text);
                Console.ResetColor();
            }

            static void WriteIn(ConsoleColor color, string text)
            {
                Console.ForegroundColor = color;
                Console.Write(text);
                Console.ResetColor();
            }

            static void WriteLineGreen(string text)
            {
                WriteLineIn(ConsoleColor.Green, text);
            }

            static void WriteGreen(string text)
            {
                WriteIn(ConsoleColor.Green, text);
            }

            static void WriteLineRed(string text)
            {
                WriteLineIn(ConsoleColor.Red, text);
            }

            static void WriteRed(string text)
            {
                WriteIn(ConsoleColor.Red, text);
            }

            static void WriteLineYellow(string text)
            {
                WriteLineIn(ConsoleColor.Yellow, text);
            }

            static void WriteYellow(string text)
            {
                WriteIn(ConsoleColor.Yellow, text);
            }

            /// <summary>
            /// Unlike the coloured WriteLine helpers this writes to standard error, so error text
            /// still shows when standard output is redirected.
            /// </summary>
            static void WriteError(string text)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(text);
                Console.ResetColor();
            }

            /// <summary>
            /// Prints the messages built by the Add*Message helpers: red entries always go to
            /// standard error, other colours are printed only with --verbose, and entries lacking
            /// either key are skipped. A trailing blank line follows unless the list is empty.
            /// </summary>
            void WriteMessages(ICollection<Hashtable> messages)
            {
                if (messages.Count == 0)
                {
                    return;
                }
                foreach (Hashtable message in messages)
                {
                    if (message.ContainsKey("color") && message.ContainsKey("message"))
                    {
                        var color = (ConsoleColor) message["color"];

                        if (_verbose || color == ConsoleColor.Red)
                        {
                            if (color == ConsoleColor.Red)
                            {
                                WriteError(message["message"].ToString());
                            }
                            else
                            {
                                WriteLineIn(color, message["message"].ToString());
                            }
                        }
                    }
                }
                Console.WriteLine("");
            }

            /// <summary>
            /// Every argument is scanned; unknown ones are ignored, and a later command or option
            /// overwrites an earlier one. The path is always taken from the last argument, even if
            /// that argument also matched a command or flag. args must hold at least one element,
            /// since Last throws on an empty list; Main only enters console mode when there is one.
            /// </summary>
            private ExitCode InitArgs(IList<string> args)
            {
                foreach (string arg in args)
                {
                    string param = arg.Trim().ToLowerInvariant();

                    switch (param)
                    {
                        case CommandTest:
                            _command = CommandType.Test;
                            break;
                        case CommandShow:
                            _command = CommandType.Show;
                            break;
                        case FlagVerbose:
                            _verbose = true;
                            break;
                        case FlagAutoTests:
                            _autoTests = true;
                            break;
                        default:
                            // Also reached for the path argument, which matches neither prefix and
                            // so changes nothing.
                            if (arg.StartsWith(OptionOutput, true, CultureInfo.InvariantCulture))
                            {
                                _output = arg.Substring(OptionOutput.Length);
                            }
                            else if (arg.StartsWith(OptionFixture, true, CultureInfo.InvariantCulture))
                            {
                                _fixture = arg.Substring(OptionFixture.Length);
                            }
                            break;
                    }
                }

                string adcParam = args.Last().Trim().ToLowerInvariant();

                // When the last argument is not an existing directory the usage text is printed
                // and InvalidArgs (1) returned, so neither command runs.
                if (Directory.Exists(adcParam))
                {
                    // The untrimmed-case original is kept so the path's case is preserved; only
                    // the existence check used the lowered copy. It is made absolute, because Mono
                    // reads the backslashes appended to it as separators only in a rooted path.
                    _adcDirPath = Path.GetFullPath(args.Last().Trim());
                }
                else
                {
                    Console.Error.WriteLine("Invalid command line arguments. Expected:");
                    Console.Error.WriteLine("\tADCUnit.exe [Command][Options][Flags] <path>");
                    Console.Error.WriteLine("\t[Command]");
                    Console.Error.WriteLine("\t\ttest\tRun the unit test");
                    Console.Error.WriteLine("\t\tshow\tShow the source code of the ADC");
                    Console.Error.WriteLine("\t[Options]");
                    Console.Error.WriteLine("\t\t-output:<output_name>\tOutput to use for `show` command");
                    Console.Error.WriteLine("\t\t-fixture:<fixture_filename>\t\tName of the fixture file to use for `show` command");
                    Console.Error.WriteLine("\t[Flags]");
                    Console.Error.WriteLine("\t\t--verbose\tVerbose output (for `test` command)");
                    Console.Error.WriteLine("\t\t--auto\t\tAuto-generated tests which validate all ADC outputs");
                    Console.Error.WriteLine("\t<path> Path of the ADC directory");
                    return ExitCode.InvalidArgs;
                }
                return ExitCode.Success;
            }

            void InitEngine()
            {
                _formUnitTests = new FrmADCUnitTests(true);
            }

            /// <summary>
            /// An argument error is returned as is; otherwise the result of RunTests or Show
            /// becomes the exit code unchanged.
            /// </summary>
            public int Run(IList<string> args)
            {
                ExitCode exitCode = InitArgs(args);
                if (exitCode != ExitCode.Success)
                {
                    return (int) exitCode;
                }

                if (_command == CommandType.Test)
                {
                    return (int) RunTests();
                }
                return (int) Show();
            }

            /// <summary>
            /// All tests run first and the report follows, so the progress characters appear only
            /// after the last test has finished. The summary is red if any test failed, else yellow
            /// if any was not run, else green; only failures turn the exit code into TestFailed, so
            /// tests that were not run still leave 0.
            /// </summary>
            ExitCode RunTests()
            {
                ExitCode exitCode = InitTestsCollection();

                if (exitCode != ExitCode.Success)
                {
                    return exitCode;
                }

                InitEngine();

                for (int i = 0; i < _testDataCollection.Count; i++)
                {
                    RunTest(i);
                }

                int nbSuccess = 0;
                int nbFailed = 0;
                int nbNoRun = 0;
                double timeExec = 0;
                var messages = new List<Hashtable>();
                int assertCount = 0;
                foreach (TestData testData in _testDataCollection)
                {
                    ITestResult result = testData.Result;

                    // A TestData whose Test is null is skipped by RunTest and keeps WasRun false,
                    // so it is counted here as not run.
                    if (!testData.WasRun || result == null)
                    {
                        WriteYellow("N");
                        ++nbNoRun;
                        AddNoRunMessage(messages, testData);
                    }
                    else
                    {
                        if (result.Success)
                        {
                            WriteGreen(".");
                            ++nbSuccess;
                            AddSuccessMessage(messages, testData);
                        }
                        else
                        {
                            WriteRed("F");
                            ++nbFailed;
                            AddFailMessage(messages, testData);
                        }
                        // Time and assertions add up only for tests that ran; the printed total is
                        // the sum of each result's Duration, not the elapsed time of the whole
                        // run.
                        timeExec += result.Duration;
                        assertCount += result.AssertCount;
                    }
                }

                Console.WriteLine("");

                WriteMessages(messages);

                Console.WriteLine("");

                Console.WriteLine("Finished in {0} milliseconds", timeExec);

                // Example: 5 tests, one not run, one failed: the line reads `4/5 tests runs, ... 3
                // success, 1 failures`, is shown in red, and the method returns TestFailed (8).
                string line = string.Format("{0}/{1} tests runs, {2} assertions, {3} success, {4} failures",
                    _testDataCollection.Count - nbNoRun,
                    _testDataCollection.Count,
                    assertCount,
                    nbSuccess, nbFailed);

                if (nbFailed > 0)
                {
                    WriteLineRed(line);
                }
                else if (nbNoRun > 0)
                {
                    WriteLineYellow(line);
                }
                else
                {
                    WriteLineGreen(line);
                }

                if (nbFailed > 0)
                {
                    return ExitCode.TestFailed;
                }
                return ExitCode.Success;
            }

            /// <summary>
            /// A struct, so reading it from the list yields a copy; RunTest must write the changed
            /// copy back.
            /// </summary>
            struct TestData
            {
                public ITest Test;
                public ITestResult Result;
                public bool WasRun;
                public string Name;
                public string FileName;
            }

            void RunTest(int index)
            {
                TestData testData = _testDataCollection[index];

                if (testData.Test == null)
                {
                    return;
                }

                ITest test = testData.Test;

                // Each test gets a fresh ADCEngine, but all of them wrap the same ADCEngineTester
                // of the one form built in InitEngine.
                testData.Result = test.Run(new ADCEngine(_formUnitTests.ADCEngineTester));
                testData.WasRun = true;
                // Without this write-back the result and WasRun would stay on the local copy, and
                // every test would be reported as not run.
                _testDataCollection[index] = testData;
            }

            /// <summary>
            /// Rebuilds the collection from scratch. Checks run in order, ADC directory,
            /// Config.xml, then, unless --auto, Tests and Tests\Units, and the first missing one
            /// sets the exit code. The Cases folder is optional and is loaded only when present.
            /// </summary>
            private ExitCode InitTestsCollection()
            {
                _testDataCollection = new List<TestData>();

                if (_adcDirPath == "" || !Directory.Exists(_adcDirPath))
                {
                    WriteError(string.Format("No such directory `{0}`", _adcDirPath));
                    return ExitCode.ADCDirNotFound;
                }

                // Config.xml is needed in both modes; its path is handed to every Tester.Load
                // call.
                string configFilePath = _adcDirPath + "\\Config.xml";

                if (!File.Exists(configFilePath))
                {
                    WriteError(string.Format("Config.xml file was not found int `{0}`", _adcDirPath));
                    return ExitCode.ConfigFileNotFound;
                }

                if (!_autoTests)
                {
                    string testsDirPath = _adcDirPath + "\\Tests\\";

                    if (!Directory.Exists(testsDirPath))
                    {
                        Console.Error.WriteLine("No such directory `{0}`", testsDirPath);
                        return ExitCode.TestsDirNotFound;
                    }

                    string unitsDirPath = testsDirPath + "Units\\";
                    if (!Directory.Exists(unitsDirPath))
                    {
                        WriteError(string.Format("No such directory `{0}`", unitsDirPath));
                        return ExitCode.UnitsDirNotFound;
                    }

                    string casesDirPath = testsDirPath + "Cases\\";
                    if (Directory.Exists(casesDirPath))
                    {
                        CasesManager.LoadDefaultInstance(casesDirPath);
                    }

                    string[] files = Directory.GetFiles(unitsDirPath, "*.xml");

                    // Select is lazy, so files load one by one and loading stops at the first
                    // failure; tests from files loaded before it stay in the collection. With no
                    // failure FirstOrDefault returns default(ExitCode), which is Success. Files
                    // come in the order Directory.GetFiles returns them.
                    ExitCode codeRet = files.Select(file => AddTestInCollection(configFilePath, file)).Where(code => code != ExitCode.Success).FirstOrDefault();

                    if (codeRet != ExitCode.Success)
                    {
                        return codeRet;
                    }
                }
                else
                {
                    // Auto mode makes one Load call with an empty file name, which
                    // AddTestInCollection labels `auto`.
                    ExitCode codeRet = AddTestInCollection(configFilePath);

                    if (codeRet != ExitCode.Success)
                    {
                        return codeRet;
                    }
                }

                // Reached when the Units folder holds no XML file, or when the loaded files define
                // no tests.
                if (_testDataCollection.Count == 0)
                {
                    WriteError("No test to run");
                    return ExitCode.NoTests;
                }

                return ExitCode.Success;
            }

            /// <summary>
            /// Loads one test file against the config with a new Tester and appends its tests as
            /// not yet run. On failure the Tester's last exception message is printed if there is
            /// one, else a generic message naming the file.
            /// </summary>
            private ExitCode AddTestInCollection(string configFilePath, string file = "")
            {
                ITester tester = new Tester();

                if (!tester.Load(configFilePath, file))
                {
                    string error = tester.LastException != null ? tester.LastException.Message : "Cannot load test file `" + file + "`";
                    WriteError(error);
                    return ExitCode.CannotLoadTestFile;
                }

                string fileName = "auto";

                if (file != "")
                {
                    var fileInfo = new FileInfo(file);
                    fileName = fileInfo.Name;
                }

                // Name falls back to the test's Id when Description is empty; only the file's
                // name, not its full path, is kept for the report.
                var testsWithFileName = tester.Tests.Select(test => new TestData()
                {
                    Name = test.Description == "" ? test.Id : test.Description,
                    Test = test,
                    FileName = fileName,
                    WasRun = false
                });

                foreach (TestData testData in testsWithFileName)
                {
                    _testDataCollection.Add(testData);
                }

                return ExitCode.Success;
            }

            /// <summary>
            /// Stores a message as a Hashtable with the `color` and `message` keys that
            /// WriteMessages reads; the empty-text entries become a blank separator line after each
            /// test.
            /// </summary>
            private static void AddMessageIn(ICollection<Hashtable> messages, ConsoleColor color, string text)
            {
                messages.Add(new Hashtable()
                {
                    {"color", color},
                    {"message", text}
                });
            }

            /// <summary>
            /// Reads Result.ErrorMessage, so it must only be called for a test that ran; RunTests
            /// calls it only when the result is non-null.
            /// </summary>
            private static void AddFailMessage(ICollection<Hashtable> messages, TestData testData)
            {
                AddMessageIn(messages, ConsoleColor.Red, "FileName: " + testData.FileName);
                AddMessageIn(messages, ConsoleColor.Red, "Test: " + testData.Name);
                AddMessageIn(messages, ConsoleColor.Red, testData.Result.ErrorMessage);
                AddMessageIn(messages, ConsoleColor.Red, "");
            }

            private static void AddSuccessMessage(ICollection<Hashtable> messages, TestData testData)
            {
                AddMessageIn(messages, ConsoleColor.Green, "FileName: " + testData.FileName);
                AddMessageIn(messages, ConsoleColor.Green, "Test: " + testData.Name);
                AddMessageIn(messages, ConsoleColor.Green, "");
            }

            private static void AddNoRunMessage(ICollection<Hashtable> messages, TestData testData)
            {
                AddMessageIn(messages, ConsoleColor.Yellow, "FileName: " + testData.FileName);
                AddMessageIn(messages, ConsoleColor.Yellow, "Test: " + testData.Name);
                AddMessageIn(messages, ConsoleColor.Yellow, "Was not run");
                AddMessageIn(messages, ConsoleColor.Yellow, "");
            }

            /// <summary>
            /// Both -output and -fixture are required, the ADC must load, and the fixture must
            /// contain an arrange element before anything is compiled. The timing covers engine
            /// creation, loading, arranging and compiling, but not the printing.
            /// </summary>
            private ExitCode Show()
            {
                if (string.IsNullOrEmpty(_output) || string.IsNullOrEmpty(_fixture))
                {
                    Console.Error.WriteLine("Invalid command line arguments. The command `show` expect:");
                    Console.Error.WriteLine("\tADCUnit.exe show -output:<output_name> -fixture:<fixture_filename> <path>");
                    Console.Error.WriteLine("\t\t-output:<output_name>\tOutput to use");
                    Console.Error.WriteLine("\t\t-fixture:<fixture_filename>\t\tName of the fixture file to use");
                    Console.Error.WriteLine("\t<path> Path of the ADC directory");
                    return ExitCode.InvalidArgs;
                }

                var stopWatch = new Stopwatch();
                stopWatch.Start();

                InitEngine();

                IADCEngine engine = new ADCEngine(_formUnitTests.ADCEngineTester);
                if (!engine.LoadADCFile(_adcDirPath))
                {
                    WriteLineRed("---==== LAST ERROR  ====---");
                    WriteLineRed("Could not load the ADC file");
                    return ExitCode.CannotLoadADC;
                }

                XmlNode arrange = FixtureHelper.GetArrangeNode(_adcDirPath, _fixture);

                if (arrange == null)
                {
                    Console.Error.WriteLine("Could not initialized the fixture `" + _fixture + "`");
                    return ExitCode.CannotLoadFixtureFile;
                }

                string customOutputName = "";

                // Arrange may change the engine and write an output name, but that name is
                // replaced by _output right after, so the command line always decides which output
                // is compiled.
                ArrangeHelper.Arrange(arrange, ref customOutputName, ref engine);

                customOutputName = _output;

                string lastError;
                string head, place, end;

                // Compile can hand back a different output name in customOutputName; a mismatch is
                // reported in red but does not change the exit code.
                short lastErrorCode = engine.Compile(out lastError, ref customOutputName, out head, out place, out end);

                stopWatch.Stop();

                if (customOutputName != _output)
                {
                    WriteLineRed("Expected the output `" + _output + "` but was `" + customOutputName + "`");
                }

                // Sections print when compilation had no error, or when it produced any section
                // text even alongside an error, so partial output is still shown.
                if (lastError == "" || head != "" || place != "" || end != "")
                {
                    WriteLineGreen("---==== HEAD SECTION ===---");
                    Console.WriteLine("");
                    Console.WriteLine(head);
                    Console.WriteLine("");
                    WriteLineGreen("\r\n---==== PLACEHOLDER SECTION ===---");
                    Console.WriteLine("");
                    Console.WriteLine(place);
                    Console.WriteLine("");
                    WriteLineGreen("\r\n---==== FOOT SECTION ===---");
                    Console.WriteLine("");
                    Console.WriteLine(end);
                }

                if (lastError != "")
                {
                    WriteLineRed("---==== LAST ERROR (Error code:" + lastErrorCode + " `" + Tester.ErrorCodeToString(lastErrorCode) + "`) ====---");
                    WriteLineRed(lastError);
                }

                Console.WriteLine("");
                Console.WriteLine("Finished in {0} milliseconds", stopWatch.Elapsed.TotalMilliseconds);

                // Only a compile error yields ShowWithError (10); an output name mismatch alone
                // still returns Success.
                if (lastError != "")
                {
                    return ExitCode.ShowWithError;
                }

                return ExitCode.Success;
            }
        }
    }
}
