using System;
using System.Linq;
using System.Text;
using Jalmetor.NovaScope.Model;
using Range = Jalmetor.NovaScope.Model.Range;

namespace Jalmetor.NovaScope.View.Print
{
	/// <summary>
	/// Defines a print range
	/// </summary>
	public class PrintRange : Range
	{
		readonly bool _isCurrentSelection;
		readonly TimeSpan _endTime;
		readonly TimeSpan _startTime;
		readonly double _origin;

		/// <summary>
		/// Creates a new <see cref="PrintRange"/>
		/// </summary>
		/// <param name="origin">The timestamp (UTC time) for the time zero time point</param>
		/// <param name="start">The start time for a range (UTC time)</param>
		/// <param name="end">The end time for a range (UTC time)</param>
		/// <param name="rangeLabel">A label to display in the drop down box</param>
		public PrintRange(double origin, double start, double end, string rangeLabel = "")
			: this(origin, start, end, false, "")
		{
			Label = rangeLabel;
		}

		/// <summary>
		/// Creates a new <see cref="PrintRange"/>
		/// </summary>
		/// <param name="origin">The timestamp (UTC time) for the time zero time point</param>
		/// <param name="start">The start time for a range (UTC time)</param>
		/// <param name="end">The end time for a range (UTC time)</param>
		/// <param name="isCurrentSelection">Indicates if the range represents the current selected time window</param>
		/// <param name="rangeLabel">A label to display in the drop down box</param>
		public PrintRange(double origin, double start, double end, bool isCurrentSelection, string rangeLabel = "")
			: base(start, end)
		{
			_isCurrentSelection = isCurrentSelection;
			Label = rangeLabel;

			_origin = origin;
			_startTime = TimeConverter.RelativeTimeToTimeSpan(Start - _origin);
			_endTime = TimeConverter.RelativeTimeToTimeSpan(End - _origin);
		}

		/// <summary>
		/// A label should decribe the print range in a human readable format
		/// </summary>
		public string Label { get; }

		/// <summary>
		///	Calculate the duration of the print document in seconds.
		/// </summary>
		public double DurationInSec => TimeConverter.RelativeTimeToMilliseconds(Width) / 1000;


		/// <summary>
		/// Generate a human readable description for the print range.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The hh format wraps at 24 hours, so ranges over a day show only the remainder of the
			// hours.
			var result = new StringBuilder();
			// Timestamps are actually timespans
			result.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0:hh\\:mm\\:ss} - {1:hh\\:mm\\:ss} - {2}", _startTime, _endTime, Label);
			// Marks the range that matches the current screen so it stands out in the drop down
			// box.
			if (_isCurrentSelection) result.Append(" (*)");
			return result.ToString();
		}

		/// <summary>
		/// Determine whether the specified <see cref="object" /> is equal to this instance. Overrides <see cref="Range" /> to compare also the label.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			var range = obj as PrintRange;
			if (range == null) return false;
			return Start == range.Start && End == range.End && Label == range.Label;
		}

		/// <summary>
		/// Returns a hash code for this instance. Overrides <see cref="Jalmetor.NovaScope.Model.Range" />, because a hash code should be based on String.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}
	}
}
