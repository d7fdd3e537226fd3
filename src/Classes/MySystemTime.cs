/*
 * Gives a clock that is set from outside. The setter stores a time and restarts a stopwatch, and
 * the getter adds the elapsed time to it. For example, setting 10:00:00 and reading 1.5 s later
 * gives 10:00:01.5. The setter must run before the first read, because sw starts null.
 */
using System;
using System.Diagnostics;

namespace WELTEVIA.APP.Classes
{
    class MySystemTime
    {
        static Stopwatch sw = null;
        static DateTime time = DateTime.Now;


        public static DateTime DateTime
        {
            get
            {
                return time.AddMilliseconds(sw.Elapsed.TotalMilliseconds);
            }

            set
            {
                sw = new Stopwatch();
                sw.Start();

                time = value;
            }

        }
    }
}
