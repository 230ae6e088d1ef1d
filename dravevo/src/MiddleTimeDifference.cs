using System;
using System.Collections.Generic;

namespace dravevo
{
	/// <summary>
	/// Calculates the median of time difference between added dates.
	/// </summary>	
	public class MiddleTimeDifference
	{
		/// <summary>
		/// Gets the previous date and time which was added.
		/// If no dates was added or MiddleTimeDifference objet was created, returns DateTime=default.
		/// </summary>
		public DateTime PreviousDateTime { get; private set; }

		/// <summary>
		/// Holds at most numberOfProbes differences. Once it is full, writePointer overwrites the
		/// oldest entry.
		/// </summary>
		private List<double> timeDiffs = new List<double>();    // Time differences in mili seconds
		private List<double> timeDiffsSorted = new List<double>();  // Sorted time differences
		private int writePointer = 0;                           // Write pointer for ring list
		private int numberOfProbes = 11;

		/// <summary>
		/// Creates a new MiddleTimeDifference object.
		/// Default number of date samples is 11.
		/// </summary>
		public MiddleTimeDifference()
		{
			// default(DateTime) marks that no date is stored yet. AddDateTime records no
			// difference while PreviousDateTime equals it.
			PreviousDateTime = new DateTime();
		}

		/// <summary>
		/// Creates a new MiddleTimeDifference object.
		/// </summary>
		/// <param name="numberOfProbes">desired number of date samples are stored in the memory</param>
		public MiddleTimeDifference(int numberOfProbes)
		{
			// Values below 3 are ignored and the default of 11 is kept.
			if (numberOfProbes >= 3)
			{
				this.numberOfProbes = numberOfProbes;
			}
			PreviousDateTime = new DateTime();
		}

		/// <summary>
		/// Add date and get the middle time difference between added dates in miliseconds.
		/// </summary>
		/// <param name="dateTime">date to add</param>
		/// <returns>the middle time difference between added dates in miliseconds</returns>
		public double GetMiddleTimeDifference(DateTime dateTime)
		{
			// Add date
			AddDateTime(dateTime);

			// Ge get middle time difference
			return GetMiddleTimeDifference();
		}

		/// <summary>
		/// Gets the middle time difference between added dates in miliseconds.
		/// </summary>
		/// <returns>Middle time difference in miliseconds</returns>
		public double GetMiddleTimeDifference()
		{
			// Need at least 3 time differences
			if (timeDiffs.Count < 3)
				return -1;

			// Copy in sorted order
			for (int i = 0; i < timeDiffs.Count; i++)
			{
				// At least four dates are needed for three differences, and fewer yields -1.
				// timeDiffsSorted is reused between calls, and values are rounded to whole
				// milliseconds before sorting.
				if (timeDiffsSorted.Count > i)
					timeDiffsSorted[i] = Math.Round(timeDiffs[i]);
				else
					timeDiffsSorted.Add(Math.Round(timeDiffs[i]));
			}
			timeDiffsSorted.Sort();

			// Returns the median, taking the lower middle value for an even count: 4 differences
			// give index 1, and 11 probes give index 5.
			if (timeDiffsSorted.Count < numberOfProbes)
				return timeDiffsSorted[(timeDiffsSorted.Count - 1) / 2];
			else
				return timeDiffsSorted[numberOfProbes / 2];
		}

		/// <summary>
		/// Add date.
		/// </summary>
		/// <param name="dateTime">date to add</param>
		public void AddDateTime(DateTime dateTime)
		{
			// Use only two and more date times
			if (PreviousDateTime != new DateTime())
			{
				// Get time difference beatween previous and current date times
				TimeSpan ts = dateTime - PreviousDateTime;

				// Add time difference in mili seconds
				double timeDiff = ts.TotalMilliseconds;
				if (timeDiffs.Count < numberOfProbes)
					timeDiffs.Add(timeDiff);
				else
					timeDiffs[writePointer] = timeDiff;

				// Increment write pointer
				writePointer++;
				// writePointer advances even while the list is filling. With 11 probes it wraps to
				// 0, the oldest entry, right when the list becomes full.
				if (writePointer >= numberOfProbes)
					writePointer = 0;
			}

			// Save date time for next time calculations
			PreviousDateTime = dateTime;
		}
	}
}
