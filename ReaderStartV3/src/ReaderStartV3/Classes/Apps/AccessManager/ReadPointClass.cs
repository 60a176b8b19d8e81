using Caliburn.Micro;

namespace ReaderStartV3.Classes.Apps.AccessManager
{
    /// <summary>
    /// Entry holding a read point.
    /// </summary>
    public class ReadPointClass : PropertyChangedBase
    {
        /// <summary>
        /// Unique id.
        /// </summary>
        public int ID { get; }

        private string _name;
        /// <summary>
        /// Name of the read point.
        /// </summary>
        public string Name
        {
            get => _name;
            // Names go into SQL as double-quoted literals in Add and Edit, with each " doubled; a
            // null name gives the empty literal "".
            set => Set(ref _name, value);
        }

        private int _timeToRead;
        /// <summary>
        /// Time in milliseconds to find all tags at read point.
        /// </summary>
        public int TimeToRead
        {
            get => _timeToRead;
            set => Set(ref _timeToRead, value);
        }

        /// <summary>
        /// Whether configuration is faulty.
        /// </summary>
        public bool Faulty { get; }

        // The name of the table/database used.
        private const string _tableName = "ReadPoint";

        // The columns of the table/database used.
        private static readonly string[] _columnNames = { "Id", "Name", "TimeToRead" };

        /// <summary>
        /// Checks whether column names are as expected.
        /// </summary>
        /// <param name="columns">The columns to check.</param>
        /// <returns>True if columns as expected; otherwise false.</returns>
        public static bool ColumnsOk(string[] columns) => columns != null && columns.Length >= _columnNames.Length && columns[0] == _columnNames[0] && columns[1] == _columnNames[1] && columns[2] == _columnNames[2];

        /// <summary>
        /// Constructor defining a new entry.
        /// </summary>
        /// <param name="id">The ID of the entry from the data base.</param>
        /// <param name="name">Name of read point.</param>
        /// <param name="timeToRead">Time to read tags at read point in milliseconds.</param>
        /// <param name="faulty">Whether configuration is faulty.</param>
        public ReadPointClass(int id, string name, int timeToRead, bool faulty = false)
        {
            _name = name;
            _timeToRead = timeToRead;
            ID = id;
            // Faulty is set only at construction and is never written to the database.
            Faulty = faulty;
        }

        /// <summary>
        /// Constructor defining a new read point.
        /// </summary>
        /// <param name="id">The ID of the entry from the data base.</param>
        /// <param name="name">Name of read point.</param>
        /// <param name="faulty">Whether configuration is faulty.</param>
        public ReadPointClass(int id, string name, bool faulty = false) : this(id, name, 0, faulty) { }

        /// <summary>
        /// Entry to be added to the data base.
        /// </summary>
        /// <param name="readPoint">What to add.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Add(ReadPointClass readPoint) => $"{"PRAGMA foreign_keys = ON"}; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}) VALUES (\"{readPoint.Name?.Replace("\"", "\"\"")}\", {readPoint.TimeToRead})";

        /// <summary>
        /// Entry to be deleted in the data base.
        /// </summary>
        /// <param name="readPoint">What to delete.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Delete(ReadPointClass readPoint) => $"{"PRAGMA foreign_keys = ON"}; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {readPoint.ID}";

        /// <summary>
        /// Entries to be read from data base.
        /// </summary>
        /// <returns>SQL code for operation.</returns>
        internal static string Select() => "SELECT " + _columnNames[0] + ", " + _columnNames[1] + ", " + _columnNames[2] + " FROM " + _tableName + " ORDER BY " + _columnNames[0];

        /// <summary>
        /// Entry to be edited in the data base.
        /// </summary>
        /// <param name="readPoint">What to edit.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Edit(ReadPointClass readPoint) => $"UPDATE {_tableName} SET {_columnNames[1]} = \"{readPoint.Name?.Replace("\"", "\"\"")}\", {_columnNames[2]} = {readPoint.TimeToRead} WHERE {_columnNames[0]} = {readPoint.ID}";
    }
}
