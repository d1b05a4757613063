using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.DistributedLock;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// Issue #3 job 4: the distributed lock, in a process whose default cache is Redis.
    /// </summary>
    [Collection("T3 default cache")]
    public class LockTests
    {
        [Fact]
        public void SecondTakerIsRefusedUntilReleaseOrExpiry()
        {
            var key = T3.NewKey("lock");
            using (T3.RedisAsDefault())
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
