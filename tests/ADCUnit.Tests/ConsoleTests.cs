/*
 * Runs the built ADCUnit.exe under Mono as a child process in a chosen working folder, and checks
 * exit codes, standard output and standard error for the test and show commands. It uses the
 * example component, a copy without resources, and temporary folders that each lack one part of
 * the layout.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ADCUnit.Tests
{
    /// <summary>
    /// The built ADCUnit.exe, started as users start it, with relative lower-case paths.
    /// </summary>
    public class ConsoleTests
    {
        private static (int Code, string Output, string Error) Start(string folder, string arguments)
        {
            // The program path is quoted so that a root with spaces stays one argument.
            var info = new ProcessStartInfo("mono", "\"" + Example.Program + "\" " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono match paths regardless of case and accept backslashes, as
            // on Windows.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Standard error is drained on a task while standard output is read, so neither
                // pipe fills and stalls the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        [Fact]
        public void TestRunsTheUnitFiles()
        {
            var run = Start(Example.Root, "test example/sampleadc");
            Assert.Equal(0, run.Code);
            // Nine dots, one per test in this all-passing run, and no file names without
            // --verbose.
            Assert.Contains(".........\n", run.Output);
            Assert.Matches(@"Finished in [\d.]+ milliseconds\n9/9 tests runs, 32 assertions, 9 success, 0 failures\n", run.Output);
            Assert.DoesNotContain("FileName:", run.Output);

            var verbose = Start(Example.Root, "test --verbose example/sampleadc");
            Assert.Equal(0, verbose.Code);
            Assert.Contains("FileName: basic.xml\nTest: The plain output has no head\n", verbose.Output);

            // Without its resources the component fails all but the test of an unknown output.
            string copy = Example.Copy();
            Directory.Delete(Path.Combine(copy, "resources"), true);
            var failed = Start(Path.GetDirectoryName(copy), "test sampleadc");
            // Only 14 assertions run because a failing assert ends its test; failure details go to
            // standard error.
            Assert.Equal(8, failed.Code);
            Assert.Contains("9/9 tests runs, 14 assertions, 1 success, 8 failures", failed.Output);
            Assert.Contains("FileName: nodes.xml\nTest: The list holds one item a response\n", failed.Error);
            Assert.Contains("The file `static/style.css` does not exist", failed.Error);
        }

        [Fact]
        public void TestAutoRunsTheGeneratedTests()
        {
            var run = Start(Example.Root, "test --auto example/sampleadc");
            Assert.Equal(0, run.Code);
            // The generated tests make one assertion each.
            Assert.Contains("8/8 tests runs, 8 assertions, 8 success, 0 failures", run.Output);
        }

        [Fact]
        public void ShowPrintsTheSectionsOfAnOutput()
        {
            var run = Start(Example.Root, "show -output:standard -fixture:multiple.xml example/sampleadc");
            Assert.Equal(0, run.Code);
            Assert.Contains("---==== HEAD SECTION ===---\n\n<link rel=\"stylesheet\" href=\"style.css\" />\n", run.Output);
            // The fixture's title property reaches the placeholder's data-title.
            Assert.Contains("---==== PLACEHOLDER SECTION ===---\n\n<div class=\"list\" data-title=\"A multiple question\">", run.Output);
            Assert.Contains("---==== FOOT SECTION ===---\n\n<script src=\"script.js\"></script>\n", run.Output);
            Assert.DoesNotContain("LAST ERROR", run.Output);

            var error = Start(Example.Root, "show -output:missing -fixture:single.xml example/sampleadc");
            // An unknown output exits 10 and prints the engine error, code 12 noOutput, on
            // standard output in place of the sections.
            Assert.Equal(10, error.Code);
            Assert.Contains("---==== LAST ERROR (Error code:12 `noOutput`) ====---\nThe output `missing` does not exist", error.Output);
            Assert.DoesNotContain("HEAD SECTION", error.Output);
        }

        [Fact]
        public void ErrorsExitWithTheirCodes()
        {
            string folder = Example.NewTempFolder();
            // noconfig stays empty; notests gets only Config.xml, nounits adds Tests, notest adds
            // an empty Tests/Units, and badunit adds a unit file with no test.
            foreach (string name in new[] {"noconfig", "notests", "nounits/Tests", "notest/Tests/Units", "badunit/Tests/Units"})
            {
                Directory.CreateDirectory(Path.Combine(folder, name));
            }
            foreach (string name in new[] {"notests", "nounits", "notest", "badunit"})
            {
                File.Copy(Example.ConfigFile, Path.Combine(folder, name, "Config.xml"));
            }
            File.WriteAllText(Path.Combine(folder, "badunit/Tests/Units/bad.xml"), "<tests><units /></tests>");

            // Each row holds the arguments, the exit code and the start of the standard-error
            // text. NOTESTS differs from notests only in case and exits 2, with its message naming
            // the full path.
            var cases = new (string Arguments, int Code, string Error)[]
            {
                ("test nowhere", 1, "Invalid command line arguments. Expected:"),
                ("show -fixture:single.xml notests", 1, "The command `show` expect:"),
                ("test NOTESTS", 2, "No such directory `" + Path.Combine(folder, "NOTESTS") + "`"),
                ("test noconfig", 3, "Config.xml file was not found int"),
                ("test notests", 4, "No such directory"),
                ("test nounits", 5, "No such directory"),
                ("test notest", 6, "No test to run"),
                ("test badunit", 7, "No unit tests found in"),
                ("show -output:standard -fixture:absent.xml notests", 9, "Could not initialized the fixture `absent.xml`"),
            };
            foreach (var expected in cases)
            {
                var run = Start(folder, expected.Arguments);
                // When a row fails, the message names the arguments, the actual code and the error
                // text.
                Assert.True(expected.Code == run.Code, expected.Arguments + " exited " + run.Code + ": " + run.Error);
                Assert.Contains(expected.Error, run.Error);
            }

            var noAdc = Start(folder, "show -output:standard -fixture:single.xml noconfig");
            // show meets the missing Config.xml when loading the ADC, so it exits 11 with the
            // message on standard output, where test exits 3.
            Assert.Equal(11, noAdc.Code);
            Assert.Contains("Could not load the ADC file", noAdc.Output);
        }
    }
}
