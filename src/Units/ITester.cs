using System.Collections.Generic;

namespace ADCUnit.Units
{
    public interface ITester : IExceptionnable
    {
        /// <summary>
        /// Load the config and test files
        /// </summary>
        /// <returns>True if everything loaded fine</returns>
        bool Load(string configFilePath, string testFilePath = "");

        /// <summary>
        /// Tests loaded by the most recent Load call.
        /// </summary>
        ICollection<ITest> Tests { get; }

        string TestFilePath { get; }

        string ConfigFilePath { get; }

        /// <summary>
        /// Applied to the tests that are run.
        /// </summary>
        bool TestAgainstFake { set; get; }

        /// <summary>
        /// Run the test identified by the id
        /// </summary>
        ITestResult Run(string id);

        /// <summary>
        /// Run all the tests
        /// </summary>
        ITestResults RunAll();
    }
}
