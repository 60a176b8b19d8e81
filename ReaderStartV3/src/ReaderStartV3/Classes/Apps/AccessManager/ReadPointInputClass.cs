using Caliburn.Micro;

namespace ReaderStartV3.Classes.Apps.AccessManager
{
    /// <summary>
    /// Entry holding the relationship between a read point and its input(s).
    /// </summary>
    public class ReadPointInputClass : PropertyChangedBase
    {
        /// <summary>
        /// Unique id.
        /// </summary>
        public int ID { get; }

        private ReadPointClass _readPoint;
        /// <summary>
        /// The read point.
        /// </summary>
        public ReadPointClass ReadPoint
        {
            get => _readPoint;
            set => Set(ref _readPoint, value);
        }

        private InputClass _input;
        /// <summary>
        /// The input(s).
        /// </summary>
        public InputClass Input
        {
            get => _input;
            set => Set(ref _input, value);
        }

        // The name of the table/database used.
        private const string _tableName = "ReadPointInput";

        // The columns of the table/database used.
        private static readonly string[] _columnNames = { "Id", "IdReadPoint", "IdInput" };

        // The query reading all entries from the database.
        public static readonly string Select = "SELECT " + _columnNames[0] + ", " + _columnNames[1] + ", " + _columnNames[2] + " FROM " + _tableName + " ORDER BY " + _columnNames[0];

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
        public ReadPointInputClass(int id) : this(id, null, null) { }

        /// <summary>
        /// Constructor defining a new entry.
        /// </summary>
        /// <param name="id">The ID of the entry from the data base.</param>
        /// <param name="readPoint">Read point for entry.</param>
        /// <param name="input">Input for entry.</param>
        public ReadPointInputClass(int id, ReadPointClass readPoint, InputClass input)
        {
            _readPoint = readPoint;
            _input = input;
            ID = id;
        }

        /// <summary>
        /// Entry to be added to the data base.
        /// </summary>
        /// <param name="readPointInput">What to add.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Add(ReadPointInputClass readPointInput)
        {
            // Both the read point and the input must be set, or no SQL is built and null is
            // returned.
            if (readPointInput.ReadPoint == null || readPointInput.Input == null)
                return null;
            return $"{"PRAGMA foreign_keys = ON"}; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}) VALUES ({readPointInput.ReadPoint.ID}, {readPointInput.Input.ID})";
        }

        /// <summary>
        /// Entry to be deleted in the data base.
        /// </summary>
        /// <param name="readPointInput">What to delete.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Delete(ReadPointInputClass readPointInput) => $"{"PRAGMA foreign_keys = ON"}; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {readPointInput.ID}";

        /// <summary>
        /// Entry to be edited in the data base.
        /// </summary>
        /// <param name="readPointInput">What to edit.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Edit(ReadPointInputClass readPointInput)
        {
            if (readPointInput.ReadPoint == null || readPointInput.Input == null)
                return null;
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {readPointInput.ReadPoint.ID}, {_columnNames[2]} = {readPointInput.Input.ID} WHERE {_columnNames[0]} = {readPointInput.ID}";
        }
    }
}
