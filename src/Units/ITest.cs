/*
 * A test with an id and description that runs against an optional engine and can be switched to
 * fakes.
 */
namespace ADCUnit.Units
{
    public interface ITest : IExceptionnable
    {
        string Id { get; }
        string Description { get; }

        bool TestAgainstFake { set; get; }
        ITestResult Run(IADCEngine engine = null);
    }
}
