/*
 * Draws a random starting index from min up to, but not including, max, using a generator seeded
 * with the current millisecond.
 */
using System;

namespace Allevik.FrameWorkCore.Router
{
    public class RouterManager
    {
        public static int GetPool(IUri uri)
        {
            return 0;
        }

        /// <summary>
        /// 随机起始节点
        /// </summary>
        public static int GetRandom(int min, int max)
        {
            Random ran = new Random(DateTime.Now.Millisecond);
            int RandKey = ran.Next(min, max);
            return RandKey;
        }
    }
}
