/*
 * Gives local time as UTC minus a UTC-to-local offset in seconds that is measured once, at
 * construction.
 */
using System;

namespace dravevo
{
    public class DateTimeNow
    {
        public double offset = -1;
        public DateTimeNow()
        {
            offset = (DateTime.UtcNow - DateTime.Now).TotalSeconds;
        }
        public DateTime Get
        {
            get
            {
                return DateTime.UtcNow.AddSeconds(-1 * offset);
            }
        }

    }

}
