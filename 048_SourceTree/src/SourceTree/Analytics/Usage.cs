using System;
using System.Linq;

namespace SourceTree.Analytics
{
    /// <summary>
    ///     In which hours the user used Sourcetree on a given day.
    /// </summary>
    class Usage
    {
        private readonly DateTime _date;
        private readonly bool[] _usages;

        /// <summary>
        ///     An object represent what hours the 'Sourcetree' application was used between
        /// </summary>
        /// <param name="d">The DateTime</param>
        public Usage(DateTime d)
        {
            // Drops the time of day, so every Usage for the same calendar day has the same Date.
            _date = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0, 0);
            // One flag per hour of the day, index 0 to 23.
            _usages = new bool[24];
        }

        public Usage(DateTime d, int hour)
            : this(d)
        {
            // An hour outside 0 to 23 throws IndexOutOfRangeException.
            _usages[hour] = true;
        }

        /// <summary>
        ///     Record an hour where the product was used.
        /// </summary>
        /// <param name="hour">The hour the product was used.</param>
        public void SetUsed(int hour)
        {
            // Setting an hour that is already marked changes nothing.
            _usages[hour] = true;
        }

        /// <summary>
        ///     Where the product was used
        /// </summary>
        public bool[] Usages => _usages;

        /// <summary>
        ///     The date for this set of usage hours.
        /// </summary>
        public DateTime Date => _date;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            var other = (Usage)obj;
            // The hour flags are compared element by element, so two Usage instances with their
            // own arrays match here when they mark the same hours.
            return _usages.SequenceEqual(other.Usages)
                && _date.Year == other.Date.Year
                && _date.Month == other.Date.Month
                && _date.Day == other.Date.Day;
        }

        /// <summary>
        /// Hashes only the day, so Usage values for the same day land in the same bucket whatever
        /// hours they mark.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode;
            unchecked
            {
                hashCode = Date.Year.GetHashCode();
                hashCode = (hashCode * 397) ^ Date.Month.GetHashCode();
                hashCode = (hashCode * 397) ^ Date.Day.GetHashCode();
            }

            return hashCode;
        }
    }
}
