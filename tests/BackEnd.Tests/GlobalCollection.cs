using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Test classes that share global state (settings, static singletons, the database) run one
    /// after another in this collection.
    /// </summary>
    [CollectionDefinition("Global")]
    public class GlobalCollection { }
}
