/*
 * Stands in for DateTime.Now: between StartStubbing and StopStubbing on the same thread, Now
 * returns a fixed zero-tick time instead of the clock.
 */
using System;

namespace Typemock.Interceptors
{
    public struct InterceptDateTime
    {
        /// <summary>
        /// Per-thread flag that starts false, so other threads keep reading the real clock.
        /// </summary>
        [ThreadStatic] static bool shouldFake;

        internal static void StartStubbing()
        {
            shouldFake = true;
        }
        internal static void StopStubbing()
        {
            shouldFake = false;
        }

        public static DateTime Now
        {
            get
            {
                if (shouldFake)
                {
                    // Zero ticks is midnight, 1 January 0001, the same value as DateTime.MinValue.
                    return new DateTime(0);
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }
    }
}
