/*
 * Returns the real current time, except that between StartStubbing and StopStubbing on the same
 * thread it returns default(DateTime).
 */
using System;

namespace TypeMock.Interceptors
{

    /// <summary>
    /// Intercepts DateTime
    /// </summary>    
    public struct InterceptDateTime
    {
        /// <summary>
        /// Each thread has its own flag, starting false, so stubbing on one thread leaves other
        /// threads reading the real clock.
        /// </summary>
        [ThreadStatic]
        static Boolean shouldFake;

        internal static void StartStubbing()
        {
            shouldFake = true;
        }

        internal static void StopStubbing()
        {
            shouldFake = false;
        }

        /// <summary>
        /// Intercept get datetime
        /// </summary>
        public static DateTime Now
        {
            get 
            {
                // When faked, this is the zero-tick value, midnight of year 1.
                if (shouldFake)
                    return new DateTime();

                return DateTime.Now; 
            }
        }
    }
}
