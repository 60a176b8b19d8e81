/*
 * Models the rows of a SQLite access-control database as Caliburn.Micro PropertyChangedBase
 * objects that raise change notifications for WPF binding, and builds the SQL text that reads and
 * writes those rows. The rows are inputs, outputs, user groups, tags assigned to groups, and read
 * point/group/output links. Each table class keeps its column names in a static array from which
 * its SELECT, INSERT, UPDATE and DELETE strings and its ColumnsOk check are built, so the array
 * order is the column order everywhere. Add and Edit turn an object's current state into one
 * statement string. They write referenced objects by their ID or CardNumber, GPIO pins by their
 * numeric Value, and text through SqlText.Quote, and return null when a required reference is
 * unset. The remaining types are read-only choices for these objects: log delay modes with
 * localized captions, GPIO cards, and fixed GPIO input and output pins compared by pin number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Caliburn.Micro;
using ReaderStartV3.Enums;
using ReaderStartV3.Interfaces;

namespace ReaderStartV3.Classes.Apps.AccessManager
{
    /// <summary>
    /// Turns a string into a single-quoted SQL literal; every table class below passes its text
    /// fields through Quote instead of interpolating them raw.
    /// </summary>
    internal static class SqlText
    {
        internal static string Quote(string value)
        {
            // Null becomes the empty literal '' and each embedded quote is doubled, so O'Brien
            // becomes 'O''Brien' and cannot end the literal early.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }

    /// <summary>
    /// One row of the Input table: a named GPIO input pin on a GPIO card. Name, Card and Input
    /// raise change notifications when set; ID and Faulty are fixed at construction.
    /// </summary>
    public class InputClass : PropertyChangedBase
    {
        #region ColumnsNames
        /// <summary>
        /// Order matters: index 0 is the key column, indexes 1 to 3 are the written columns in Add
        /// and Edit, and ColumnsOk compares a result's columns against this same order.
        /// </summary>
        private static readonly string[] _columnNames = { "Id", "Name", "GPIOCard", "GPIOInput" };

        #endregion

        #region commands
        /// <summary>
        /// Static initializers run in textual order, so _columnNames must stay declared above this
        /// field; moved below, it would still be null here and the type initializer would throw.
        /// </summary>
        public static readonly string Select =
            $"SELECT {_columnNames[0]}, {_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]} FROM Input ORDER BY {_columnNames[0]}";

        #endregion

        #region private members
        private string _name;
        private GPIOCardClass _card;
        private IKeyValue _input;
        private const string _tableName = "Input";
        #endregion

        #region constructors
        /// <summary>
        /// Fields are assigned directly, so construction raises no change notifications.
        /// </summary>
        public InputClass(int id, string name, GPIOCardClass card, IKeyValue input, bool faulty = false)
        {
            _name = name;
            _card = card;
            _input = input;
            ID = id;
            Faulty = faulty;
        }
        // ReSharper disable once UnusedMember.Global
        public int ID { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public GPIOCardClass Card
        {
            get => _card;
            set => Set(ref _card, value);
        }

        public IKeyValue Input
        {
            get => _input;
            // The third argument is the property name to notify; it passes the table-name
            // constant, whose text "Input" equals this property's name, so changing that constant
            // changes which property bindings see as changed.
            set => Set(ref _input, value, _tableName);
        }

        /// <summary>
        /// Set only by the constructor; nothing in this class reads it.
        /// </summary>
        public bool Faulty { get; }
        #endregion
        /// <summary>
        /// Leaves Card and Input null, so Add and Edit return null for this object until both are
        /// assigned.
        /// </summary>
        public InputClass(int id, string name, bool faulty = false) : this(id, name, null, null, faulty)
        {
        }
        #region methods - SQL
        /// <summary>
        /// Builds an INSERT without the Id column, leaving the key to the database. Returns null
        /// instead of a statement when Card or Input is unset, so a caller must check for null
        /// before executing.
        /// </summary>
        internal static string Add(InputClass input)
        {
            if (input.Card == null || input.Input == null) return null;
            return $"PRAGMA foreign_keys = ON; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}) " +
                "VALUES (" + SqlText.Quote(input.Name) + ", " + input.Card.CardNumber + ", " + (byte)input.Input.Value + ")";
        }

        internal static string Delete(InputClass input)
        {
            // Deletes by ID alone, so an object built with an ID that has no row deletes nothing.
            return $"PRAGMA foreign_keys = ON; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {input.ID}";
        }
        internal static string Edit(InputClass input)
        {
            if (input.Card == null || input.Input == null) return null;
            // Rewrites all three data columns from the object's current state, keyed by ID.
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {SqlText.Quote(input.Name)}, {_columnNames[2]} = {input.Card.CardNumber}, {_columnNames[3]} = {(byte)input.Input.Value} " +
                   $"WHERE {_columnNames[0]} = {input.ID}";
        }

        /// <summary>
        /// Checks that a query result starts with exactly these column names in this order,
        /// compared case-sensitively with ==. Extra trailing columns are accepted, and a null or
        /// shorter array returns false before any index is read.
        /// </summary>
        public static bool ColumnsOk(string[] columns)
        {
            return columns != null && columns.Length >= _columnNames.Length &&
                   columns[0] == _columnNames[0] &&
                   columns[1] == _columnNames[1] &&
                   columns[2] == _columnNames[2] &&
                   columns[3] == _columnNames[3];
        }
        #endregion
    }

    /// <summary>
    /// One row of the ReadPointUserGroupOutput table, linking a read point, a user group and an
    /// output; all three references are stored as their IDs.
    /// </summary>
    public class ReadPointUserGroupOutputClass : PropertyChangedBase
    {
        #region column names
        private static readonly string[] _columnNames = { "Id", "IdReadPoint", "IdUserGroup", "IdOutput" };

        #endregion

        #region commands
        /// <summary>
        /// As in InputClass, this depends on _columnNames being initialized first, which its
        /// earlier textual position guarantees.
        /// </summary>
        public static readonly string Select =
            $"SELECT {_columnNames[0]}, {_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]} FROM ReadPointUserGroupOutput ORDER BY {_columnNames[0]}";
        #endregion

        #region private members
        private ReadPointClass _readPoint;
        private UserGroupClass _userGroup;
        private OutputClass _output;
        private const string _tableName = "ReadPointUserGroupOutput";
        #endregion

        #region Properties
        // ReSharper disable once UnusedMember.Global
        public int ID { get; }

        public ReadPointClass ReadPoint
        {
            get => _readPoint;
            set => Set(ref _readPoint, value);
        }

        public UserGroupClass UserGroup
        {
            get => _userGroup;
            set => Set(ref _userGroup, value);
        }

        public OutputClass Output
        {
            get => _output;
            set => Set(ref _output, value);
        }
        #endregion

        #region constructors
        /// <summary>
        /// Creates a link with only an ID; Add and Edit return null for it until all three
        /// references are set.
        /// </summary>
        public ReadPointUserGroupOutputClass(int id) : this(id, null, null, null)
        {

        }

        public ReadPointUserGroupOutputClass(int id, ReadPointClass readPoint, UserGroupClass userGroup, OutputClass output)
        {
            // Assigns through the properties, so each raises a change notification, unlike the
            // constructors of Input, Output and UserGroup, which write fields directly.
            ID = id;
            ReadPoint = readPoint;
            UserGroup = userGroup;
            Output = output;

        }

        #endregion

        #region methods - SQL
        internal static string Add(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            // All three references are required; any null one yields null instead of a statement.
            if (readPointUserGroupOutput.ReadPoint == null || readPointUserGroupOutput.UserGroup == null || readPointUserGroupOutput.Output == null) return null;
            return $"PRAGMA foreign_keys = ON; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}) " +
                $"VALUES ({readPointUserGroupOutput.ReadPoint.ID}, {readPointUserGroupOutput.UserGroup.ID}, {readPointUserGroupOutput.Output.ID})";
        }

        internal static string Delete(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            return $"PRAGMA foreign_keys = ON; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {readPointUserGroupOutput.ID}";
        }

        internal static string Edit(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            if (readPointUserGroupOutput.ReadPoint == null || readPointUserGroupOutput.UserGroup == null || readPointUserGroupOutput.Output == null) return null;
            // Keyed by ID; the three foreign-key columns are all rewritten from the current
            // references.
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {readPointUserGroupOutput.ReadPoint.ID}, {_columnNames[2]} = {readPointUserGroupOutput.UserGroup.ID}, {_columnNames[3]} = {readPointUserGroupOutput.Output.ID} WHERE {_columnNames[0]} = {readPointUserGroupOutput.ID}";
        }

        /// <summary>
        /// Same prefix-and-order check as InputClass.ColumnsOk, for this table's four columns.
        /// </summary>
        public static bool ColumnsOk(string[] columns)
        {
            return columns != null && columns.Length >= _columnNames.Length &&
                   columns[0] == _columnNames[0] &&
                   columns[1] == _columnNames[1] &&
                   columns[2] == _columnNames[2] &&
                   columns[3] == _columnNames[3];

        }
        #endregion
    }

    /// <summary>
    /// One row of the Output table: a named GPIO output pin on a card with a duration and a color.
    /// Which columns exist depends on the schema version passed to its SQL methods: Color is
    /// present from version 4 on.
    /// </summary>
    public class OutputClass : PropertyChangedBase
    {
        #region ColumnNames
        /// <summary>
        /// The last entry, Color, is used only when schemaVersion is 4 or more; below that the
        /// first five entries are the whole table.
        /// </summary>
        private static readonly string[] _columnNames = { "Id", "Name", "GPIOCard", "GPIOOutput", "Duration", "Color" };

        #endregion
        #region private members
        private string _name;
        private GPIOCardClass _card;
        private IKeyValue _output;
        private ushort _duration;
        private uint _color;
        private const string _tableName = "Output";
        #endregion

        #region constructors
        public OutputClass(int id, string name, GPIOCardClass card, IKeyValue output, ushort duration, uint color, bool faulty = false)
        {
            _name = name;
            _card = card;
            _output = output;
            _duration = duration;
            _color = color;
            ID = id;
            Faulty = faulty;
        }

        public int ID { get; }

        /// <summary>
        /// Leaves Card and Output null and Duration and Color 0, so Add and Edit return null until
        /// Card and Output are assigned.
        /// </summary>
        public OutputClass(int id, string name, bool faulty = false) : this(id, name, null, null, 0, 0, faulty)
        {
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public GPIOCardClass Card
        {
            get => _card;
            set => Set(ref _card, value);
        }

        public IKeyValue Output
        {
            get => _output;
            // As in InputClass.Input, the notified name is the table constant, here "Output",
            // which matches this property's name.
            set => Set(ref _output, value, _tableName);
        }

        public ushort Duration
        {
            get => _duration;
            set => Set(ref _duration, value);
        }

        /// <summary>
        /// Holds a packed 0xRRGGBB value; setting it also notifies ColorBrush, because that
        /// property is computed from _color and has no setter of its own.
        /// </summary>
        public uint Color
        {
            get => _color;
            set
            {
                // Set returns true only when the value actually changed, so ColorBrush is
                // re-notified only on real changes.
                if (Set(ref _color, value))
                    NotifyOfPropertyChange(nameof(ColorBrush));
            }
        }

        /// <summary>
        /// Builds a new brush on each read; a Color of 0 gives null rather than a black brush.
        /// </summary>
        public SolidColorBrush ColorBrush
        {
            get
            {
                SolidColorBrush brush = null;
                if (_color > 0)
                {
                    // Splits the packed value into bytes: 0x00FF8000 gives red 0xFF, green 0x80,
                    // blue 0x00, and bits above the low 24 are dropped by the byte casts. The
                    // brush is then frozen, which makes it immutable and usable from threads other
                    // than the one that created it.
                    brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(_color >> 16),
                        (byte)(_color >> 8), (byte)_color));
                    // ReSharper disable once PossibleNullReferenceException
                    brush.Freeze();
                }
                return brush;
            }
        }

        public bool Faulty { get; }
        #endregion



        #region methods - SQL
        /// <summary>
        /// Chooses the INSERT by schema version: from 4 on it writes five columns including Color,
        /// below 4 it writes four and Color is not stored. Returns null when Card or Output is
        /// unset.
        /// </summary>
        internal static string Add(OutputClass output, int schemaVersion)
        {
            if (output.Card == null || output.Output == null) return null;
            return schemaVersion >= 4
                ? $"PRAGMA foreign_keys = ON; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]}, {_columnNames[5]}) " +
                  $"VALUES ({SqlText.Quote(output.Name)}, {output.Card.CardNumber}, {(byte)output.Output.Value}, {output.Duration}, {output.Color})"
                : $"PRAGMA foreign_keys = ON; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]}) " +
                  "VALUES (" + SqlText.Quote(output.Name) + ", " + output.Card.CardNumber + ", " + (byte)output.Output.Value + ", " + output.Duration + ")";
        }

        internal static string Delete(OutputClass output)
        {
            return $"PRAGMA foreign_keys = ON; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {output.ID}";
        }
        /// <summary>
        /// A method rather than a static field as in the other table classes, because its column
        /// list depends on schemaVersion; the column at position n of the result is
        /// _columnNames[n].
        /// </summary>
        internal static string Select(int schemaVersion)
        {
            return schemaVersion >= 4
                ? $"SELECT {_columnNames[0]}, {_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]}, {_columnNames[5]} FROM Output ORDER BY {_columnNames[0]}"
                : $"SELECT {_columnNames[0]}, {_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]} FROM Output ORDER BY {_columnNames[0]}";
        }

        /// <summary>
        /// For schemaVersion below 4 the conditional interpolates null, which C# renders as an
        /// empty string, so no Color assignment appears in the text.
        /// </summary>
        internal static string Edit(OutputClass output, int schemaVersion)
        {
            if (output.Card == null || output.Output == null) return null;
            // As in Add, the Color column is set only from schema version 4 on.
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {SqlText.Quote(output.Name)}, {_columnNames[2]} = {output.Card.CardNumber}, {_columnNames[3]} = {(byte)output.Output.Value}, " +
                   $"{_columnNames[4]} = {output.Duration}{(schemaVersion >= 4 ? $", {_columnNames[5]} = {output.Color}" : null)} WHERE {_columnNames[0]} = {output.ID}";
        }

        /// <summary>
        /// From schema version 4 on, requires at least six columns matching all of _columnNames in
        /// order; below 4 it requires at least five, since Color is absent there.
        /// </summary>
        public static bool ColumnsOk(string[] columns, int schemaVersion)
        {
            return schemaVersion >= 4
                ? columns != null && columns.Length >= _columnNames.Length && columns[0] == _columnNames[0] &&
                   columns[1] == _columnNames[1] &&
                   columns[2] == _columnNames[2] &&
                   columns[3] == _columnNames[3] &&
                   columns[4] == _columnNames[4] &&
                   columns[5] == _columnNames[5]
                : columns != null && columns.Length >= _columnNames.Length - 1 &&
                  columns[0] == _columnNames[0] &&
                  columns[1] == _columnNames[1] &&
                  columns[2] == _columnNames[2] &&
                  columns[4] == _columnNames[4];
        }
        #endregion
    }

    // ReSharper disable once InconsistentNaming
    public class UserGroupClass : PropertyChangedBase
    {
        #region ColumnsNames
        private static readonly string[] _columnNames = { "Id", "Name" };

        #endregion

        #region commands
        /// <summary>
        /// Relies on _columnNames being initialized above it, as in InputClass.
        /// </summary>
        public static readonly string Select = $"SELECT {_columnNames[0]}, {_columnNames[1]} FROM UserGroup ORDER BY {_columnNames[0]}";
        #endregion
        #region private members
        private string _name;
        private const string _tableName = "UserGroup";
        #endregion

        #region constructors
        /// <summary>
        /// A user group has no references, so its Add and Edit always return a statement.
        /// </summary>
        public UserGroupClass(int id, string name, bool faulty = false)
        {
            _name = name;
            ID = id;
            Faulty = faulty;
        }

        public int ID { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public bool Faulty { get; }

        #endregion
        #region methods - SQL
        internal static string Add(UserGroupClass userGroup)
        {
            // Writes only Name; the Id is left to the database.
            return "PRAGMA foreign_keys = ON; INSERT INTO UserGroup (" + _columnNames[1] + ") VALUES (" + SqlText.Quote(userGroup.Name) + ")";
        }

        internal static string Delete(UserGroupClass userGroup)
        {
            return $"PRAGMA foreign_keys = ON; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {userGroup.ID}";
        }
        internal static string Edit(UserGroupClass userGroup)
        {
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {SqlText.Quote(userGroup.Name)} WHERE {_columnNames[0]} = {userGroup.ID}";
        }

        /// <summary>
        /// Checks the two columns Id and Name, in order, with the same rules as
        /// InputClass.ColumnsOk.
        /// </summary>
        public static bool ColumnsOk(string[] columns)
        {
            return columns != null && columns.Length >= _columnNames.Length &&
                   columns[0] == _columnNames[0] &&
                   columns[1] == _columnNames[1];
        }
        #endregion
    }

    /// <summary>
    /// A tag row staged for import, carrying per-field validation flags alongside the tag data. It
    /// is created with ID 0 and no EPC, TID or user group, so TagUserGroupClass.Add returns null
    /// for it until UserGroup is set. Each flag raises a change notification when its value
    /// changes; this class itself never sets them.
    /// </summary>
    public class ImportTagUserGroupClass : TagUserGroupClass
    {
        private bool _nameHasError;
        private bool _nameNotUnique;
        private bool _epcAndTIDNotUnique;
        private bool _epcHasError;
        private bool _tidHasError;
        private bool _idUserGroupHasError;
        private bool _maxTagCountReached;
        public ImportTagUserGroupClass(string name) : base(0, name, null, null, null)
        {

        }

        public bool NameHasError
        {
            get => _nameHasError;
            set => Set(ref _nameHasError, value);
        }

        public bool NameNotUnique
        {
            get => _nameNotUnique;
            set => Set(ref _nameNotUnique, value);
        }

        // ReSharper disable once IdentifierTypo
        public bool EPCAndTIDNotUnique
        {
            get => _epcAndTIDNotUnique;
            set => Set(ref _epcAndTIDNotUnique, value);
        }

        public bool EPCHasError
        {
            get => _epcHasError;
            set => Set(ref _epcHasError, value);
        }

        public bool TIDHasError
        {
            get => _tidHasError;
            set => Set(ref _tidHasError, value);
        }

        public bool IDUserGroupHasError
        {
            get => _idUserGroupHasError;
            set => Set(ref _idUserGroupHasError, value);
        }

        public bool MaxTagCountReached
        {
            get => _maxTagCountReached;
            set => Set(ref _maxTagCountReached, value);
        }
    }

    /// <summary>
    /// One row of the TagUserGroup table: a named tag identified by EPC and TID text and assigned
    /// to one user group, stored by that group's ID.
    /// </summary>
    public class TagUserGroupClass : PropertyChangedBase
    {
        #region ColumnsNames
        private static readonly string[] _columnNames = { "Id", "Name", "EPC", "TID", "IdUserGroup" };

        #endregion

        #region commands
        public static readonly string Select =
            $"SELECT {_columnNames[0]}, {_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]} FROM TagUserGroup ORDER BY {_columnNames[0]}";
        #endregion

        #region private members
        private string _name;
        private string _epc;
        private string _tid;
        private UserGroupClass _userGroup;
        private const string _tableName = "TagUserGroup";
        #endregion

        #region constructors
        public int ID { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public string EPC
        {
            get => _epc;
            set => Set(ref _epc, value);
        }

        public string TID
        {
            get => _tid;
            set => Set(ref _tid, value);
        }

        public UserGroupClass UserGroup
        {
            get => _userGroup;
            set => Set(ref _userGroup, value);
        }

        /// <summary>
        /// Assigns through the property setters, so each value raises a change notification;
        /// ImportTagUserGroupClass relies on this constructor to set ID 0.
        /// </summary>
        public TagUserGroupClass(int id, string name, string epc, string tid, UserGroupClass userGroup)
        {
            ID = id;
            Name = name;
            EPC = epc;
            TID = tid;
            UserGroup = userGroup;
        }
        #endregion
        #region methods - SQL
        /// <summary>
        /// Name, EPC and TID are each quoted, so a null EPC or TID is stored as an empty string,
        /// not SQL NULL. Returns null when UserGroup is unset.
        /// </summary>
        internal static string Add(TagUserGroupClass tagUserGroup)
        {
            if (tagUserGroup.UserGroup == null) return null;
            return $"PRAGMA foreign_keys = ON; INSERT INTO {_tableName} ({_columnNames[1]}, {_columnNames[2]}, {_columnNames[3]}, {_columnNames[4]}) " +
                $"VALUES ({SqlText.Quote(tagUserGroup.Name)}, {SqlText.Quote(tagUserGroup.EPC)}, {SqlText.Quote(tagUserGroup.TID)}, {tagUserGroup.UserGroup.ID});";

        }

        internal static string Delete(TagUserGroupClass tagUserGroup)
        {
            return $"PRAGMA foreign_keys = ON; DELETE FROM {_tableName} WHERE {_columnNames[0]} = {tagUserGroup.ID}";
        }

        internal static string Edit(TagUserGroupClass tagUserGroup)
        {
            if (tagUserGroup.UserGroup == null) return null;
            // Rewrites all four data columns keyed by ID, quoting text the same way as Add.
            return $"UPDATE {_tableName} SET {_columnNames[1]} = {SqlText.Quote(tagUserGroup.Name)}, {_columnNames[2]} = {SqlText.Quote(tagUserGroup.EPC)}, " +
                   $"{_columnNames[3]} = {SqlText.Quote(tagUserGroup.TID)}, {_columnNames[4]} = {tagUserGroup.UserGroup.ID} WHERE {_columnNames[0]} = {tagUserGroup.ID}";
        }

        /// <summary>
        /// Checks all five columns, Id through IdUserGroup, in order, with the same rules as
        /// InputClass.ColumnsOk.
        /// </summary>
        public static bool ColumnsOk(string[] columns)
        {
            return columns != null && columns.Length >= _columnNames.Length &&
                   columns[0] == _columnNames[0] &&
                   columns[1] == _columnNames[1] &&
                   columns[2] == _columnNames[2] &&
                   columns[3] == _columnNames[3] &&
                   columns[4] == _columnNames[4];
        }
        #endregion
    }

    /// <summary>
    /// A closed set of log delay modes: the private constructor means the two static instances are
    /// the only ones, and LogDelayModes lists them in a fixed order. Key is the localized caption,
    /// Value the enum member.
    /// </summary>
    public class LogDelayModeClass
    {
        //------------------------------------------------------------------------------
        // Static properties
        //------------------------------------------------------------------------------
        #region static properties
        public static LogDelayModeClass LogDelayModeEveryTime { get; } = new LogDelayModeClass(EnumLogDelayMode.LogDelayModeEveryTime);

        public static LogDelayModeClass LogDelayModeAfterTime { get; } = new LogDelayModeClass(EnumLogDelayMode.LogDelayModeAfterTime);

        /// <summary>
        /// Built from the two properties above, which are initialized first because they come
        /// earlier in the text; moved below this line they would be null in the list.
        /// </summary>
        public static List<LogDelayModeClass> LogDelayModes { get; } = new List<LogDelayModeClass> { LogDelayModeEveryTime, LogDelayModeAfterTime };
        #endregion

        //------------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------------
        #region properties
        public string Key { get; }

        public EnumLogDelayMode Value { get; }
        #endregion

        //------------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------------
        #region constructors
        private LogDelayModeClass(EnumLogDelayMode value)
        {
            // Looks up the resource whose name is the enum member's name, such as
            // LogDelayModeAfterTime, in Resources.Culture; ResourceManager.GetString returns null
            // if no such resource exists. The lookup runs once, during type initialization, so a
            // later culture change does not update Key.
            Key = Properties.Resources.ResourceManager.GetString(value.ToString(), Properties.Resources.Culture);
            Value = value;
        }
        #endregion
    }

    /// <summary>
    /// An immutable description of one GPIO card: its number, which InputClass and OutputClass
    /// write to the database, and the input and output pins it offers. The Inputs and Outputs lists
    /// are kept as the references passed in.
    /// </summary>
    public class GPIOCardClass
    {
        public GPIOCardClass(string description, int cardNumber, List<IKeyValue> inputs, List<IKeyValue> outputs, bool faulty = false)
        {
            Description = description;
            CardNumber = cardNumber;
            Inputs = inputs;
            Outputs = outputs;
            Faulty = faulty;
        }

        public string Description { get; }

        public int CardNumber { get; }

        public List<IKeyValue> Inputs { get; }

        public List<IKeyValue> Outputs { get; }

        public bool Faulty { get; }
    }

    /// <summary>
    /// A GPIO input pin. Value is the zero-based pin number that InputClass writes to the database;
    /// Key is the display text. Instances compare equal by Value and exact type, so a pin built
    /// through the internal constructor equals the static instance with the same number whatever
    /// its Key or Faulty.
    /// </summary>
    public class GPIOInputClasss : IKeyValue
    {
        //------------------------------------------------------------------------------
        // Static properties
        //------------------------------------------------------------------------------
        #region static properties
        public static GPIOInputClasss GPIOInput1 { get; } = new GPIOInputClasss(0);

        public static GPIOInputClasss GPIOInput2 { get; } = new GPIOInputClasss(1);

        public static GPIOInputClasss GPIOInput3 { get; } = new GPIOInputClasss(2);

        public static GPIOInputClasss GPIOInput4 { get; } = new GPIOInputClasss(3);


        /// <summary>
        /// Both lists reuse the same static instances and rely on GPIOInput1 to GPIOInput4 being
        /// initialized first, which their earlier position guarantees.
        /// </summary>
        public static List<GPIOInputClasss> GPIOInputs1To3 { get; } =
            new List<GPIOInputClasss> { GPIOInput1, GPIOInput2, GPIOInput3 };

        public static List<GPIOInputClasss> GPIOInputs1To4 { get; } = new List<GPIOInputClasss>
            { GPIOInput1, GPIOInput2, GPIOInput3, GPIOInput4 };
        #endregion

        //------------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------------
        #region properties
        public string Key { get; }

        public int Value { get; }

        public bool Faulty { get; }
        #endregion

        //------------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------------
        #region constructors
        private GPIOInputClasss(int gpioInput)
        {
            // Display text is the localized Input word plus the one-based number, so Value 0 shows
            // as number 1 and Value 3 as number 4; Faulty stays false.
            Key = $"{Properties.Resources.Input} {gpioInput + 1}";
            Value = gpioInput;
        }

        internal GPIOInputClasss(string key, int gpioInput, bool faulty = false)
        {
            Key = key;
            Value = gpioInput;
            Faulty = faulty;
        }

        #endregion

        //------------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------------
        #region methods
        private bool Equals(IKeyValue other)
        {
            // Compares pin numbers only; Key and Faulty are ignored.
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // GetType equality rejects subclasses and GPIOOutputClass, so an output pin with the
            // same Value is never equal to this input pin.
            return obj.GetType() == GetType() && Equals((IKeyValue)obj);
        }

        public override int GetHashCode()
        {
            // Uses the pin number itself, which keeps hashing consistent with Equals: equal
            // objects share a Value and so a hash.
            return Value;
        }

        public static bool operator ==(GPIOInputClasss left, GPIOInputClasss right)
        {
            // Calls object.Equals(object, object): two nulls are equal, one null is not, otherwise
            // it defers to the override above.
            return Equals(left, right);
        }

        public static bool operator !=(GPIOInputClasss left, GPIOInputClasss right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    /// <summary>
    /// The output-pin counterpart of GPIOInputClasss, with the same value-based equality; Value is
    /// the zero-based pin number that OutputClass writes to the database.
    /// </summary>
    public class GPIOOutputClass : IKeyValue
    {
        //------------------------------------------------------------------------------
        // Static properties
        //------------------------------------------------------------------------------
        #region static properties
        public static GPIOOutputClass GPIOOutput1 { get; } = new GPIOOutputClass(0);

        public static GPIOOutputClass GPIOOutput2 { get; } = new GPIOOutputClass(1);

        public static GPIOOutputClass GPIOOutput3 { get; } = new GPIOOutputClass(2);

        public static GPIOOutputClass GPIOOutput4 { get; } = new GPIOOutputClass(3);

        public static List<GPIOOutputClass> GPIOOutputs1To3 { get; } =
            new List<GPIOOutputClass> { GPIOOutput1, GPIOOutput2, GPIOOutput3 };

        public static List<GPIOOutputClass> GPIOOutputs1To4 { get; } = new List<GPIOOutputClass>
            { GPIOOutput1, GPIOOutput2, GPIOOutput3, GPIOOutput4 };
        #endregion

        //------------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------------
        #region properties
        public string Key { get; }

        public int Value { get; }

        public bool Faulty { get; }
        #endregion

        //------------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------------
        #region constructors


        private GPIOOutputClass(int gpioOutput)
        {
            // Value 0 shows as output number 1, matching the input pins' one-based display.
            Key = $"{Properties.Resources.Output} {gpioOutput + 1}";
            Value = gpioOutput;
        }

        internal GPIOOutputClass(string key, int gpioOutput, bool faulty = false)
        {
            Key = key;
            Value = gpioOutput;
            Faulty = faulty;
        }

        #endregion

        //------------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------------
        #region methods
        private bool Equals(IKeyValue other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a GPIOInputClasss with the same Value never compares equal.
            return obj.GetType() == GetType() && Equals((IKeyValue)obj);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public static bool operator ==(GPIOOutputClass left, GPIOOutputClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GPIOOutputClass left, GPIOOutputClass right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
