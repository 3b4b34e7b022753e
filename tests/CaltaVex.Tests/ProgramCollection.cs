using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// Tests that set Caliburn's IoC or other static state run one at a time in this collection.
    /// </summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }
}
