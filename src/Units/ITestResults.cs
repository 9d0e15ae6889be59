/*
 * Results for one test file, with settable totals for successes, failures, asserts and duration.
 */
using System.Collections.Generic;

namespace ADCUnit.Units
{
    public interface ITestResults : ICollection<ITestResult>
    {
        string TestFileName { get; }

        int SuccessCount { get; set; }

        int FailureCount { get; set; }

        int AssertCount { get; set; }

        double Duration { get; set; }
    }
}
