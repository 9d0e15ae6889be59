/*
 * The result of one test run: the test, its assert count, error message, success and duration.
 */
namespace ADCUnit.Units
{
    public interface ITestResult
    {
        ITest Test { get; }

        int AssertCount { get; }

        string ErrorMessage { get; }

        bool Success { get; }

        double Duration { get; }
    }
}
