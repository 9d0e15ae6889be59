/*
 * Runs single Test definitions whose output comes from a fake_output element instead of an engine,
 * checking each assert element's passing case and the start of each failure message. Run builds
 * the definition around the asserts under test, and Check turns an expected-message string into a
 * pass or a fail. Three theories cover whole-output asserts, head, placeholder and foot section
 * asserts, and select_nodes queries on the placeholder. The last two facts check how a failure
 * ends a run, and how a definition lacking an id or asserts fails before any engine call.
 */
using System.Xml;
using ADCUnit.Units;
using Xunit;

namespace ADCUnit.Tests
{
    /// <summary>
    /// The asserts of a test, run against a fake output: head "&lt;title&gt;T&lt;/title&gt;",
    /// a placeholder with two list items and an empty foot.
    /// </summary>
    public class TestAssertsTests
    {
        private static ITestResult Run(string errorCode, string asserts)
        {
            var definition = new XmlDocument();
            // The section texts are escaped, so they are stored as text rather than child
            // elements, and the asserts see "<title>T</title>" and the list markup. errorCode is
            // added only when given, so "" means an output with no error.
            definition.LoadXml("<test id='t'><fake_output id='main'" + (errorCode == "" ? "" : " errorCode='" + errorCode + "'") + ">" +
                               "<head>&lt;title&gt;T&lt;/title&gt;</head>" +
                               "<placeholder>&lt;ul&gt;&lt;li class=\"a\" title=\"first\"&gt;x&lt;/li&gt;&lt;li class=\"a b\"&gt;y&lt;/li&gt;&lt;/ul&gt;</placeholder>" +
                               "<foot></foot></fake_output><asserts>" + asserts + "</asserts></test>");
            // TestAgainstFake makes the test use fake_output instead of compiling, so Run is
            // called without an engine.
            ITest test = new Test(Example.Folder, null, definition.DocumentElement) {TestAgainstFake = true};
            return test.Run();
        }

        /// <summary>
        /// Asserts placed directly under asserts look at the output as a whole: its id, its error
        /// code and its text. Error code scriptingError is reported as number 3. A bad regex such
        /// as "(" fails with the parser's message after the colon, which is why failures are
        /// compared by prefix.
        /// </summary>
        [Theory]
        [InlineData("", "<assert_output id='main' /><assert_not_output id='other' /><assert_not_error /><assert_not_empty />", "")]
        [InlineData("", "<assert_output id='other' />", "Expected output id 'other' but was 'main'")]
        [InlineData("", "<assert_not_output id='main' />", "Expected output id different than 'main' but was equal")]
        [InlineData("", "<assert_output />", "assert_output require an 'id' attribute")]
        [InlineData("scriptingError", "<assert_error /><assert_error code='scriptingError' />", "")]
        [InlineData("scriptingError", "<assert_error code='noOutput' />", "Expected error with code 'noOutput' but was 'scriptingError'")]
        [InlineData("scriptingError", "<assert_not_error />", "Expected no error but an error occurred with the code 3 (scriptingError)")]
        [InlineData("", "<assert_error />", "Expected error but no error was triggered")]
        [InlineData("", "<assert_empty />", "Expected empty but contains:")]
        [InlineData("", "<assert_match>class=\"a b\"</assert_match><assert_not_match>table</assert_not_match>", "")]
        [InlineData("", "<assert_match>table</assert_match>", "Expected output match the pattern 'table' but was not found")]
        [InlineData("", "<assert_not_match>&lt;li</assert_not_match>", "Expected output not match the pattern '<li' but at least one match.")]
        [InlineData("", "<assert_match>(</assert_match>", "Incorrect pattern '(' in assert_match: ")]
        public void OutputErrorAndMatchAsserts(string errorCode, string asserts, string error)
        {
            Check(Run(errorCode, asserts), error);
        }

