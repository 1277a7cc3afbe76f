using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("com.quadaro.commons.Tests.HttpRuntimeLast", "com.quadaro.commons.Tests")]

namespace com.quadaro.commons.Tests
{
    /// <summary>
    /// Under Mono, once a test touches HttpRuntime, ConfigurationManager stops reading this assembly's
    /// config file: the tests that touch it are in the collection NAME, which runs last.
    /// </summary>
    public class HttpRuntimeLast : ITestCollectionOrderer
    {
        public const string NAME = "HttpRuntime";

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // OrderBy on a bool puts false first, so the NAME collection runs last. OrderBy is
            // stable, so the other collections keep their order.
            return testCollections.OrderBy(collection => collection.DisplayName == NAME);
        }
    }
}
