/*
 * Wraps an ADC engine tester control behind IADCEngine so that a test can load an ADC file, survey
 * XML, properties and browser settings, and then compile output. If the instance is built with a
 * non-null fake-output XML node, every method skips the control. In that case the loads and
 * setters report success, and Compile answers with the id, error code, head, placeholder and foot
 * read from that node. Otherwise each call goes to the control, where a return code of zero counts
 * as success. A failed real Compile gets extra error detail appended to its message.
 */
using System;
using System.Xml;
using AxADCEngineTesterLib;

namespace ADCUnit.Units
{
    public class ADCEngine : IADCEngine
    {
        /// <summary>
        /// When non-null, the instance is in fake mode: no control is created, and Compile builds
        /// its answer from this node.
        /// </summary>
        private readonly XmlNode _fakeOutput;
        private readonly AxADCEngineTester _adcEngineTester;
        /// <summary>
        /// Path of the last successful real load; LoadADCFile compares against it to skip a repeat
        /// load.
        /// </summary>
        private string _lastUsedADC = "";

        public ADCEngine()
        {
            _adcEngineTester = new AxADCEngineTester();
            _adcEngineTester.CreateControl();
        }

        public ADCEngine(XmlNode fakeOutput)
        {
            _fakeOutput = fakeOutput;
            // A null node falls back to a real control, the same as the parameterless constructor.
            if (_fakeOutput != null) return;
            _adcEngineTester = new AxADCEngineTester();
            _adcEngineTester.CreateControl();
        }

        /// <summary>
        /// Uses a control supplied by the caller, so CreateControl is not called here, and fake
        /// mode is off because _fakeOutput stays null.
        /// </summary>
        public ADCEngine(AxADCEngineTester engineTester)
        {
            _adcEngineTester = engineTester;
        }

        public bool LoadADCFile(string path)
        {
            if (_fakeOutput != null)
            {
                return true;
            }

            // Loading the same path again is skipped. Only a successful load records the path, so
            // a retry after a failed load loads again.
            if (_lastUsedADC == path)
            {
                return true;
            }
            // The control signals success with return code 0; any other code counts as a failure.
            var success = (_adcEngineTester.LoadADCFile(path) == 0);
            _lastUsedADC = success ? path : "";
            return success;
        }

        public bool LoadSurveyXml(string surveyXml, string currentQuestion)
        {
            if (_fakeOutput != null)
            {
                return true;
            }
            var success = (_adcEngineTester.LoadSurveyXML(surveyXml) == 0);
            // The active question is set only after the survey loaded and only when a question was
            // given.
            if (success && !String.IsNullOrEmpty(currentQuestion))
            {
                _adcEngineTester.ActiveQuestion = currentQuestion;
            }
            return success;
        }

        public bool SetProperty(string id, string value)
        {
            if (_fakeOutput != null)
            {
                return true;
            }
            return (_adcEngineTester.SetVariable(id, value) == 0);
        }

        public bool SetBrowser(string identity, string resolution, string capabilities)
        {
            if (_fakeOutput != null)
            {
                return true;
            }
            // The control call gives no status here, so success is reported whatever it did.
            _adcEngineTester.SetBrowser(identity, resolution, capabilities);
            return true;
        }

        public short Compile(out string errorMessage, ref string outputId, out string head, out string placeholder, out string foot)
        {
            // Every out value starts empty so that each return path leaves them assigned.
            head = "";
            placeholder = "";
            foot = "";
            errorMessage = "";
            short returnValue = 0;
            if (_fakeOutput != null)
            {
                if (_fakeOutput.Attributes != null)
                {
                    // When the node has attributes, outputId is replaced, by an empty string if
                    // there is no id attribute; when it has none, the caller's value is kept.
                    var fakeOutputId = _fakeOutput.Attributes["id"] != null ? _fakeOutput.Attributes["id"].Value : "";
                    outputId = fakeOutputId;
                    if (_fakeOutput.Attributes["errorCode"] != null)
                    {
                        // Without an errorCode attribute the fake compile returns 0, which means
                        // success.
                        returnValue = Tester.ErrorCodeToShort(_fakeOutput.Attributes["errorCode"].Value);
                    }
                }

                if (_fakeOutput.HasChildNodes)
                {
                    // Child names other than head, placeholder and foot are ignored; a repeated
                    // name overwrites the earlier text.
                    for (var i = 0; i < _fakeOutput.ChildNodes.Count; i++)
                    {
                        switch (_fakeOutput.ChildNodes[i].Name)
                        {
                            case "head":
                                head = _fakeOutput.ChildNodes[i].InnerText;
                                break;
                            case "placeholder":
                                placeholder = _fakeOutput.ChildNodes[i].InnerText;
                                break;
                            case "foot":
                                foot = _fakeOutput.ChildNodes[i].InnerText;
                                break;
                        }
                    }
                }

                return returnValue;
            }
            returnValue = _adcEngineTester.Compile(ref errorMessage, ref outputId, ref head, ref placeholder, ref foot);
            if (returnValue != 0)
            {
                var line = 0;
                var errorCharOffset = 0;
                var errorCharCount = 0;
                string codeSnippet = "";
                // Asks the control where the failure lies so the message can point at the code.
                _adcEngineTester.GetErrorInfo(ref line, ref errorCharOffset, ref errorCharCount, ref codeSnippet);
                // For example, offset 5 and count 3 append "Character: 5 to 8 in the following
                // code:" followed by the snippet.
                if (codeSnippet != "" && errorCharOffset >= 0 && errorCharCount > 0)
                {
                    errorMessage += "\r\nCharacter: " + errorCharOffset + " to " + (errorCharOffset + errorCharCount) +
                                    " in the following code:\r\n" + codeSnippet;
                }
                else
                {
                    // Without usable position data, a text for the return code is appended
                    // instead.
                    errorMessage += "\r\n" + Tester.ErrorCodeToString(returnValue);
                }
            }
            return returnValue;
        }


    }
}
