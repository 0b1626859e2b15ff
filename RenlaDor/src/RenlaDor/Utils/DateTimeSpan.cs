/*
 * Splits the gap between two DateTimes into calendar years, months and days, plus the time of day
 * left over. CompareDates orders the dates, then moves a cursor forward from the earlier one
 * through three phases. Each phase counts the whole units that still fit before the later date.
 */
using System;

namespace RenlaDor.Utils
{
	public struct DateTimeSpan
	{
		private enum Phase { Years, Months, Days, Done }
	 
		private readonly int years;
		private readonly int months;
		private readonly int days;
		private readonly int hours;
		private readonly int minutes;
		private readonly int seconds;
		private readonly int milliseconds;
		public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds) {
			this.years = years;
			this.months = months;
			this.days = days;
			this.hours = hours;
			this.minutes = minutes;
			this.seconds = seconds;
			this.milliseconds = milliseconds;
		}
		public int Years { get { return years; } }
		public int Months { get { return months; } }
		public int Days { get { return days; } }
		public int Hours { get { return hours; } }
		public int Minutes { get { return minutes; } }
		public int Seconds { get { return seconds; } }
		public int Milliseconds { get { return milliseconds; } }
	 
		/// <summary>
		/// Example: from Jan 31 to Mar 1 in a non-leap year, one month lands on Feb 28. The day
		/// fixup cannot restore day 31, so the Days phase counts 1, giving 0 years, 1 month and 1
		/// day.
		/// </summary>
		public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
		{
		    if (date2 < date1)
		    {
		        var sub = date1;
		        date1 = date2;
		        date2 = sub;
		    }

		    var current = date1;
		    var years = 0;
		    var months = 0;
		    var days = 0;
		 
		    var phase = Phase.Years;
		    var span = new DateTimeSpan();
		    var originalDate = date1.Day;
		 
		    while (phase != Phase.Done)
		    {
		        switch (phase)
		        {
		            case Phase.Years:
		                // Each test adds the full count to a fixed cursor instead of stepping one
		                // unit at a time, so clamping to a short month is not compounded.
		                if (current.AddYears(years + 1) > date2)
		                {
		                    phase = Phase.Months;
		                    current = current.AddYears(years);
		                }
		                else
		                {
		                    years++;
		                }
		                break;
		            case Phase.Months:
		                if (current.AddMonths(months + 1) > date2)
		                {
		                    phase = Phase.Days;
		                    current = current.AddMonths(months);
		                    // Example: starting Feb 29 2020, one year gives Feb 28 2021. Adding a
		                    // month gives Mar 28, and this step moves it to Mar 29.
		                    if (current.Day < originalDate && originalDate <= DateTime.DaysInMonth(current.Year, current.Month))
		                        current = current.AddDays(originalDate - current.Day);
		                }
		                else
		                {
		                    months++;
		                }
		                break;
		            case Phase.Days:
		                if (current.AddDays(days + 1) > date2)
		                {
		                    current = current.AddDays(days);
		                    // Whole days were counted already, so the remainder is under one day
		                    // and only its hour-to-millisecond parts are kept.
		                    var timespan = date2 - current;
		                    span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
		                    phase = Phase.Done;
		                }
		                else
		                {
		                    days++;
		                }
		                break;
		        }
		    }

		    return span;
		}
	}
}
