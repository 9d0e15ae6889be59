/*
 * Loads ADC unit tests and runs them, either from a hand-written test XML file or from tests
 * generated out of the ADC config's question constraints and outputs. Load picks the mode, and
 * both LoadTests overloads then follow the same steps: reset state, clear the test list, take the
 * ADC directory from the config file's folder, find the units element, ask FixtureHelper for the
 * fixture, and build one Test per test element or per case. Failures are not thrown; they are
 * stored in LastException and signalled by a false or empty-string return. Run and RunAll copy
 * TestAgainstFake onto each test just before running it, and they only work on what the last
 * successful Load put in the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using AxADCEngineTesterLib;

namespace ADCUnit.Units
{
    /// <summary>
    ///  Load and run the ADC unit tests
    /// </summary>
    public class Tester : ITester, IExceptionnable
    {
        #region ADC Error reflection
        /// <summary>
        /// Transform a code to string
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string ErrorCodeToString(short code)
        {
            // Covers both the start and read sink error enums in one table, and any code not
            // listed falls through to "undefined".
            switch (code)
            {
                case (short)startOutputSinkErrorCode.stOsNoError:
                    return "noError";
                case (short)startOutputSinkErrorCode.stOsNoQuestionnaire:
                    return "noQuestionnaire";
                case (short) startOutputSinkErrorCode.stOsNoControl:
                    return "noControl";
                case (short) startOutputSinkErrorCode.stOsScriptingError:
                    return "scriptingError";
                case (short) startOutputSinkErrorCode.stOsMissingProperty:
                    return "missingProperty";
                case (short) startOutputSinkErrorCode.stOsMissingContent:
                    return "missingContent";
                case (short) readOutputSinkErrorCode.rdOsInvalidZip:
                    return "invalidZip";
                case (short) readOutputSinkErrorCode.rdOsInvalidXmlFile:
                    return "invalidXmlFile";
                case (short) readOutputSinkErrorCode.rdOsInvalidSWFFile:
                    return "invalidSWFFile";
                case (short) readOutputSinkErrorCode.rdOsMissingFile:
                    return "missingFile";
                case (short) readOutputSinkErrorCode.rdOsInvalidXml:
                    return "invalidXml";
                case (short) readOutputSinkErrorCode.rdOsMissingCachedFile:
                    return "missingCachedFile";
                case (short) readOutputSinkErrorCode.rdOsNoOutput:
                    return "noOutput";
                case (short) readOutputSinkErrorCode.rdOsOutputConditionError:
                    return "outputConditionError";
                case (short) readOutputSinkErrorCode.rdOsBinaryNoDynamic:
                    return "binaryNoDynamic";
                case (short) readOutputSinkErrorCode.rdOsBinaryNeedsYield:
                    return "binaryNeedsYield";
                case (short) readOutputSinkErrorCode.rdOsCannotCreateDirectory:
                    return "cannotCreateDirectory";
                case (short) readOutputSinkErrorCode.rdOsTextNoStaticOrShare:
                    return "textNoStaticOrShare";
                default:
                    return "undefined";
            }
        }

        /// <summary>
        /// Transform a code in string to a short code
        /// </summary>
        /// <param name="codeAsString"></param>
        /// <returns></returns>
        public static short ErrorCodeToShort(string codeAsString)
        {
            // Inverse of ErrorCodeToString with a case-sensitive match; any unknown string,
            // including "undefined", maps to the noError code rather than failing, so the round
            // trip only holds for the listed names.
            switch (codeAsString)
            {
                    
                case "noError":
                    return (short)startOutputSinkErrorCode.stOsNoError;
                case "noQuestionnaire":
                    return (short)startOutputSinkErrorCode.stOsNoQuestionnaire;
                case "noControl":
                    return (short)startOutputSinkErrorCode.stOsNoControl;
                case "scriptingError":
                    return (short)startOutputSinkErrorCode.stOsScriptingError;
                case "missingProperty":
                    return (short)startOutputSinkErrorCode.stOsMissingProperty;
                case "missingContent":
                    return (short)startOutputSinkErrorCode.stOsMissingContent;
                case "invalidZip":
                    return (short)readOutputSinkErrorCode.rdOsInvalidZip;
                case "invalidXmlFile":
                    return (short)readOutputSinkErrorCode.rdOsInvalidXmlFile;
                case "invalidSWFFile":
                    return (short)readOutputSinkErrorCode.rdOsInvalidSWFFile;
                case "missingFile":
                    return (short)readOutputSinkErrorCode.rdOsMissingFile;
                case "invalidXml":
                    return (short)readOutputSinkErrorCode.rdOsInvalidXml;
                case "missingCachedFile":
                    return (short)readOutputSinkErrorCode.rdOsMissingCachedFile;
                case "noOutput":
                    return (short)readOutputSinkErrorCode.rdOsNoOutput;
                case "outputConditionError":
                    return (short)readOutputSinkErrorCode.rdOsOutputConditionError;
                case "binaryNoDynamic":
                    return (short)readOutputSinkErrorCode.rdOsBinaryNoDynamic;
                case "binaryNeedsYield":
                    return (short)readOutputSinkErrorCode.rdOsBinaryNeedsYield;
                case "cannotCreateDirectory":
                    return (short)readOutputSinkErrorCode.rdOsCannotCreateDirectory;
                case "textNoStaticOrShare":
                    return (short)readOutputSinkErrorCode.rdOsTextNoStaticOrShare;
                default:
                    return (short)startOutputSinkErrorCode.stOsNoError;
            }
        }
        #endregion

        /// <summary>
        /// Path to the test file
        /// </summary>
        private string _testFilePath = "";

        /// <summary>
        /// Path to the ADC config file
        /// </summary>
        private string _configFilePath = "";

        /// <summary>
        /// Directory reprsenting the ADC installation
        /// </summary>
        private string _adcDirPath = "";


        /// <summary>
        /// Store in a list all tests for the specified variable
        /// </summary>
        private readonly List<ITest> _tests = new List<ITest>();

        /// <summary>
        /// Constructor
        /// </summary>
        public Tester()
        {
            // Starts with no error; each Load call clears it again before doing any work.
            LastException = null;
        }

        /// <summary>
        /// Auto generate tests depending on the config xml
        /// </summary>
        /// <returns></returns>
        private string AutoGenerateTests()
        {
            // Check XML config
            XmlDocument dom = new XmlDocument();
            // A missing or malformed config file is caught here and recorded, and the empty-string
            // return is what LoadTests checks to stop.
            try
            {
                dom.Load(_configFilePath);
            }
            catch (Exception ex)
            {
                LastException = ex;
                return "";
            }

            // The config must have a root element with at least one child, otherwise there is
            // nothing to scan for info and outputs.
            if (dom.DocumentElement==null || !dom.DocumentElement.HasChildNodes)
            {
                LastException = new Exception("Incorrect config XML format.");
                return "";
            }

            // Main nodes
            XmlNode questionsConstraintNode = null;
            // Both nodes are found by one pass over the root's children; if several elements
            // match, the last one seen wins.
            XmlNode outputsNode = null;

            // Find the main nodes
            foreach (XmlNode child in dom.DocumentElement.ChildNodes)
            {
                // Only constraint elements under info/constraints whose `on` attribute equals
                // "questions" are taken; constraints on anything else are ignored.
                if (child.Name=="info")
                {
                    // Find the constraints
                    foreach (
                        XmlNode subchild in
                            child.ChildNodes.Cast<XmlNode>().Where(constraints => constraints.Name == "constraints").SelectMany(
                                constraints =>
                                    constraints.ChildNodes.Cast<XmlNode>()
                                        .Where(sub => sub.Attributes != null)
                                        .Where(sub => sub.Attributes != null && (sub.Attributes["on"] != null && sub.Attributes["on"].Value == "questions")),
                                (constraints, sub) => sub))
                    {
                        // Each match overwrites the previous one, so with several question
                        // constraints only the last is used.
                        questionsConstraintNode = subchild;
                    }
                }
                if (child.Name == "outputs")
                {
                    outputsNode = child;
                }
            }

            // Check the needed main nodes
            if (questionsConstraintNode == null)
            {
                LastException = new Exception("Constraints on questions is required");
                return "";
            }
            // An outputs element with no children is treated the same as a missing one.
            if (outputsNode == null || !outputsNode.HasChildNodes)
            {
                LastException = new Exception("Outputs is required");
                return "";
            }

            // Append the units tests
            StringBuilder sb = new StringBuilder();
            // The generated text has the same shape as a hand-written test file, with a units
            // element that LoadTests searches for after parsing it back.
            sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            sb.AppendLine(@"<tests xmlns=""http://www.syvonix.com/ADCUnitTestSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.syvonix.com/ADCUnitTestSchema ../../../UnitTests.xsd"">");
            sb.AppendLine("<units>");
         
            // Append unit tests for each output and each question type allowed by the constraints
            if (questionsConstraintNode.Attributes != null)
            {
                // Only `output` children are used, and each must carry an `id`; the first one
                // without it aborts generation for the whole config.
                foreach (XmlNode child in outputsNode.ChildNodes.Cast<XmlNode>().Where(outputNode => outputNode.Name == "output"))
                {
                    if (child.Attributes == null || child.Attributes["id"]==null)
                    {
                        LastException = new Exception("Output must have an `id` attribute");
                        return "";
                    }
                    // Escaped because the id is placed inside attribute values of the generated
                    // XML.
                    string outputId = SecurityElement.Escape(child.Attributes["id"].Value); 

                    // Append all question types which are not set to false
                    foreach (string name in questionsConstraintNode.Attributes.Cast<XmlAttribute>()
                                 .Where(attribute => attribute.Name != "on")
                                 .Where(attribute => attribute.Value != "false" && attribute.Value != "0")
                                 .Select(attribute => attribute.Name))
                    {

                        // Each attribute of the constraint except `on`, whose value is neither
                        // "false" nor "0", gives two tests per output: {0} is the question name
                        // and {1} the output id. For example, with single="1" multiple="false" and
                        // output id="html", only `single` passes, giving
                        // auto_test_not_error_html_with_single and
                        // auto_test_not_empty_html_with_single, both using fixture single.xml.
                        sb.AppendFormat("<test id=\"auto_test_not_error_{1}_with_{0}\" description=\"The output of `{1}` should not be produce an error with `{0}` question\" fixture=\"" + name +
                                     ".xml\"><arrange><output id=\"{1}\" /></arrange>\r\n<asserts><assert_not_error  /></asserts>\r\n</test>\r\n", SecurityElement.Escape(name), outputId);
                        // The second test of the pair checks that the output is not empty, using
                        // the same fixture and output as the first.
                        sb.AppendFormat("<test id=\"auto_test_not_empty_{1}_with_{0}\" description=\"The output of `{1}` should not be empty with `{0}` question\" fixture=\"" + name +
                                     ".xml\"><arrange><output id=\"{1}\" /></arrange>\r\n<asserts><assert_not_empty  /></asserts>\r\n</test>\r\n", SecurityElement.Escape(name), outputId);
                    }
                }
            }
            // If no output or question type qualified, the units element stays empty and LoadTests
            // later reports that there are no tests to run.
            sb.AppendLine("</units>");
            sb.AppendLine("</tests>");
            return sb.ToString();
        }

        /// <summary>
        /// Load tests from a ADC config file
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <returns></returns>
        private bool LoadTests(string configFilePath)
        {
            // Resets the error and marks the test path as "auto". RunAll turns that marker into
            // the name of the results.
            LastException = null;
            _configFilePath = configFilePath;
            _testFilePath = "auto";

            // Clear all tests
            _tests.Clear();

            // An empty path is rejected before File.Exists so the message names the missing file.
            if (_configFilePath == "" || !File.Exists(_configFilePath))
            {
                LastException = new Exception("The '" + _configFilePath + "' doesn't exist");
                return false;
            }

            FileInfo configFileInfo = new FileInfo(_configFilePath);
            // The config's folder serves as the ADC directory, passed to the fixture lookup and to
            // every Test built below.
            _adcDirPath = configFileInfo.DirectoryName;

            // An empty string means AutoGenerateTests has already set LastException, so this
            // method only returns false.
            string testXml = AutoGenerateTests();

            if (testXml == "")
            {
                return false;
            }

            // Parse the test xml
            XmlDocument dom = new XmlDocument();
            try
            {
                // The generated text is parsed from memory with LoadXml, whereas the file-based
                // overload uses Load.
                dom.LoadXml(testXml);
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }

            if (dom.DocumentElement==null || !dom.DocumentElement.HasChildNodes)
            {
                LastException =new Exception("Incorrect XML format in auto-generated test");
                return false;
            }

            // If several units elements exist, the last one is kept.
            XmlNode unitsNode = null;
            foreach (XmlNode units in dom.DocumentElement.ChildNodes.Cast<XmlNode>().Where(node => node.Name == "units"))
            {
                unitsNode = units;
            }
            if (unitsNode == null)
            {
                LastException = new Exception("Cannot found the 'units' node in auto-generated test");
                return false;
            }
           

            // Fixture node
            XmlNode fixtureNode = FixtureHelper.GetFixture(_adcDirPath, unitsNode);

            // Create tests for cases
            foreach (XmlNode testNode in unitsNode.ChildNodes.Cast<XmlNode>().Where(testNode => testNode.Name == "test"))
            {
                // Generated tests never use cases, so each test element becomes exactly one Test
                // with null case data.
                _tests.Add(new Test(_adcDirPath, fixtureNode, testNode, null));
            }

            // Check if unit test have loaded
            if (_tests.Count == 0)
            {
                // Reached when generation produced no test elements, for example when every
                // question type is set to false or "0".
                LastException = new Exception("No unit tests to run");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load tests from file
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <param name="testFilePath"></param>
        /// <returns></returns>
        private bool LoadTests(string configFilePath, string testFilePath)
        {
            // Same reset as the auto overload, but the real test file path is kept for RunAll's
            // result name.
            LastException = null;
            _configFilePath = configFilePath;
            _testFilePath = testFilePath;
            // Clear all tests
            _tests.Clear();


            // The test file is checked before the config, so when both are missing only the test
            // file is reported.
            if (_testFilePath == "" || !File.Exists(_testFilePath))
            {
                LastException = new Exception("The '" + _testFilePath + "' doesn't exist");
                return false;
            }
            if (_configFilePath == "" || !File.Exists(_configFilePath))
            {
                LastException = new Exception("The '" + _configFilePath + "' doesn't exist");
                return false;
            }

            FileInfo configFileInfo = new FileInfo(_configFilePath);
            _adcDirPath = configFileInfo.DirectoryName;


            // Parse the test xml
            XmlDocument dom = new XmlDocument();
            try
            {
                dom.Load(_testFilePath);
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }

            if (dom.DocumentElement==null || !dom.DocumentElement.HasChildNodes)
            {
                LastException=new Exception("Incorrect XML format in test file '" + _testFilePath + "'");
                return false;
            }


            // Find the units
            ICasesManager casesManager = CasesManager.GetInstance();
            XmlNode unitsNode = null;
            XmlNode casesNode = null;

            // One pass picks out the units and testCases elements; any other child is ignored, and
            // the last duplicate wins.
            foreach (XmlNode child in dom.DocumentElement.ChildNodes)
            {
                switch (child.Name)
                {
                    case "units":
                        unitsNode = child;
                        break;
                    case "testCases":
                        casesNode = child;
                        break;
                }
            }

            // Load "cases" nodes
            if (casesNode != null)
            {
                // Cases are registered with the manager before any test is built, because a test's
                // `cases` attribute is resolved by name through GetCases below.
                foreach (XmlNode cases in casesNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name == "cases"))
                {
                    casesManager.RegisterCases(cases);
                }

            }

            // Checked only after cases are registered, so a file without units still registers its
            // cases before failing.
            if (unitsNode == null)
            {
                LastException = new Exception("Cannot found the 'units' node in '" + _testFilePath + "'");
                return false;
            }

            // Fixture node
            XmlNode fixtureNode = FixtureHelper.GetFixture(_adcDirPath,unitsNode);

            // Create tests for cases
            foreach (XmlNode testNode in unitsNode.ChildNodes.Cast<XmlNode>().Where(testNode => testNode.Name == "test"))
            {
                // A test with a `cases` attribute expands into one Test per case, all sharing the
                // same test element. For example, a case set holding three entries yields three
                // Test objects, and an empty set yields none.
                if (testNode.Attributes != null && testNode.Attributes["cases"] != null)
                {
                    ICases cases = casesManager.GetCases(testNode.Attributes["cases"].Value);
                    foreach (ICase caseData in cases)
                    {
                        _tests.Add(new Test(_adcDirPath, fixtureNode, testNode, caseData));
                    }
                }
                else
                {
                    // Without `cases` the test runs once with null case data, as in
                    // auto-generation.
                    _tests.Add(new Test(_adcDirPath, fixtureNode, testNode, null));
                }
            }

            // Check if unit test have loaded
            if (_tests.Count == 0)
            {
                // This can happen even when test elements exist, if every one refers to an empty
                // case set.
                LastException = new Exception("No unit tests found in '" + _testFilePath + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load tests cases from files
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <param name="testFilePath"></param>
        /// <returns></returns>
        public bool Load(string configFilePath, string testFilePath="")
        {
            // An empty test path, which is also the default, selects auto-generation from the
            // config alone.
            if (testFilePath != "") return LoadTests(configFilePath, testFilePath);
            return LoadTests(configFilePath);
        }

        /// <summary>
        /// Get the tests
        /// </summary>
        public ICollection<ITest> Tests
        {
            get
            {
                // Returns the live internal list, so a caller that edits it changes what Run and
                // RunAll execute.
                return _tests;
            }
        }

        /// <summary>
        /// Gets the test file path
        /// </summary>
        public string TestFilePath
        {
            get
            {
                return _testFilePath;
            }
        }

        /// <summary>
        /// Gets the ADC config path
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                // Holds the config path from the last Load, even if that load failed.
                return _configFilePath;
            }
        }

        /// <summary>
        /// Set/Get if the units must be tested against fake parser
        /// </summary>
        public bool TestAgainstFake { get; set; }

        /// <summary>
        /// Run a test from its id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ITestResult Run(string id)
        {
            // Looks for a match by id in load order; if several tests share an id, only the first
            // is run.
            ITest test = _tests.FirstOrDefault(t => t.Id == id);
            if (test == null)
            {
                // An unknown id gives a failed result with a null Test, zero duration and zero
                // asserts, rather than throwing.
                return new TestResult(null, false, "Cannot found the test with the id '" + id + "'", 0, 0);
            }
            // The flag is copied at run time, so changing TestAgainstFake after Load still takes
            // effect.
            test.TestAgainstFake = TestAgainstFake;
            return test.Run(null);
        }

        /// <summary>
        /// Run all tests
        /// </summary>
        /// <returns></returns>
        public ITestResults RunAll()
        {
            // Open a StopWatch
            Stopwatch sw = new Stopwatch();
            // The stopwatch spans the whole loop, so the total duration also includes time outside
            // each test's own timing.
            sw.Start();

            int success = 0;
            int failure = 0;
            int assertCount = 0;
            // Needs a prior Load: with the initial empty path, constructing FileInfo throws. After
            // an auto load the results are named "auto".
            FileInfo testFileInfo= new FileInfo(_testFilePath);
            ITestResults results = new TestResults(testFileInfo.Name);

            // Tests run one after another in the order they were loaded, and a failing test does
            // not stop the ones after it.
            foreach (var test in _tests)
            {
                test.TestAgainstFake = TestAgainstFake;
                var result = test.Run(null);
                results.Add(result);

                // Each result is counted once, as either a success or a failure, so the two counts
                // add up to the number of tests.
                if (result.Success)
                {
                    success++;
                }
                else
                {
                    failure++;
                }

                // Adds up the per-test assert counts; a test that fails still contributes whatever
                // it reports.
                assertCount += result.AssertCount;
            }
            sw.Stop();

            // The totals are written only after the loop, so the results object has no counts
            // while the tests are running.
            results.SuccessCount = success;
            results.FailureCount = failure;
            results.AssertCount = assertCount;
            results.Duration = sw.Elapsed.TotalMilliseconds;

            return results;
        }

        /// <summary>
        /// Last exception occured
        /// </summary>
        public Exception LastException { get; private set; }
    }
}
