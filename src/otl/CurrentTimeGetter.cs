/*
 * Returns UTC wall-clock milliseconds, cached per thread. While Environment.TickCount still reads
 * the same value, the cached result is reused and DateTime.UtcNow is skipped.
 */
using System;

namespace com.priverix.bugtale.agent.otl
{
    class CurrentTimeGetter
    {
        [ThreadStatic]
        private static long lastTicksMillis = -1;
        [ThreadStatic]
        private static long nowMillisCached = -1;

        public static long NowMillis {
            get {
                // Only equality is tested, so a wrapping TickCount merely forces a fresh read.
                long currentTicksMillis = Environment.TickCount;
                if (currentTicksMillis == lastTicksMillis)
                {
                    return nowMillisCached;
                }
                else
                {
                    lastTicksMillis = currentTicksMillis;
                    nowMillisCached = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
                    return nowMillisCached;
                }
            }
        }
    }
}