        /// <summary>
        /// Section elements run their asserts on one section: equals compares the whole text,
        /// contains looks for a substring, and match applies a regex, so ^&lt;title anchors at the
        /// start of the head. Messages quote the section name, and assert_empty lists the contents
        /// after a CRLF.
        /// </summary>
        [Theory]
        [InlineData("<foot><assert_empty /></foot><head><assert_not_empty /><assert_equals>&lt;title&gt;T&lt;/title&gt;</assert_equals>" +
                    "<assert_not_equals>T</assert_not_equals><assert_contains>T</assert_contains><assert_not_contains>ul</assert_not_contains>" +
                    "<assert_match>^&lt;title</assert_match><assert_not_match>li</assert_not_match></head>", "")]
        [InlineData("<head><assert_empty /></head>", "Expected empty 'head' but contains:\r\n<title>T</title>")]
        [InlineData("<foot><assert_not_empty /></foot>", "Expected non-empty 'foot' but was empty.")]
        [InlineData("<head><assert_equals>T</assert_equals></head>", "Expected the 'head' equals 'T' but was '<title>T</title>'")]
        [InlineData("<head><assert_not_equals>&lt;title&gt;T&lt;/title&gt;</assert_not_equals></head>", "Expected the 'head' not equals '<title>T</title>' but was equals")]
        [InlineData("<head><assert_contains>ul</assert_contains></head>", "Expected the 'head' contains 'ul' but was not found.")]
        [InlineData("<head><assert_not_contains>T</assert_not_contains></head>", "Expected the 'head' not contains the 'T' but was found.")]
        [InlineData("<placeholder><assert_match>table</assert_match></placeholder>", "Expected the 'placeholder' match the pattern 'table' but was '<ul>")]
        [InlineData("<placeholder><assert_not_match>li</assert_not_match></placeholder>", "Expected the 'placeholder' not match the pattern 'li' but match is found")]
        [InlineData("<head><assert_not_match>(</assert_not_match></head>", "Incorrect pattern '(' in assert_not_match: ")]
        public void SectionAsserts(string asserts, string error)
        {
            Check(Run("", asserts), error);
        }

        /// <summary>
        /// select_nodes applies an XPath to the placeholder and runs its asserts over the nodes
        /// selected. //li selects two items (count 2, greatherThan 1, lowerOrEqualThan 2); //table
        /// selects none, so exist fails but empty, count 0 and has_not_attr pass. On a non-empty
        /// selection, equals, contains and has_attr must hold for each node: the first li fails
        /// equals and contains, and the second fails has_attr for title and for class value 'a'.
        /// has_attr on an empty selection fails outright. count needs a non-negative number, and an
        /// unknown is comparator is rejected.
        /// </summary>
        [Theory]
        [InlineData("<select_nodes xPath='//li'><assert_count value='2' /><assert_count value='1' is='greatherThan' /><assert_count value='2' is='lowerOrEqualThan' />" +
                    "<assert_exist /><assert_not_empty /><assert_contains>&lt;li</assert_contains><assert_not_contains>table</assert_not_contains>" +
                    "<assert_match>class=\"a</assert_match><assert_not_match>table</assert_not_match><assert_not_equals>x</assert_not_equals>" +
                    "<assert_has_attr name='class' /><assert_has_attr name='class' contains='a' /><assert_has_not_attr name='title' />" +
                    "<assert_has_not_attr name='class' value='a' /></select_nodes>" +
                    "<select_nodes xPath='//table'><assert_not_exist /><assert_count value='0' /><assert_empty /><assert_has_not_attr name='class' /></select_nodes>" +
                    "<select_nodes xPath='//li[2]'><assert_equals>&lt;li class=\"a b\"&gt;y&lt;/li&gt;</assert_equals><assert_has_attr name='class' value='a b' /></select_nodes>", "")]
        [InlineData("<select_nodes><assert_exist /></select_nodes>", "select_nodes require the 'xPath' attribute")]
        [InlineData("<select_nodes xPath='//li['><assert_not_exist /></select_nodes>", "Incorrect 'xPath' in select_nodes: ")]
        [InlineData("<select_nodes xPath='//li'><assert_match>(</assert_match></select_nodes>", "Incorrect pattern '(' in assert_match: ")]
        [InlineData("<select_nodes xPath='//li'><assert_count /></select_nodes>", "Missing 'value' in assert_count")]
        [InlineData("<select_nodes xPath='//li'><assert_count value='two' /></select_nodes>", "Incorrect 'value' in assert_count, expected a non-negative number")]
        [InlineData("<select_nodes xPath='//li'><assert_count value='2' is='bigger' /></select_nodes>", "Incorrect comparator 'bigger' in assert_count")]
        [InlineData("<select_nodes xPath='//li'><assert_count value='3' /></select_nodes>", "Expected the count '//li' elements is equal to 3 in the section placeholder' but was 2")]
        [InlineData("<select_nodes xPath='//li'><assert_count value='2' is='lowerThan' /></select_nodes>", "Expected the count '//li' elements is lower than 2 in the section placeholder' but actual was 2")]
        [InlineData("<select_nodes xPath='//table'><assert_exist /></select_nodes>", "Expected the '//table' elements exists in the 'placeholder' but was not found.")]
        [InlineData("<select_nodes xPath='//li'><assert_not_exist /></select_nodes>", "Expected the '//li' elements not exists in the 'placeholder' but was found")]
        [InlineData("<select_nodes xPath='//li'><assert_empty /></select_nodes>", "Expected the '//li' elements are empty in the 'placeholder' but was x")]
        [InlineData("<select_nodes xPath='//li'><assert_equals>&lt;li class=\"a b\"&gt;y&lt;/li&gt;</assert_equals></select_nodes>",
            "Expected the '//li' elements in the 'placeholder' are equals to '<li class=\"a b\">y</li>' but was <li class=\"a\" title=\"first\">x</li>")]
        [InlineData("<select_nodes xPath='//li'><assert_contains>b</assert_contains></select_nodes>",
            "Expected the '//li' elements in the 'placeholder' contains 'b' but was <li class=\"a\" title=\"first\">x</li>")]
        [InlineData("<select_nodes xPath='//li'><assert_not_match>li</assert_not_match></select_nodes>",
            "Expected the '//li' elements in the 'placeholder' doesn't match the pattern 'li' but at least one of them match")]
        [InlineData("<select_nodes xPath='//li'><assert_has_attr /></select_nodes>", "Missing 'name' attribute in assert_has_attr")]
        [InlineData("<select_nodes xPath='//table'><assert_has_attr name='class' /></select_nodes>",
            "Expected the '//table' elements has attribute 'class' in the 'placeholder' but the nodes selected is empty")]
        [InlineData("<select_nodes xPath='//li'><assert_has_attr name='title' /></select_nodes>",
            "Expected the '//li' elements has the attribute 'title' in the 'placeholder' but was Null")]
        [InlineData("<select_nodes xPath='//li'><assert_has_attr name='class' value='a' /></select_nodes>",
            "Expected the '//li' elements has the attribute 'class' equals to 'a' in the 'placeholder' but was a b")]
        [InlineData("<select_nodes xPath='//li'><assert_has_attr name='title' contains='fir' /></select_nodes>",
            "Expected the '//li' elements has the attribute 'title' which contains 'fir' in the 'placeholder' but was Null")]
        [InlineData("<select_nodes xPath='//li'><assert_has_not_attr name='class' contains='a' /></select_nodes>",
            "Expected the '//li' elements has not the attribute 'class' which contains 'a' in the 'placeholder' but at least one of them contains the value")]
        public void SelectNodesAsserts(string asserts, string error)
        {
            // The rows are wrapped in placeholder so that their XPath runs against the list
            // markup.
            Check(Run("", "<placeholder>" + asserts + "</placeholder>"), error);
        }

