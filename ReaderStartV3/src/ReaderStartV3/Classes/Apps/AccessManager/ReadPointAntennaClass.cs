using Caliburn.Micro;

namespace ReaderStartV3.Classes.Apps.AccessManager
{
    /// <summary>
    /// Entry holding the relationship between a read point and its antenna(s).
    /// </summary>
    public class ReadPointAntennaClass : PropertyChangedBase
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

        private AntennaPortClass _antennaPort;
        /// <summary>
        /// The antenna.
        /// </summary>
        public AntennaPortClass AntennaPort
        {
            get => _antennaPort;
            set => Set(ref _antennaPort, value);
        }

        private int _antennaProperty;
        /// <summary>
        /// The antenna property.
        /// </summary>
        public int AntennaProperty
        {
            get => _antennaProperty;
            set => Set(ref _antennaProperty, value);
        }

        // The name of the table/database used.
        private const string _tableName = "ReadPointAntenna";

        // The columns of the table/database used.
        private static readonly string[] _columnNames = { "Id", "IdReadPoint", "Antenna", "AntennaProperty" };

        /// <summary>
        /// Checks whether column names are as expected.
        /// </summary>
        /// <param name="columns">The columns to check.</param>
        /// <param name="schemaVersion">Schema version of database.</param>
        /// <returns>True if columns as expected; otherwise false.</returns>
        public static bool ColumnsOk(string[] columns, int schemaVersion)
        {
            // Schema version 1 or higher adds the AntennaProperty column; older schemas need only
            // the first three names.
            if (schemaVersion >= 1)
                return columns != null && columns.Length >= _columnNames.Length && columns[0] == _columnNames[0] && columns[1] == _columnNames[1] && columns[2] == _columnNames[2] && columns[3] == _columnNames[3];
            // Older schemas check only Id, IdReadPoint and Antenna, so a length of 3 is enough.
            return columns != null && columns.Length >= _columnNames.Length - 1 && columns[0] == _columnNames[0] && columns[1] == _columnNames[1] && columns[2] == _columnNames[2];
        }

        /// <summary>
        /// Constructor defining a new entry.
        /// </summary>
        /// <param name="id">The ID of the entry from the data base.</param>
        public ReadPointAntennaClass(int id) : this(id, null, null, 0) { }

        /// <summary>
        /// Constructor defining a new entry.
        /// </summary>
        /// <param name="id">The ID of the entry from the data base.</param>
        /// <param name="readPoint">Read point for entry.</param>
        /// <param name="antennaPort">Antenna port for entry.</param>
        /// <param name="antennaProperty">Antenna property for entry.</param>
        public ReadPointAntennaClass(int id, ReadPointClass readPoint, AntennaPortClass antennaPort, int antennaProperty)
        {
            ID = id;
            _readPoint = readPoint;
            _antennaPort = antennaPort;
            // This line goes through the property setter while the others set fields directly, so
            // it raises a change notification during construction.
            AntennaProperty = antennaProperty;
        }

        /// <summary>
        /// Entry to be added to the data base.
        /// </summary>
        /// <param name="readPointAntenna">What to add.</param>
        /// <param name="schemaVersion">Schema version of database.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Add(ReadPointAntennaClass readPointAntenna, int schemaVersion)
        {
            // The insert needs both foreign keys, so the method returns null rather than SQL when
            // either object is missing; callers must handle null.
            if (readPointAntenna.ReadPoint == null || readPointAntenna.AntennaPort == null)
                return null;
            if (schemaVersion >= 1)
                return $"{"PRAGMA foreign_keys = ON"}; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}) VALUES ({readPointAntenna.ReadPoint.ID}, {readPointAntenna.AntennaPort.Port}, {readPointAntenna.AntennaProperty})";
            // Older schemas have no AntennaProperty column, so its value is left out.
            return $"{"PRAGMA foreign_keys = ON"}; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}) VALUES ({readPointAntenna.ReadPoint.ID}, {readPointAntenna.AntennaPort.Port})";

        }

        /// <summary>
        /// Entry to be deleted in the data base.
        /// </summary>
        /// <param name="readPointAntenna">What to delete.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Delete(ReadPointAntennaClass readPointAntenna) => $"{"PRAGMA foreign_keys = ON"}; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {readPointAntenna.ID}";

        /// <summary>
        /// Entries to be read from data base.
        /// </summary>
        /// <param name="schemaVersion">Schema version of database.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Select(int schemaVersion)
        {
            // The column list follows the schema version so the reader sees three or four fields.
            if (schemaVersion >= 1)
                return "SELECT " + _columnNames[0] + ", " + _columnNames[1] + ", " + _columnNames[2] + ", " + _columnNames[3] + " FROM " + _tableName + " ORDER BY " + _columnNames[0];
            return "SELECT " + _columnNames[0] + ", " + _columnNames[1] + ", " + _columnNames[2] + " FROM " + _tableName + " ORDER BY " + _columnNames[0];
        }

        /// <summary>
        /// Entry to be edited in the data base.
        /// </summary>
        /// <param name="readPointAntenna">What to edit.</param>
        /// <param name="schemaVersion">Schema version of database.</param>
        /// <returns>SQL code for operation.</returns>
        internal static string Edit(ReadPointAntennaClass readPointAntenna, int schemaVersion)
        {
            // Edit returns null, not SQL, when either reference is missing.
            if (readPointAntenna.ReadPoint == null || readPointAntenna.AntennaPort == null)
                return null;
            if (schemaVersion >= 1)
                return $"UPDATE {_tableName} SET {_columnNames[1]} = {readPointAntenna.ReadPoint.ID}, {_columnNames[2]} = {readPointAntenna.AntennaPort.Port}, {_columnNames[3]} = {readPointAntenna.AntennaProperty} WHERE {_columnNames[0]} = {readPointAntenna.ID}";
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {readPointAntenna.ReadPoint.ID}, {_columnNames[2]} = {readPointAntenna.AntennaPort.Port} WHERE {_columnNames[0]} = {readPointAntenna.ID}";
        }
    }
}
