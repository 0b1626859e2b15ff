using System;

namespace RenlaDor.Utils
{
    public static class DateUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Milliseconds since 1970-01-01, taken as the same kind of time as dateTime.
        /// </summary>
        public static long DateTimeToMillis(DateTime dateTime)
        {
            return (long)(dateTime - Epoch).TotalMilliseconds;
        }
    }
}
