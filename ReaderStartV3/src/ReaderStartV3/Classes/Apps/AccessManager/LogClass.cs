using Caliburn.Micro;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ReaderStartV3.Classes.Apps.AccessManager
{
    /// <summary>
    /// Access log thats holds info on when tag were read and at what read point.
    /// </summary>
    [XmlType("LogEntry")]
    public class LogClass : PropertyChangedBase
    {
        /// <summary>
        /// Unique id.
        /// </summary>
        public int ID { get; }

        private string _name;
        /// <summary>
        /// Name associated with the tag id.
        /// </summary>
        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        private string _readPoint;
        /// <summary>
        /// Name of the read point where the tag was read.
        /// </summary>
        public string ReadPoint
        {
            get => _readPoint;
            set => Set(ref _readPoint, value);
        }

        private DateTime _dateTime;
        /// <summary>
        /// The date and time tag was read.
        /// </summary>
        [XmlIgnore]
        public DateTime DateTime
        {
            get => _dateTime;
            set => Set(ref _dateTime, value);
        }

        /// <summary>
        /// Kind of <see cref="DateTime"/>.
        /// </summary>
        /// <remarks>This is for serializing only. Do not use.</remarks>
        public string DateTimeKind
        {
            // This serializes the Kind of the stored DateTime next to the date and time text; the
            // empty setter lets XmlSerializer accept the property while ignoring incoming values.
            get => _dateTime.Kind.ToString();
            set { }
        }

        /// <summary>
        /// The date the tag was read.
        /// </summary>
        /// <remarks>This is for serializing only. Do not use.</remarks>
        public string Date
        {
            // "d" with the invariant culture writes the date as MM/dd/yyyy, no matter what culture
            // the machine uses.
            get { return _dateTime.ToString("d", CultureInfo.InvariantCulture) ?? ""; }
            set { }
        }

        /// <summary>
        /// The time the tag was read.
        /// </summary>
        /// <remarks>This is for serializing only. Do not use.</remarks>
        public string Time
        {
            // "T" with the invariant culture writes a 24-hour HH:mm:ss time.
            get { return _dateTime.ToString("T", CultureInfo.InvariantCulture) ?? ""; }
            set { }
        }

        // The name of the table/database used.
        private const string _tableName = "Log";

        // The column names of the database.
        private static readonly string[] _columnNames = { "Id", "ReadPoint", "Name", "DateTime" };

        /// <summary>
        /// Checks whether column names are as expected.
        /// </summary>
        /// <param name="columns">The columns to check.</param>
        /// <returns>True if columns as expected; otherwise false.</returns>
        public static bool ColumnsOk(string[] columns) => columns != null && columns.Length >= _columnNames.Length && columns[0] == _columnNames[0] && columns[1] == _columnNames[1] && columns[2] == _columnNames[2] && columns[3] == _columnNames[3];

        /// <summary>
        /// Constructor used when loading from database.
        /// </summary>
        /// <param name="id">The id in the database.</param>
        /// <param name="readPoint">Name of the read point where tag was read.</param>
        /// <param name="name">Tag name - can be null.</param>
        public LogClass(int id, string readPoint, string name)
        {
            // The constructor leaves the DateTime at its default, so callers set it after loading.
            _name = name;
            _readPoint = readPoint;
            ID = id;
        }
    }
}
