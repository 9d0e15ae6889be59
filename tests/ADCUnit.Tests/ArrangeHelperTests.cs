/*
 * Drives ArrangeHelper.Arrange and Test.Run against an IADCEngine that only records each call as a
 * line of text, so the tests can compare which engine calls an arrange leads to, in what order and
 * with what formatted arguments. The Arrange helper starts the output id at "kept", so an id still
 * "kept" afterwards shows that no output element supplied one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ADCUnit.Units;
using Xunit;

namespace ADCUnit.Tests
{
    public class ArrangeHelperTests
    {
        /// <summary>
        /// Records the calls an arrange makes.
        /// </summary>
        public class RecordingEngine : IADCEngine
        {
            public readonly List<string> Calls = new List<string>();

            public bool LoadADCFile(string path)
            {
                Calls.Add("load " + path);
                // Every method reports success, so the recorded lines depend only on the arrange
                // XML.
                return true;
            }

            public bool LoadSurveyXml(string surveyXml, string currentQuestion)
            {
                Calls.Add("survey " + currentQuestion + " " + surveyXml);
                return true;
            }

            public bool SetProperty(string id, string value)
            {
                Calls.Add("property " + id + "=" + value);
                return true;
            }

            public bool SetBrowser(string identity, string resolution, string capabilities)
            {
                Calls.Add("browser " + identity + " | " + resolution + " | " + capabilities);
                return true;
            }

            public short Compile(out string errorMessage, ref string outputId, out string head, out string placeholder, out string foot)
            {
                Calls.Add("compile " + outputId);
                // A zero return with empty sections stands for a compile with no error and no
                // output.
                errorMessage = head = placeholder = foot = "";
                return 0;
            }
        }

        private static string Arrange(string xml, RecordingEngine recorder)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            string outputId = "kept";
            IADCEngine engine = recorder;
            ArrangeHelper.Arrange(doc.DocumentElement, ref outputId, ref engine);
            return outputId;
        }

        [Fact]
        public void ArrangesSurveyThenBrowserThenProperties()
        {
            var recorder = new RecordingEngine();
            string outputId = Arrange(
                "<arrange><properties><property id='title'><value>Hello</value></property>" +
                "<property id='commented'><!-- first --><value>lost</value></property><property><value>no id</value></property></properties>" +
                "<browser name='IE' other='x' version='9' mobile='false' os='Windows'><resolution width='1024' height='768' />" +
                "<support name='cookies' value='true' /><pluginVersion name='flash' value='11.2' /><support name='incomplete' /></browser>" +
                "<Survey CurrentQuestion='q1'><q /></Survey><output id='first' /><output id='second' /></arrange>", recorder);

            // With two output elements, the later id, "second", is the one left behind.
            Assert.Equal("second", outputId);
            // The XML gives properties, then browser, then Survey, yet the calls run survey,
            // browser, properties. The survey call carries the element's outer XML, requoted with
            // double quotes. In the browser line, strings are quoted while version, mobile and
            // true stay bare; the unknown 'other' attribute and the support without a value are
            // dropped. A property with a comment before its value records an empty value, and one
            // without an id is skipped.
            Assert.Equal(new[]
            {
                "survey q1 <Survey CurrentQuestion=\"q1\"><q /></Survey>",
                "browser name:\"IE\",version:9,mobile:false,os:\"Windows\" | width:1024,height:768 | cookies:true,flash:\"11.2\"",
                "property title=Hello",
                "property commented="
            }, recorder.Calls);
        }

        [Fact]
        public void SkipsWhatTheArrangeLacks()
        {
            var recorder = new RecordingEngine();
            // Lower-case 'survey' is not matched, an output without an id leaves "kept", and a
            // Survey without CurrentQuestion loads with an empty question, hence the two spaces.
            Assert.Equal("kept", Arrange("<arrange><survey CurrentQuestion='q1' /><output /><Survey /></arrange>", recorder));
            Assert.Equal(new[] {"survey  <Survey />"}, recorder.Calls);

            string outputId = "kept";
            IADCEngine engine = recorder;
            ArrangeHelper.Arrange(null, ref outputId, ref engine);
            Assert.Equal("kept", outputId);
            Assert.Single(recorder.Calls);
        }
    
        [Fact]
        public void ATestArrangesFromTheFixturesToItsOwnArrangeThenCompiles()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><cases id='c'><case description='case' fixture='multiple.xml'><arrange><properties>" +
                        "<property id='title'><value>from case</value></property></properties></arrange></case></cases>" +
                        "<test id='t' fixture='single.xml'><arrange><output id='plain' /></arrange><asserts /></test></root>");
            ICasesManager cases = CasesManager.GetInstance();
            // Registration goes to the instance just obtained; the next file shows that it does
            // not reach later GetInstance results.
            cases.RegisterCases(doc.DocumentElement.FirstChild);
            var recorder = new RecordingEngine();

            new Test(Example.Folder, null, doc.DocumentElement.LastChild, cases.GetCases("c").Single()).Run(recorder);

            Assert.Equal("load " + Example.Folder, recorder.Calls[0]);
            // Both fixture titles are set before the case's own 'from case', and Compile gets
            // 'plain' from the test's own arrange.
            Assert.Equal(new[] {"property title=A multiple question", "property title=A single question", "property title=from case"},
                recorder.Calls.Where(c => c.StartsWith("property")));
            Assert.Equal("compile plain", recorder.Calls.Last());
        }
    }
}
