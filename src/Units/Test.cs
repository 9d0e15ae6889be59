/*
 * Runs one ADC unit test described by an XML 'test' node. The constructor reads the id, the
 * description, the fixture and the arrange, asserts and fake_output children; it records a
 * configuration problem as an exception instead of throwing. Run picks an engine, loads the ADC
 * directory, applies arrange nodes from the case fixture, the test fixture, the case and the test,
 * in that order, then compiles. It then walks the assert nodes against the compiled output id, the
 * error code and the head, placeholder and foot strings. Every assert method bumps a shared
 * counter and, on failure, assigns a shared error message, and the first failing assert stops
 * evaluation.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using HtmlAgilityPack;

namespace ADCUnit.Units
{
    /// <summary>
    /// Implements ITest and exposes construction problems through LastException; a test whose
    /// definition failed validation still builds, but Run reports that failure instead of running
    /// anything.
    /// </summary>
    public class Test : ITest, IExceptionnable
    {
        /// <summary>
        /// Parses the definition without throwing: a missing id, or a missing asserts node when the
        /// case supplies none either, is stored in _lastException, and the later problem overwrites
        /// the earlier one. The fixture argument is only a default.
        /// </summary>
        public Test(string adcDirPath, XmlNode fixture, XmlNode definition, ICase? @case = null)
        {
            _adcDirPath = adcDirPath;
            _definition = definition;
            if (_definition.Attributes != null && _definition.Attributes["id"] != null)
            {
                _id = _definition.Attributes["id"]!.Value;
            }
            else
            {
                // The test still constructs with an empty id; Run later reports this message with
                // zero elapsed time and zero asserts.
                _lastException = new Exception("Missing 'id' attribute on 'test' node");
            }

            if (_definition.Attributes != null && _definition.Attributes["description"] != null)
            {
                _description = _definition.Attributes["description"]!.Value;
            }

            _case = @case;
            if (_case != null)
            {
                // The case description is prefixed with a single space between. Example: case
                // 'Single' and test 'empty answer' give 'Single empty answer'; with no description
                // attribute the result is 'Single ' with a trailing space.
                _description = _case.Description + " " + _description;

            }

            _fixture = fixture;
            // A non-null fixture returned by FixtureHelper for this definition takes precedence
            // over the fixture passed by the caller.
            var fixtureNode = FixtureHelper.GetFixture(adcDirPath, _definition);
            if (fixtureNode != null) _fixture = fixtureNode;

            // Only direct children are scanned; if a name appears more than once the last one
            // wins, and other child names are ignored here.
            for (var node = 0; node < _definition.ChildNodes.Count; node++)
            {
                switch (_definition.ChildNodes[node].Name)
                {
                    case "arrange":
                        _arrangeNode = _definition.ChildNodes[node];
                        break;
                    case "asserts":
                        _assertsNode = _definition.ChildNodes[node];
                        break;
                    case "fake_output":
                        _fakeNode = _definition.ChildNodes[node];
                        break;
                }
            }

            // A case that carries its own asserts node lets the test omit asserts; only when
            // neither has one is the test marked invalid.
            if (_assertsNode == null)
            {
                if (_case == null || _case.AssertsNode == null) {
                    _lastException = new Exception("Missing 'asserts' node");
                }

            }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// When true and the definition has a fake_output node, Run builds the engine from that
        /// node instead of using a default or a supplied engine.
        /// </summary>
        public bool TestAgainstFake { get; set; }
        public Exception? LastException => _lastException;

        /// <summary>
        /// Returns a TestResult with the pass state, the message, the elapsed milliseconds and the
        /// assert count. The stopwatch covers loading, arranging, compiling and asserting, but not
        /// the early return for an invalid definition.
        /// </summary>
        public ITestResult Run(IADCEngine? engine = null)
        {
            if (_lastException != null)
            {
                return new TestResult( this,false, _lastException.Message, 0, 0);
            }
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Per-run state is reset so a second Run on the same instance starts clean; the
            // outputs and _lastError are assigned by Compile.
            _assertCount = 0;
            _compilationErrorCode = 0;
            _errorMessage = "";
            _outputId = "";

            // Engine choice: the fake node wins when requested and present; otherwise a new
            // default engine when none was passed; otherwise the caller's engine, which this test
            // then loads and arranges as well.
            if (TestAgainstFake && _fakeNode != null)
            {
                    _adcEngine = new ADCEngine(_fakeNode);
                }
                else if (engine == null)
                {
                    _adcEngine = new ADCEngine();
                }
                else
                {
                    _adcEngine = engine;
                }

            // Loading must precede Arrange so that arrange steps act on the loaded ADC.
            _adcEngine.LoadADCFile(_adcDirPath);

            Arrange();

            // _outputId goes by ref, so the id set by the arrange steps reaches Compile, and
            // Compile may replace it. The returned code is what the error asserts examine; zero
            // means no error.
            _compilationErrorCode = _adcEngine.Compile(out _lastError, ref _outputId, out _headOutput, out _placeholderOutput, out _footOutput);

            var passed = Asserts();

            // On failure the message set by the failing assert is kept and the three outputs are
            // appended after it for diagnosis.
            if (!passed)
            {
                _errorMessage += "\r\n\r\n==== OUTPUTS ====\r\n";
                _errorMessage += "\r\nHead section:\r\n" + _headOutput + "\r\n";
                _errorMessage += "\r\nPlaceholder section:\r\n" + _placeholderOutput + "\r\n";
                _errorMessage += "\r\nFoot section:\r\n" + _footOutput + "\r\n";

            }

            // The engine's last error is appended whether or not the test passed, so a passing
            // result can still carry a non-empty message.
            if (_lastError != "")
            {
                _errorMessage += "\r\n==== LAST ERROR ====\r\n\r\n" + _lastError;
            }

            stopwatch.Stop();
            return new TestResult(this,passed, _errorMessage, stopwatch.Elapsed.TotalMilliseconds, _assertCount);
        }

        /// <summary>
        /// Order matters because each step runs on the state left by the previous one: case
        /// fixture, then test fixture, then case arrange, then the test's own arrange, which can
        /// therefore override the others.
        /// </summary>
        private void Arrange()
        {
            ArrangeWithFixture();

            if (_case != null && _case.ArrangeNode != null)
            {
                Arrange(_case.ArrangeNode);
            }

            if (_arrangeNode == null) return;
            Arrange(_arrangeNode);
        }

        private void Arrange(XmlNode arrange)
        {
            // ArrangeHelper gets the output id and the engine by ref, so an arrange step can
            // change either one for all following steps and for Compile.
            ArrangeHelper.Arrange(arrange, ref _outputId, ref _adcEngine);
        }

        /// <summary>
        /// The case fixture is looked up by name under the ADC directory; from the test fixture
        /// only its first direct child named 'arrange' is used.
        /// </summary>
        private void ArrangeWithFixture()
        {
            if (_case != null && !string.IsNullOrEmpty(_case.Fixture))
            {
                var arrangeNode = FixtureHelper.GetArrangeNode(_adcDirPath, _case.Fixture);
                if (arrangeNode != null)
                {
                    Arrange(arrangeNode);
                }
            }

            if (_fixture == null) return;
            var arrangeFixture = _fixture.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == "arrange");
            if (arrangeFixture == null) return;
            Arrange(arrangeFixture);
        }
        /// <summary>
        /// Case asserts run first, and a failure returns at once without evaluating the test's own
        /// asserts. If the case passes and the test has no asserts node, the case result stands.
        /// With neither node the result is false, but the constructor has already marked that test
        /// invalid.
        /// </summary>
        private bool Asserts()
        {
            var result = false;

            if (_case != null && _case.AssertsNode != null)
            {
                result = Asserts(_case.AssertsNode);
                if (result == false) return false;
            }
                
            if (_assertsNode != null) 
                result = Asserts(_assertsNode);
            
            return result;
        }

        /// <summary>
        /// Evaluates direct children in document order and stops at the first failure. Unrecognized
        /// names, comment nodes included, are skipped, so an asserts node with no known children
        /// passes.
        /// </summary>
        private bool Asserts(XmlNode assertsNode)
        {
            for (var node = 0; node < assertsNode.ChildNodes.Count; node++)
            {
                var assertNode = assertsNode.ChildNodes[node];
                switch (assertNode.Name)
                {
                    case "assert_output":
                    case "assert_not_output":
                        if (!AssertOutput(assertNode)) return false;
                        break;
                    case "assert_empty":
                    case "assert_not_empty":
                        if (!AssertEmpty(assertNode)) return false;
                        break;
                    case "assert_match":
                    case "assert_not_match":
                        if (!AssertMatch(assertNode)) return false;
                        break;
                    case "assert_error":
                    case "assert_not_error":
                        if (!AssertError(assertNode)) return false;
                        break;
                    // A section name switches to per-section asserts that look at that one
                    // section's output only.
                    case "head":
                    case "placeholder":
                    case "foot":
                        if (!AssertsBySection(assertNode)) return false;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the id attribute with the output id left by arrange and Compile, using exact,
        /// case-sensitive string equality.
        /// </summary>
        private bool AssertOutput(XmlNode assertNode)
        {
            _assertCount++;
            // A missing id fails the assert but still counts it, because the counter was already
            // incremented.
            if (assertNode.Attributes == null || assertNode.Attributes["id"] == null)
            {
                _errorMessage = assertNode.Name + " require an 'id' attribute";
                return false;
            }

            var id = assertNode.Attributes["id"]!.Value;
            if (assertNode.Name == "assert_not_output")
            {
                if (id != _outputId) return true;
                _errorMessage = "Expected output id different than '" + id + "' but was equal";
                return false;
            }

            if (id == _outputId) return true;

            _errorMessage = "Expected output id '" + id + "' but was '" + _outputId + "'";
            return false;
        }

        /// <summary>
        /// Checks all three sections together: assert_empty needs every section to be exactly the
        /// empty string, while assert_not_empty passes if at least one section has any content.
        /// </summary>
        private bool AssertEmpty(XmlNode assertNode)
        {
            _assertCount++;
            var areEmpty = _headOutput == "" && _placeholderOutput == "" && _footOutput == "";
            if (assertNode.Name == "assert_empty")
            {
                if (areEmpty) return true;
                _errorMessage = "Expected empty but contains:";
                return false;
            }

            if (!areEmpty) return true;
            _errorMessage = "Expected a non-empty output but was empty.";
            return false;
        }

        /// <summary>
        /// assert_match passes if the pattern matches anywhere in any one section; assert_not_match
        /// passes only if it matches none. Each section is tested on its own, so a pattern cannot
        /// match across the boundary between two sections.
        /// </summary>
        private bool AssertMatch(XmlNode assertNode)
        {
            _assertCount++;
            var pattern = assertNode.InnerText;
            // The pattern is the raw inner text of the node. An invalid pattern fails the assert.
            var regex = NewRegex(pattern, assertNode);
            // NewRegex has already set the error message; the assert still counts as run.
            if (regex == null) return false;
            if (assertNode.Name == "assert_match")
            {
                if (regex.IsMatch(_headOutput)) return true;
                if (regex.IsMatch(_placeholderOutput)) return true;
                if (regex.IsMatch(_footOutput)) return true;
                _errorMessage = "Expected output match the pattern '" + pattern + "' but was not found";
                return false;
            }

            if (regex.IsMatch(_headOutput) || regex.IsMatch(_placeholderOutput) || regex.IsMatch(_footOutput))
            {
                _errorMessage = "Expected output not match the pattern '" + pattern + "' but at least one match.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null, with the error message set, for a pattern that does not parse.
        /// </summary>
        private Regex? NewRegex(string pattern, XmlNode assertNode)
        {
            // The pattern is parsed with default options, so matching is case-sensitive and
            // unanchored: 'abc' matches '<p>xabcx</p>'.
            try
            {
                return new Regex(pattern);
            }
            catch (ArgumentException ex)
            {
                // Regex reports parse errors as ArgumentException, and only that type is caught
                // here; the message names the assert node so the failing assert can be found.
                _errorMessage = "Incorrect pattern '" + pattern + "' in " + assertNode.Name + ": " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The stored compile code is mapped to a string by Tester.ErrorCodeToString, and that
        /// string is used both for the comparison and for the messages.
        /// </summary>
        private bool AssertError(XmlNode assertNode)
        {
            _assertCount++;
            var errorString = Tester.ErrorCodeToString(_compilationErrorCode);
            if (assertNode.Name == "assert_error")
            {
                // With a code attribute, the mapped string must equal it exactly; then the numeric
                // code must also be non-zero. Without the attribute, any non-zero code passes.
                if (assertNode.Attributes != null && assertNode.Attributes["code"] != null)
                {
                    var code = assertNode.Attributes["code"]!.Value;
                    if (code != errorString)
                    {
                        _errorMessage = "Expected error with code '" + code + "' but was '" + errorString + "'";
                        return false;
                    }
                }

                if (_compilationErrorCode != 0) return true;
                _errorMessage = "Expected error but no error was triggered";
                return false;
            }

            // assert_not_error passes only on a zero code; the failure message shows both the
            // number and its mapped string.
            if (_compilationErrorCode == 0) return true;
            _errorMessage = "Expected no error but an error occurred with the code " + _compilationErrorCode +
                            " (" + errorString + ")";
            return false;
        }

        /// <summary>
        /// Picks one section's output and runs the nested asserts against it alone. Unknown
        /// children are skipped and the first failure stops the loop.
        /// </summary>
        private bool AssertsBySection(XmlNode sectionNode)
        {
            var output = "";
            switch (sectionNode.Name)
            {
                case "head":
                    output = _headOutput;
                    break;
                case "placeholder":
                    output = _placeholderOutput;
                    break;
                case "foot":
                    output = _footOutput;
                    break;
            }

            // Nested asserts share the name switch with the whole-output asserts but take the
            // section output, so assert_match here tests only this section.
            for (var node = 0; node < sectionNode.ChildNodes.Count; node++)
            {
                var assertNode = sectionNode.ChildNodes[node];
                switch (assertNode.Name)
                {
                    case "assert_empty":
                    case "assert_not_empty":
                        if (!AssertEmpty(sectionNode.Name, output, assertNode)) return false;
                        break;
                    case "assert_contains":
                    case "assert_not_contains":
                        if (!AssertContains(sectionNode.Name, output, assertNode)) return false;
                        break;
                    case "assert_equals":
                    case "assert_not_equals":
                        if (!AssertEquals(sectionNode.Name, output, assertNode)) return false;
                        break;
                    case "assert_match":
                    case "assert_not_match":
                        if (!AssertMatch(sectionNode.Name, output, assertNode)) return false;
                        break;
                    case "select_nodes":
                        if (!AssertsBySelectNodes(sectionNode.Name, output, assertNode)) return false;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Empty means exactly the empty string, so output made only of whitespace or line breaks
        /// counts as non-empty.
        /// </summary>
        private bool AssertEmpty(string sectionName, string output, XmlNode assertNode)
        {
            _assertCount++;
            var isEmpty = (output == "");
            if (assertNode.Name == "assert_empty")
            {
                if (isEmpty) return true;
                _errorMessage = "Expected empty '" + sectionName + "' but contains:\r\n" + output;
                return false;
            }

            // assert_not_empty
            if (!isEmpty) return true;

            _errorMessage = "Expected non-empty '" + sectionName + "' but was empty.";
            return false;
        }

        /// <summary>
        /// The expected text is the node's InnerText, so XML entities are already decoded and any
        /// whitespace inside the node is kept. The test is an ordinal, case-sensitive substring
        /// search, and an empty expected text is found in any output.
        /// </summary>
        private bool AssertContains(string sectionName, string output, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            if (assertNode.Name == "assert_contains")
            {
                if (output.Contains(expected)) return true;
                _errorMessage = "Expected the '" + sectionName + "' contains '" + expected + "' but was not found.\r\n" +
                                output;
                return false;
            }

            //assert_not_contains
            if (!output.Contains(expected)) return true;
            _errorMessage = "Expected the '" + sectionName + "' not contains the '" + expected + "' but was found.\r\n" +
                            output;
            return false;
        }

        /// <summary>
        /// Exact ordinal equality with the InnerText, so a trailing line break on either side makes
        /// the two differ.
        /// </summary>
        private bool AssertEquals(string sectionName, string output, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            if (assertNode.Name == "assert_equals")
            {
                if (output == expected) return true;
                _errorMessage = "Expected the '" + sectionName + "' equals '" + expected + "' but was '" + output + "'";
                return false;
            }

            // assert_not_equals
            if (output != expected) return true;
            _errorMessage = "Expected the '" + sectionName + "' not equals '" + expected + "' but was equals";
            return false;
        }

        /// <summary>
        /// Same pattern handling as the whole-output match, limited to one section; the failure
        /// message includes that section's full output.
        /// </summary>
        private bool AssertMatch(string sectionName, string output, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            var regex = NewRegex(expected, assertNode);
            if (regex == null) return false;
            if (assertNode.Name == "assert_match")
            {
                if (regex.IsMatch(output)) return true;
                _errorMessage = "Expected the '" + sectionName + "' match the pattern '" + expected + "' but was '" +
                                output + "'";
                return false;
            }

            if (!regex.IsMatch(output)) return true;
            _errorMessage = "Expected the '" + sectionName + "' not match the pattern '" + expected +
                            "' but match is found in the output '" + output + "'";
            return false;
        }

        /// <summary>
        /// Parses the section output as HTML with HtmlAgilityPack, evaluates the xPath once and
        /// hands the same selection to every nested assert. The attribute is looked up as 'xPath'
        /// with that exact casing.
        /// </summary>
        private bool AssertsBySelectNodes(string sectionName, string output, XmlNode selectNodes)
        {
            if (selectNodes.Attributes == null || selectNodes.Attributes["xPath"] == null)
            {
                _errorMessage =  "select_nodes require the 'xPath' attribute";
                return false;
            }

            var xPath = selectNodes.Attributes["xPath"]!.Value;
            // HtmlAgilityPack accepts malformed markup, so the parse itself does not fail; an
            // empty section gives a document with no elements.
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(output);
            HtmlNodeCollection? htmlSelectedNodes = null;
            // An invalid XPath fails the select_nodes before any of its asserts runs.
            try
            {
                // SelectNodes returns null rather than an empty collection when nothing matches,
                // which is why every nested assert treats null and a count of zero alike.
                htmlSelectedNodes = htmlDocument.DocumentNode.SelectNodes(xPath);
            }
            catch (Exception ex)
            {
                _errorMessage = "Incorrect 'xPath' in select_nodes: " + ex.Message;
                return false;
            }

            // Nested asserts run in document order and the first failure ends the select_nodes;
            // unknown children are ignored.
            for (var node = 0; node < selectNodes.ChildNodes.Count; node++)
            {
                var assertNode = selectNodes.ChildNodes[node];
                switch (assertNode.Name)
                {
                    case "assert_count":
                        if (!AssertCount(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                        break;
                    case "assert_exist":
                    case "assert_not_exist":
                        if (!AssertExist(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                        break;
                    case "assert_empty":
                    case "assert_not_empty":
                        if (!AssertEmpty(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                         break;
                    case "assert_equals":
                    case "assert_not_equals":
                        if (!AssertEquals(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                         break;
                    case "assert_contains":
                    case "assert_not_contains":
                        if (!AssertContains(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                        break;
                    case "assert_match":
                    case "assert_not_match":
                        if (!AssertMatch(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                        break;
                    case "assert_has_attr":
                    case "assert_has_not_attr":
                        if (!AssertHasAttr(sectionName, xPath, htmlSelectedNodes, assertNode)) return false;
                        break;
                }
            }

            return true;
        }


        /// <summary>
        /// The value attribute is parsed with int.TryParse, and the optional 'is' attribute picks
        /// the comparator, defaulting to 'equal'. A null selection counts as 0. Example: value='3'
        /// is='lowerThan' with 2 selected nodes gives 2 &lt; 3 and passes; with 3 nodes it fails,
        /// reporting 'actual was 3'.
        /// </summary>
        private bool AssertCount(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            if (assertNode.Attributes == null || assertNode.Attributes["value"] == null)
            {
                _errorMessage = "Missing 'value' in assert_count";
                return false;
            }

            // Text that is not an integer, or that does not fit an int, fails the assert instead
            // of throwing.
            if (!int.TryParse(assertNode.Attributes["value"]!.Value, out var expected))
            {
                _errorMessage = "Incorrect 'value' in assert_count, expected a non-negative number";
                return false;
            }

            var comparator = "equal";
            if (assertNode.Attributes["is"] != null)
            {
                comparator = assertNode.Attributes["is"]!.Value;
            }

            var count = htmlNodes?.Count ?? 0;
            // Comparator names must match exactly, spelling included; any other value fails the
            // assert rather than falling back to equality.
            switch (comparator)
            {
                case "equal":
                    if (count == expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is equal to " + expected + " in the section " + sectionName + "' but was " + count;
                    return false;
                case "different":
                    if (count != expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is different than " + expected + " in the section " + sectionName + "' but was equal";
                    return false;
                case "lowerThan":
                    if (count < expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is lower than " + expected + " in the section " + sectionName + "' but actual was " + count;
                    return false;
                case "lowerOrEqualThan":
                    if (count <= expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is lower or equal than " + expected + " in the section " + sectionName+ "' but actual was " + count;
                    return false;
                case "greatherThan":
                    if (count > expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is greather than " + expected + " in the section " + sectionName + "' but actual was " + count;
                    return false;
                case "greatherOrEqualThan":
                    if (count >= expected) return true;
                    _errorMessage = "Expected the count '" + xPath + "' elements is greather or equal than " + expected + " in the section " + sectionName + "' but actual was " + count;
                    return false;
                default:
                    _errorMessage = "Incorrect comparator '" + comparator + "' in assert_count";
                    return false;
            }
        }

        /// <summary>
        /// Existence means at least one selected node. assert_exist fails on a null or empty
        /// selection; assert_not_exist passes only then.
        /// </summary>
        private bool AssertExist(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            if (assertNode.Name == "assert_exist")
            {
                if (htmlNodes != null && htmlNodes.Count > 0) return true;
                _errorMessage =  "Expected the '" + xPath + "' elements exists in the '" + sectionName + "' but was not found.";
                return false;
            }

            if (htmlNodes == null || htmlNodes.Count == 0) return true;
            _errorMessage = "Expected the '" + xPath + "' elements not exists in the '" + sectionName + "' but was found";
            return false;
        }

        /// <summary>
        /// Empty means every selected node has an empty InnerHtml, and no selection counts as
        /// empty. The first node with content supplies the failure text. Example: //p over
        /// '&lt;p&gt;&lt;/p&gt;&lt;p&gt;x&lt;/p&gt;' finds 'x' in the second node, so assert_empty
        /// fails reporting 'x' and assert_not_empty passes.
        /// </summary>
        private bool AssertEmpty(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            var isEmpty = true;
            var outputDetected = "";
            if (htmlNodes != null)
            {
                foreach (var nodeDetected in htmlNodes
                             .Where(t => t.InnerHtml != ""))
                {
                    outputDetected = nodeDetected.InnerHtml;
                    isEmpty = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_empty")
            {
                if (isEmpty) return true;
                _errorMessage =  "Expected the '" + xPath + "' elements are empty in the '" + sectionName + "' but was " + outputDetected;
                return false;
            }

            // assert_not_empty
            if (!isEmpty) return true;
            _errorMessage = "Expected the '" + xPath + "' elements are not empty in the '" + sectionName + "' but at least one of them is empty";
            return false;
        }

        /// <summary>
        /// Compares each node's OuterHtml, its own tags included, with the InnerText. Example:
        /// expected text '&lt;b&gt;x&lt;/b&gt;' with //b selecting '&lt;b&gt;x&lt;/b&gt;' and
        /// '&lt;b&gt;y&lt;/b&gt;' fails assert_equals, reporting '&lt;b&gt;y&lt;/b&gt;'. An empty
        /// selection fails assert_equals and passes assert_not_equals.
        /// </summary>
        private bool AssertEquals(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            var outputDetected = "";
            // The flag starts true when there are nodes and is cleared by the first node whose
            // OuterHtml differs from the expected text.
            var allEqual = htmlNodes != null && htmlNodes.Count > 0;
            if (allEqual)
            {
                foreach (var nodeDetected in htmlNodes
                             .Where(t => t.OuterHtml != expected))
                {
                    outputDetected = nodeDetected.OuterHtml;
                    allEqual = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_equals")
            {
                if (allEqual) return true;
                _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' are equals to '" + expected + "' but was " + outputDetected;
                return false;
            }

            // assert_not_equals passes when the selection is empty or at least one node differs;
            // it fails only when every selected node equals the expected text.
            if (!allEqual) return true;
            // assert_not_equals
            _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' are differents to '" + expected + "' but at least one of them is equal";
            return false;
        }


        /// <summary>
        /// Every selected node's OuterHtml must contain the expected text, as an ordinal substring.
        /// Because OuterHtml includes tags and attributes, the text can also be found inside an
        /// attribute value. An empty selection fails assert_contains and passes
        /// assert_not_contains.
        /// </summary>
        private bool AssertContains(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            var outputDetected = "";
            var allContain = htmlNodes != null && htmlNodes.Count > 0;
            if (allContain)
            {
                foreach (var nodeDetected in htmlNodes
                             .Where(t => !t.OuterHtml.Contains(expected)))
                {
                    outputDetected = nodeDetected.OuterHtml;
                    allContain = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_contains")
            {
                if (allContain) return true;
                _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' contains '" + expected + "' but was " + outputDetected;
                return false;
            }

            if (!allContain) return true;
            _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' doesn't contains '" + expected + "' but at least one of them contains that value";
            return false;
        }

        /// <summary>
        /// Each selected node's OuterHtml is tested against the pattern. An invalid pattern fails
        /// before the selection is examined. assert_match needs a non-empty selection in which all
        /// nodes match, and assert_not_match passes as soon as one node does not match.
        /// </summary>
        private bool AssertMatch(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            var expected = assertNode.InnerText;
            var regex = NewRegex(expected, assertNode);
            if (regex == null) return false;
            var outputDetected = "";
            var allMatch = htmlNodes != null && htmlNodes.Count > 0;
            if (allMatch)
            {
                foreach (var nodeDetected in htmlNodes
                             .Where(t => !regex.IsMatch(t.OuterHtml)))
                {
                    outputDetected = nodeDetected.OuterHtml;
                    allMatch = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_match")
            {
                if (allMatch) return true;
                _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' match the pattern '" +
                                expected + "' but was " + outputDetected;
                return false;
            }

            if (!allMatch) return true;
            _errorMessage = "Expected the '" + xPath + "' elements in the '" + sectionName + "' doesn't match the pattern '" +
                            expected + "' but at least one of them match that value: '" + outputDetected + "'";
            return false;
        }

        /// <summary>
        /// Needs a name attribute. On an empty selection assert_has_attr fails and
        /// assert_has_not_attr passes. Otherwise a value attribute selects an exact comparison and
        /// takes precedence over contains; with neither, only the presence of the attribute is
        /// checked.
        /// </summary>
        private bool AssertHasAttr(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, XmlNode assertNode)
        {
            _assertCount++;
            if (assertNode.Attributes == null || assertNode.Attributes["name"] == null)
            {
                _errorMessage = "Missing 'name' attribute in " + assertNode.Name;
                return false;
            }

            var attName = assertNode.Attributes["name"]!.Value;

            if (htmlNodes == null || htmlNodes.Count == 0)
            {
                // Node to check not exists!
                if (assertNode.Name == "assert_has_attr")
                {
                    _errorMessage = "Expected the '" + xPath + "' elements has attribute '" + attName + "' in the '" + sectionName + "' but the nodes selected is empty";
                    return false;
                }
                
                // assert_has_not_attr
                return true;
            }

            if (assertNode.Attributes["value"] != null)
            {
                return AssertHasAttrTestEquals(sectionName, xPath, htmlNodes, attName, assertNode);
            }
            
            if (assertNode.Attributes["contains"] == null)
            {
                return AssertHasAttrTestExist(sectionName, xPath, htmlNodes, attName, assertNode);
            }

            return AssertHasAttrTestContains(sectionName, xPath, htmlNodes, attName, assertNode);
        }

        /// <summary>
        /// Every selected node must carry the attribute for assert_has_attr to pass;
        /// assert_has_not_attr passes as soon as one node lacks it. The caller has already excluded
        /// a null or empty selection.
        /// </summary>
        private bool AssertHasAttrTestExist(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, string attName, XmlNode assertNode)
        {
            _assertCount++;
            var allExists = true;
            foreach (var node in htmlNodes!)
            {
                // Nodes without any attributes are rejected here, before the lookup by name.
                if (!node.HasAttributes)
                {
                    allExists = false; 
                    break;
                }

                if (node.Attributes[attName] == null)
                {
                    allExists = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_has_attr")
            {
                if (allExists) return true;
                _errorMessage = "Expected the '" + xPath + "' elements has the attribute '" + attName + "' in the '" + sectionName +
                                "' but was Null";
                return false;
            }

            // assert_has_not_attr
            if (!allExists) return true;
            _errorMessage = "Expected the '" + xPath + "' elements has not the attribute '" + attName + "' in the '" + sectionName +
                            "' but at least one of them has this attribute";
            return false;
        }

        /// <summary>
        /// Each node's attribute value must equal the value attribute exactly, case included. The
        /// loop stops at the first missing or different value and reports it, with the text 'Null'
        /// for a missing attribute. Example: value='btn' on nodes with class='btn' and class='btn
        /// big' stops at the second and reports 'btn big'.
        /// </summary>
        private bool AssertHasAttrTestEquals(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, string attName, XmlNode assertNode)
        {
            _assertCount++;
            var allEqual = true;

            var expectedValue = assertNode.Attributes["value"]!.Value;
            var valueToCompare = "";
            foreach (var node in htmlNodes!)
            {
                if (!node.HasAttributes)
                {
                    valueToCompare = "Null";
                    allEqual = false;
                    break;
                }

                if (node.Attributes[attName] == null || node.Attributes[attName].Value != expectedValue)
                {
                    valueToCompare = node.Attributes[attName] == null ? "Null" : node.Attributes[attName].Value;
                    allEqual = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_has_attr")
            {
                if (allEqual) return true;
                _errorMessage = "Expected the '" + xPath + "' elements has the attribute '" + attName + "' equals to '" + expectedValue +
                                "' in the '" + sectionName +
                                "' but was " + valueToCompare;
                return false;
            }

            if (!allEqual) return true;
            _errorMessage = "Expected the '" + xPath + "' elements has not the attribute '" + attName + "' equals to '" + expectedValue +
                            "' in the '" + sectionName +
                            "' but at least one of them is equal";
            return false;
        }

        /// <summary>
        /// Like the value check, but the attribute value only has to contain the expected text.
        /// Example: contains='btn' passes for class='btn big'; an empty contains text passes for
        /// any node that has the attribute.
        /// </summary>
        private bool AssertHasAttrTestContains(string sectionName, string xPath, HtmlNodeCollection? htmlNodes, string attName, XmlNode assertNode)
        {
            _assertCount++;
            var allContain = true;
            var expectedValue = assertNode.Attributes["contains"]!.Value;
            var valueToCompare = "";
            foreach (var node in htmlNodes!)
            {
                if (!node.HasAttributes)
                {
                    allContain = false;
                    valueToCompare = "Null";
                    break;
                }

                if (node.Attributes[attName] == null || !node.Attributes[attName].Value.Contains(expectedValue))
                {
                    valueToCompare = node.Attributes[attName] == null ? "Null" : node.Attributes[attName].Value;
                    allContain = false;
                    break;
                }
            }

            if (assertNode.Name == "assert_has_attr")
            {
                if (allContain) return true;
                _errorMessage = "Expected the '" + xPath + "' elements has the attribute '" + attName + "' which contains '" +
                                expectedValue +"' in the '" + sectionName +
                                "' but was " + valueToCompare;
                return false;
            }

            if (!allContain) return true;
            _errorMessage = "Expected the '" + xPath + "' elements has not the attribute '" + attName + "' which contains '" +
                            expectedValue + "' in the '" + sectionName +
                            "' but at least one of them contains the value";
            return false;
        }

        

        #region class members
        /// <summary>
        /// Assigned only in the constructor; when non-null, Run returns a failed result carrying
        /// its message and executes nothing.
        /// </summary>
        private readonly Exception? _lastException;
        private readonly string _adcDirPath = "";
        private readonly string _id = "";
        private readonly string _description = "";

        /// <summary>
        /// The fixture whose direct 'arrange' child runs during ArrangeWithFixture; it is null when
        /// neither the caller nor FixtureHelper provided one.
        /// </summary>
        private readonly XmlNode? _fixture = null;
        private readonly XmlNode _definition = null;
        private readonly XmlNode? _arrangeNode;
        private readonly XmlNode? _assertsNode;
        private readonly XmlNode? _fakeNode;
        private readonly ICase? _case;
        
        /// <summary>
        /// Return code of the last Compile; AssertError treats zero as no error.
        /// </summary>
        private short _compilationErrorCode;
        /// <summary>
        /// Chosen again on every Run, and arrange steps may replace it through the ref parameter.
        /// </summary>
        private IADCEngine? _adcEngine;

        /// <summary>
        /// Counts the asserts evaluated in the current run, failed ones included; reset at the
        /// start of Run.
        /// </summary>
        private int _assertCount;

        /// <summary>
        /// Holds the text of the last failing assert, since each failure assigns rather than
        /// appends; Run then appends the outputs and the last error.
        /// </summary>
        private string _errorMessage = "";
        private string _lastError = "";
        /// <summary>
        /// Output id set by arrange steps and by Compile, and compared by assert_output.
        /// </summary>
        private string _outputId = "";
        /// <summary>
        /// Section outputs from Compile, read by every content assert and appended to the message
        /// when the test fails.
        /// </summary>
        private string _headOutput = "";
        private string _placeholderOutput = "";
        private string _footOutput = "";

        #endregion
    }
}
