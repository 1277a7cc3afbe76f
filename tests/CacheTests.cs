using Xunit;

namespace com.quadaro.commons.Tests
{
    [Collection(HttpRuntimeLast.NAME)]
    public class CacheTests
    {
        [Fact]
        public void CacheAccessAndClearing()
        {
            CacheHelper.Cache.Insert("cache test", "value");
            Assert.Equal("value", CacheHelper.Cache["cache test"]);
            CacheHelper.Clear();
            Assert.Null(CacheHelper.Cache["cache test"]);
            Assert.Equal(0, CacheHelper.Cache.Count);
        }
    }
}
