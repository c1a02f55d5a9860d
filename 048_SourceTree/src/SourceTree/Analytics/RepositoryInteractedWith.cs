using System;

namespace SourceTree.Analytics
{
    /// <summary>
    ///     Represents the date a repository was interacted with and the type of repository it was
    /// </summary>
    class RepositoryInteractedWith
    {
        private DateTime _date;
        public RepositoryInteractedWith(string path, int type, int remoteCount, DateTime date)
        {
            Path = path;
            Type = type;
            RemoteCount = remoteCount;
            _date = date;
        }

        /// <summary>
        ///     The path of the repository
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        ///     The type of repository
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        ///     The number of remotes the repository has
        /// </summary>
        public int RemoteCount { get; set; }

        /// <summary>
        ///     The date the repository was interacted with
        /// </summary>
        public DateTime Date => _date;

        /// <summary>
        /// Value equality over path, type, remote count and the full date and time, including the
        /// time of day.
        /// </summary>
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
            
            // An exact type match, so an instance never equals an instance of a derived type.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var other = (RepositoryInteractedWith) obj;
            return other.Path == Path
                && other.Type == Type
                && other.RemoteCount == RemoteCount
                && other.Date == Date;
        }

        /// <summary>
        /// RemoteCount and the date below the hour are left out of the hash; equal objects still
        /// hash alike, since every field used here is also compared in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = Date.Year.GetHashCode();
            // Without unchecked, multiplying by 397 can overflow, and that throws if the build
            // enables overflow checking.
            hashCode = (hashCode * 397) ^ Date.Month.GetHashCode(); 
            hashCode = (hashCode * 397) ^ Date.Day.GetHashCode();
            hashCode = (hashCode * 397) ^ Date.Hour.GetHashCode();
            hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ Type;
            return hashCode;
        }
    }
}
