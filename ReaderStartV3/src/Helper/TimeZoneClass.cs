using System;
using System.Collections.Generic;
using System.Linq;

namespace Helper
{
    /// <summary>
    /// A time zone as the reader's Linux knows it (tz database name, e.g. "Europe/Berlin"). Area is
    /// the part before the first '/', by which the date/time window groups the list; Name is the
    /// rest.
    /// </summary>
    public class TimeZoneClass
    {
        public TimeZoneClass(string value)
        {
            Value = value;
            var slash = value.IndexOf('/');
            Area = slash < 0 ? string.Empty : value.Substring(0, slash);
            Name = value.Substring(slash + 1);
        }

        public string Value { get; }
        public string Area { get; }
        public string Name { get; }

        public override string ToString() => Value;

        /// <summary>
        /// The zones this computer knows, by their tz database names (Windows ids are converted),
        /// sorted by name. Ids without an area (e.g. "UTC", old aliases) are left out.
        /// </summary>
        public static List<TimeZoneClass> TimeZones { get; } = TimeZoneInfo.GetSystemTimeZones()
            .Select(c => TimeZoneInfo.TryConvertWindowsIdToIanaId(c.Id, out var ianaId) ? ianaId : c.Id)
            .Where(c => c.Contains('/'))
            .Distinct()
            .OrderBy(c => c, StringComparer.Ordinal)
            .Select(c => new TimeZoneClass(c))
            .ToList();
    }
}
