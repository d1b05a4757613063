/*
 * Runs a delegate up to tryNum times, pausing a random 500 to 999 ms between failed attempts, and
 * rethrows the last exception when attempts run out. The function and action overloads for one to
 * four arguments share the same loop. The arguments are passed unchanged to every attempt.
 * Example: with the default tryNum of 3, a delegate that always throws runs three times with two
 * pauses, and the third exception escapes. A tryNum of 1 or less means a single attempt with no
 * retry.
 */
using System;
using System.Threading;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 函数様式封装
    /// </summary>
    public class ReTryTools
    {
        /// <summary>
        /// The seed is the current millisecond (0 to 999), so calls within the same millisecond
        /// pick the same delay. Next(500, 1000) excludes 1000.
        /// </summary>
        private static void SleepWhile()
        {
            var random = new Random(DateTime.Now.Millisecond);
            var ms = random.Next(500, 1000);
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Returns the first successful result. A null fn returns default(R) (null, 0 or false)
        /// without calling anything. Every exception type is retried, not only particular ones.
        /// </summary>
        public static R ReTry<A1,R>(Func<A1,R> fn,A1 args1,int tryNum=3)
        {
            int t = 0;
            if (fn == null) return default(R);
            while (true)
            {
                try
                {
                    return fn.Invoke(args1);
                }
                catch (Exception ex)
                {
                    // t counts failures; the loop retries while fewer than tryNum failures have
                    // occurred.
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        // Only the last exception is rethrown; the earlier ones are discarded.
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Two-argument function form, with the same null check and retry count.
        /// </summary>
        public static R ReTry<A1, A2, R>(Func<A1,A2, R> fn, A1 args1,A2 args2, int tryNum = 3)
        {
            int t = 0;
            if (fn == null) return default(R);
            while (true)
            {
                try
                {
                    return fn.Invoke(args1, args2);
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Three-argument function form, with the same rules.
        /// </summary>
        public static R ReTry<A1, A2, A3, R>(Func<A1, A2, A3, R> fn, A1 args1, A2 args2, A3 args3, int tryNum = 3)
        {
            int t = 0;
            if (fn == null) return default(R);
            while (true)
            {
                try
                {
                    return fn.Invoke(args1, args2, args3);
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Four-argument function form, with the same rules.
        /// </summary>
        public static R ReTry<A1, A2, A3, A4, R>(Func<A1, A2, A3, A4, R> fn, A1 args1, A2 args2, A3 args3, A4 args4, int tryNum = 3)
        {
            int t = 0;
            if (fn == null) return default(R);
            while (true)
            {
                try
                {
                    return fn.Invoke(args1, args2, args3, args4);
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }


        /// <summary>
        /// Action forms have no null check. A null fn throws NullReferenceException on Invoke,
        /// which is caught and retried like any other failure before it escapes.
        /// </summary>
        public static void ReTry<A1>(Action<A1> fn, A1 args1, int tryNum = 3)
        {
            int t = 0;
            while (true)
            {
                try
                {
                    fn.Invoke(args1);
                    // The loop ends after the first run that does not throw.
                    break;
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Two-argument action form, with the same rules.
        /// </summary>
        public static void ReTry<A1, A2>(Action<A1, A2> fn, A1 args1, A2 args2, int tryNum = 3)
        {
            int t = 0;
            while (true)
            {
                try
                {
                    fn.Invoke(args1, args2);
                    break;
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Three-argument action form, with the same rules.
        /// </summary>
        public static void ReTry<A1, A2, A3>(Action<A1, A2, A3> fn, A1 args1, A2 args2, A3 args3, int tryNum = 3)
        {
            int t = 0;
            while (true)
            {
                try
                {
                    fn.Invoke(args1, args2, args3);
                    break;
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Four-argument action form, with the same rules.
        /// </summary>
        public static void ReTry<A1, A2, A3, A4>(Action<A1, A2, A3, A4> fn, A1 args1, A2 args2, A3 args3, A4 args4, int tryNum = 3)
        {
            int t = 0;
            while (true)
            {
                try
                {
                    fn.Invoke(args1, args2, args3, args4);
                    break;
                }
                catch (Exception ex)
                {
                    t++;
                    if (t < tryNum)
                    {
                        SleepWhile();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }
    }
}
