using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.DistributedLock;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// The distributed lock, in a process whose default cache is Redis.
    /// </summary>
    [Collection("Redis default cache")]
    public class LockTests
    {
        [Fact]
        public void SecondTakerIsRefusedUntilReleaseOrExpiry()
        {
            var key = CacheTestTool.NewKey("lock");
            using (CacheTestTool.RedisAsDefault())
            using (var one = new AllevikLockManager())
            using (var two = new AllevikLockManager())
            {
                var held = one.TryGetLock(key);
                Assert.NotNull(held);
                Assert.NotNull(CacheManager.GetCache().LockQuery(key, null));
                Assert.Null(two.TryGetLock(key, 300));
                one.ReleaseLock(held);
                Assert.NotNull(two.TryGetLock(key, 0, 500));
                Assert.Null(one.TryGetLock(key));
                Assert.NotNull(one.TryGetLock(key, 3000));
            }
        }
    }
}
