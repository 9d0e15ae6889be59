namespace ADCUnit.Units
{
    /// <summary>
    /// Immutable outcome of one test run; Test is null when the run never started, as Run does for
    /// an unknown id.
    /// </summary>
    public class TestResult : ITestResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TestResult(ITest test, bool success, string errorMessage, double duration, int assertCount)
        {
            this.Test = test;
            this.Success = success;
            this.ErrorMessage = errorMessage;
            // Duration is in milliseconds; a run that never started records 0 for both duration
            // and asserts.
            this.Duration = duration;
            this.AssertCount = assertCount;
        }

        /// <summary>
        /// Gets the test
        /// </summary>
        public ITest Test { get; private set; }
        /// <summary>
        /// Gets the number of asserts
        /// </summary>
        public int AssertCount { get; private set; }
        /// <summary>
        /// Gets the error message
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Gets if the test is a success
        /// </summary>
        public bool Success { get; private set; }
        /// <summary>
        /// Gets the duration in millisecondes
        /// </summary>
        public double Duration { get; private set; }
    }
}
