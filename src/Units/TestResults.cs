/*
 * Holds the results for one test file as a list, along with totals that start at zero.
 */
using System.Collections.Generic;

namespace ADCUnit.Units
{
    public class TestResults : List<ITestResult>, ITestResults
    {
        private readonly string _testFileName = "";

        public TestResults(string testFileName)
        {
            Duration = 0;
            FailureCount = 0;
            SuccessCount = 0;
            AssertCount = 0;
            _testFileName = testFileName;
        }

        public string TestFileName
        {
            get { return _testFileName; }
        }

        #region ITestResults Members

        /// <summary>
        /// These are plain settable counters: adding or removing list items does not change them,
        /// so callers must update them.
        /// </summary>
        public int SuccessCount { get; set; }

        public int FailureCount { get; set; }

        public int AssertCount { get; set; }

        public double Duration { get; set; }

        #endregion
    }
}
