/*
 * Keeps a time-weighted running average: each value counts in proportion to the seconds since the
 * previous point, and the first value counts as if it had lasted one second.
 */
using System;

namespace dravevo
{
    /// <summary>
    /// This is time weighted average. Not typical mathematical average
    /// </summary>
    [Serializable]
    public class LiveAverage
    {

        DateTime previousPointDt = default(DateTime);
        double topVal = 0;
        double bottomValue = 1;
        double average = 0;

        public double Average { get { return average; } }

        public void AddPoint(DateTime dt, double val)
        {
            // NaN and infinite values are ignored entirely, leaving the reference time unchanged.
            if (double.IsNaN(val))
                return;

            if (double.IsInfinity(val))
                return;


            if (previousPointDt == default(DateTime))
            {
                topVal = val;
                bottomValue = 1;
            }
            else
            {
                // Example: 10 as the first point, then 20 four seconds later, gives (10 + 20*4) /
                // (1 + 4) = 18. A point at the same or an earlier time adds nothing but still
                // becomes the new reference time.
                double deltaTime = (dt - previousPointDt).TotalSeconds;

                if (deltaTime > 0)
                {
                    topVal = topVal + ((double)val * deltaTime);
                    bottomValue = bottomValue + deltaTime;
                }
            }


            previousPointDt = dt;
            average = topVal / bottomValue;


        }

        public void SetValue(double average)
        {
            // Only the exposed value changes; the next AddPoint recomputes it from the sums.
            this.average = average;
        }

        public void Clear()
        {
            previousPointDt = default(DateTime);
            topVal = 0;
            bottomValue = 1;
            average = 0;
        }

        public void ShiftPreviousTimeStamp(DateTime dateTime)
        {
            this.previousPointDt = dateTime;
        }


    }


}
