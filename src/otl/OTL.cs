/*
 * Per-thread entry point that forwards log events to its own Cer. g lazily creates the thread's
 * instance, since otl is ThreadStatic. Each aCE overload maps its argument count to the
 * extraObjectCount code Cer expects: 0 to 3 for fixed extras, or the negated array length for the
 * array form.
 */
using System;

namespace com.priverix.bugtale.agent.otl
{
    public class OTL
    {
        [ThreadStatic]
        public static OTL otl = null;
        /// <summary>
        /// Each OTL owns exactly one Cer, created in the private constructor.
        /// </summary>
        internal readonly Cer c = null;

        public static OTL g()
        {
            // Only g creates instances, so each thread gets at most one through this path.
            if (otl == null)
            {
                otl = new OTL();
            }
            return otl;
        }

        private OTL()
        {
            c = new Cer();
        }

        public void aCE(String loggerName, sbyte providerId, int level, object obj)
        {
            c.doACE(loggerName, providerId, level, 0, obj, null, null, null);
        }

        public void aCE(String loggerName, sbyte providerId, int level, object obj1, object obj2)
        {
            c.doACE(loggerName, providerId, level, 1, obj1, obj2, null, null);
        }

        public void aCE(String loggerName, sbyte providerId, int level, object obj1, object obj2, object obj3)
        {
            c.doACE(loggerName, providerId, level, 2, obj1, obj2, obj3, null);
        }

        public void aCE(String loggerName, sbyte providerId, int level, object obj1, object obj2, object obj3, object obj4)
        {
            // Four objects give count 3, and obj4 lands in Cer's obj3 slot.
            c.doACE(loggerName, providerId, level, 3, obj1, obj2, obj3, obj4);
        }

        /// <summary>
        /// The array length is passed negated so Cer treats obj1 as an array; a null or empty array
        /// gives count 0 and stores nothing extra.
        /// </summary>
        public void aCE(String loggerName, sbyte providerId, int level, object obj, object[] args)
        {
            int extraObjectCount = args == null ? 0 : args.Length;
            // For example, three args give count -3, and Cer converts each element into a string
            // array in slot 1.
            c.doACE(loggerName, providerId, level, -extraObjectCount, obj, extraObjectCount == 0 ? null : args, null, null);
        }
    }
}