        [Fact]
        public void AFailureStopsTheAssertsAndAddsTheOutputs()
        {
            ITestResult result = Run("", "<assert_not_error /><placeholder><select_nodes xPath='//li'><assert_has_attr name='class' />" +
                                         "</select_nodes></placeholder><assert_empty /><assert_not_empty />");

            // Asserts counted: 1 for assert_not_error, 2 for has_attr and 1 for the failing
            // assert_empty, giving 4; select_nodes itself adds none.
            Assert.False(result.Success);
            // has_attr counts twice; the assert after the failure is not run.
            Assert.Equal(4, result.AssertCount);
            // The failure text is followed by an OUTPUTS block that lists head, placeholder and
            // foot (empty here), each under its own heading and joined with CRLF.
            Assert.Equal("Expected empty but contains:\r\n\r\n==== OUTPUTS ====\r\n\r\nHead section:\r\n<title>T</title>\r\n" +
                         "\r\nPlaceholder section:\r\n<ul><li class=\"a\" title=\"first\">x</li><li class=\"a b\">y</li></ul>\r\n" +
                         "\r\nFoot section:\r\n\r\n", result.ErrorMessage);
        }

        /// <summary>
        /// The test node is checked first: a missing id or a missing asserts element fails before
        /// anything else.
        /// </summary>
        [Theory]
        [InlineData("<test><asserts /></test>", "Missing 'id' attribute on 'test' node")]
        [InlineData("<test id='t' />", "Missing 'asserts' node")]
        public void ADefinitionWithoutIdOrAssertsFailsWithoutRunning(string xml, string error)
        {
            var definition = new XmlDocument();
            definition.LoadXml(xml);

            var engine = new ArrangeHelperTests.RecordingEngine();
            // Run is given an engine here, unlike the other tests, so an empty call list shows the
            // check happens before the component is loaded.
            ITestResult result = new Test(Example.Folder, null, definition.DocumentElement).Run(engine);

            Assert.False(result.Success);
            Assert.Empty(engine.Calls);
            Assert.Equal(error, result.ErrorMessage);
            Assert.Equal(0, result.AssertCount);
        }

        /// <summary>
        /// An empty expected message means the result must succeed, with the actual message shown
        /// if it does not. Otherwise the result must fail with a message that starts with the
        /// expected text, since some messages go on with exception details or the outputs block.
        /// </summary>
        private static void Check(ITestResult result, string error)
        {
            if (error == "")
            {
                Assert.True(result.Success, result.ErrorMessage);
            }
            else
            {
                Assert.False(result.Success);
                Assert.StartsWith(error, result.ErrorMessage);
            }
        }
    }
}
