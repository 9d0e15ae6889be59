/*
 * Runs the Tester and the ADCEngine through their interfaces against the example files that
 * Example provides. The tests cover loading a config with a unit file, running every test or one
 * by id, switching to fake output, reloading after a failed engine load, and generating tests when
 * no unit file is given. Results are checked through counts and messages. When Load returns false,
 * the reason is read from LastException.
 */
using System.IO;
using System.Linq;
using ADCUnit.Units;
using Xunit;

namespace ADCUnit.Tests
{
    public class TesterTests
    {
        [Fact]
        public void RunAllAndRunByIdThroughTheEngine()
        {
            ITester tester = new Tester();
            // Load must succeed before RunAll or Run are used; it takes the config path first and
            // the unit file path second.
            Assert.True(tester.Load(Example.ConfigFile, Example.Unit("basic.xml")));

            ITestResults results = tester.RunAll();
            Assert.Equal("basic.xml", results.TestFileName);
            Assert.Equal(4, results.Count);
            Assert.Equal(4, results.SuccessCount);
            Assert.Equal(0, results.FailureCount);
            // The 14 asserts are summed over all four tests of basic.xml, while the Count values
            // are in tests.
            Assert.Equal(14, results.AssertCount);

            ITestResult sections = tester.Run("sections");
            Assert.True(sections.Success, sections.ErrorMessage);
            Assert.Equal(3, sections.AssertCount);

            // An unknown id does not throw: Run returns a failed result with no Test and a message
            // naming the id.
            ITestResult unknown = tester.Run("nope");
            Assert.False(unknown.Success);
            Assert.Null(unknown.Test);
            Assert.Equal("Cannot found the test with the id 'nope'", unknown.ErrorMessage);
        }

        [Fact]
        public void TestAgainstFakeRunsTheFakeOutputInsteadOfTheEngine()
        {
            // A component without resources: the engine cannot build the output, the fake can.
            string folder = Example.NewTempFolder();
            // Only Config.xml is copied into the empty folder, so any file the output refers to is
            // absent there.
            File.Copy(Example.ConfigFile, Path.Combine(folder, "Config.xml"));
            ITester tester = new Tester();
            Assert.True(tester.Load(Path.Combine(folder, "Config.xml"), Example.Unit("fake.xml")));

            ITestResult engine = tester.Run("fake_standard");
            Assert.False(engine.Success);
            Assert.Contains("The file `static/style.css` does not exist", engine.ErrorMessage);

            // The flag is set after Load, and it changes the next Run on the same tester without
            // reloading.
            tester.TestAgainstFake = true;
            ITestResult fake = tester.Run("fake_standard");
            Assert.True(fake.Success, fake.ErrorMessage);
            Assert.Equal(3, fake.AssertCount);
        }

        [Fact]
        public void AFailedLoadIsLoadedAgainOnTheNextCall()
        {
            string folder = Example.NewTempFolder();
            IADCEngine engine = new ADCEngine();

            // The second failed call shows that a failure is not kept: the engine tries the folder
            // again, and once Config.xml exists the same instance loads it.
            Assert.False(engine.LoadADCFile(folder));
            Assert.False(engine.LoadADCFile(folder));
            File.Copy(Example.ConfigFile, Path.Combine(folder, "Config.xml"));
            Assert.True(engine.LoadADCFile(folder));
        }

        [Fact]
        public void AutoGeneratesTwoTestsAnOutputAndAllowedQuestionType()
        {
            ITester tester = new Tester();
            // Without a unit file, Load generates tests from the config, and TestFilePath becomes
            // "auto".
            Assert.True(tester.Load(Example.ConfigFile));

            Assert.Equal("auto", tester.TestFilePath);
            // The ids are compared as a sequence, so order matters: for each output (standard,
            // then plain) and each allowed question type (single, then multiple), a not_error test
            // comes before a not_empty test, giving 2 × 2 × 2 = 8 ids.
            Assert.Equal(new[]
            {
                "auto_test_not_error_standard_with_single", "auto_test_not_empty_standard_with_single",
                "auto_test_not_error_standard_with_multiple", "auto_test_not_empty_standard_with_multiple",
                "auto_test_not_error_plain_with_single", "auto_test_not_empty_plain_with_single",
                "auto_test_not_error_plain_with_multiple", "auto_test_not_empty_plain_with_multiple"
            }, tester.Tests.Select(t => t.Id));
        }

        /// <summary>
        /// Each row is a config with one piece missing, paired with the message it yields; in the
        /// last row neither single='0' nor multiple='false' allows a question type, so nothing is
        /// generated.
        /// </summary>
        [Theory]
        [InlineData("<control><outputs><output id='a' /></outputs></control>", "Constraints on questions is required")]
        [InlineData("<control><info><constraints><constraint on='questions' single='true' /></constraints></info></control>", "Outputs is required")]
        [InlineData("<control><info><constraints><constraint on='questions' single='true' /></constraints></info><outputs><output /></outputs></control>", "Output must have an `id` attribute")]
        [InlineData("<control><info><constraints><constraint on='questions' single='0' multiple='false' /></constraints></info><outputs><output id='a' /></outputs></control>", "No unit tests to run")]
        public void AutoGenerationRejectsAnIncompleteConfig(string config, string error)
        {
            string configFile = Path.Combine(Example.NewTempFolder(), "Config.xml");
            File.WriteAllText(configFile, config);
            ITester tester = new Tester();

            Assert.False(tester.Load(configFile));
            // The failure is not thrown out of Load; its message is read from LastException.
            Assert.Equal(error, tester.LastException.Message);
        }

        [Fact]
        public void LoadReportsAMissingOrEmptyUnitFile()
        {
            ITester tester = new Tester();
            string missing = Path.Combine(Example.NewTempFolder(), "missing.xml");
            Assert.False(tester.Load(Example.ConfigFile, missing));
            Assert.Equal("The '" + missing + "' doesn't exist", tester.LastException.Message);

            string noUnits = Path.Combine(Example.NewTempFolder(), "nounits.xml");
            File.WriteAllText(noUnits, "<tests><other /></tests>");
            Assert.False(tester.Load(Example.ConfigFile, noUnits));
            Assert.Equal("Cannot found the 'units' node in '" + noUnits + "'", tester.LastException.Message);
            // A failed load leaves Tests empty instead of keeping a partial list.
            Assert.Empty(tester.Tests);
        }
    }
}
