using System.Text;
using System.Text.RegularExpressions;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// 4-part version number ('major', 'minor', 'patch' and 'build') with 'patch' higher priority than 'build'.
    /// </summary>
    public class VersionClass : PropertyChangedBase
    {
        #region Mixed

        /// <summary>
        /// Major sits above bit 32 so the packed value never overlaps minor and patch, which each
        /// fit in 16 bits; the packed value for 3.8.2 is 3 &lt;&lt; 32 | 8 &lt;&lt; 16 | 2 =
        /// 12885426178.
        /// </summary>
        private const byte MAJOR_SHIFT = 32;
        /// <summary>
        /// Minor sits in bits 16 to 31 and patch in bits 0 to 15, so comparing two packed values
        /// orders versions by major, then minor, then patch.
        /// </summary>
        private const byte MINOR_SHIFT = 16;

        #endregion

        #region Properties

        private ushort? _major;
        /// <summary>
        /// The 'Major' part of the version number.
        /// </summary>
        public ushort? Major
        {
            get => _major;
            private set
            {
                // Major, minor and patch feed IsEmpty, so a real change to any of them also raises
                // a change for IsEmpty; an unchanged value raises nothing.
                if (Set(ref _major, value))
                    NotifyOfPropertyChange(nameof(IsEmpty));
            }
        }

        private ushort? _minor;
        /// <summary>
        /// The 'Minor' part of the version number.
        /// </summary>
        public ushort? Minor
        {
            get => _minor;
            private set
            {
                if (Set(ref _minor, value))
                    NotifyOfPropertyChange(nameof(IsEmpty));
            }
        }

        private ushort? _patch;
        /// <summary>
        /// The 'Patch' part of the version number.
        /// </summary>
        public ushort? Patch
        {
            get => _patch;
            private set
            {
                if (Set(ref _patch, value))
                    NotifyOfPropertyChange(nameof(IsEmpty));
            }
        }

        private uint? _build;
        /// <summary>
        /// The build part of the version number.
        /// </summary>
        public uint? Build
        {
            get => _build;
            // Build does not notify IsEmpty because IsEmpty ignores it.
            private set => Set(ref _build, value);
        }

        private string _hash;
        /// <summary>
        /// The hash of the version number.
        /// </summary>
        public string Hash
        {
            get => _hash;
            set => Set(ref _hash, value);
        }

        /// <summary>
        /// Each flag is recomputed from major, minor and patch in UpdateGreaterEqual on every Set;
        /// build and hash never affect them.
        /// </summary>
        private bool _greaterEqual_1_2_0;
        public bool GreaterEqual_1_2_0
        {
            get => _greaterEqual_1_2_0;
            private set => Set(ref _greaterEqual_1_2_0, value);
        }

        private bool _greaterEqual_1_4_0;
        public bool GreaterEqual_1_4_0
        {
            get => _greaterEqual_1_4_0;
            private set => Set(ref _greaterEqual_1_4_0, value);
        }

        private bool _greaterEqual_1_7_0;
        public bool GreaterEqual_1_7_0
        {
            get => _greaterEqual_1_7_0;
            private set => Set(ref _greaterEqual_1_7_0, value);
        }

        private bool _greaterEqual_1_8_0;
        public bool GreaterEqual_1_8_0
        {
            get => _greaterEqual_1_8_0;
            private set => Set(ref _greaterEqual_1_8_0, value);
        }

        /// <summary>
        /// This flag is strict: 1.8.0 itself gives false, while 1.8.1 gives true.
        /// </summary>
        private bool _greater_1_8_0;
        public bool Greater_1_8_0
        {
            get => _greater_1_8_0;
            private set => Set(ref _greater_1_8_0, value);
        }

        private bool _greaterEqual_1_9_0;
        public bool GreaterEqual_1_9_0
        {
            get => _greaterEqual_1_9_0;
            private set => Set(ref _greaterEqual_1_9_0, value);
        }

        private bool _greaterEqual_1_99_0;
        public bool GreaterEqual_1_99_0
        {
            get => _greaterEqual_1_99_0;
            private set => Set(ref _greaterEqual_1_99_0, value);
        }

        private bool _greaterEqual_3_0_2;
        public bool GreaterEqual_3_0_2
        {
            get => _greaterEqual_3_0_2;
            private set => Set(ref _greaterEqual_3_0_2, value);
        }

        private bool _greaterEqual_3_0_4;
        public bool GreaterEqual_3_0_4
        {
            get => _greaterEqual_3_0_4;
            private set => Set(ref _greaterEqual_3_0_4, value);
        }

        private bool _greaterEqual_3_2_0;
        public bool GreaterEqual_3_2_0
        {
            get => _greaterEqual_3_2_0;
            private set => Set(ref _greaterEqual_3_2_0, value);
        }

        private bool _greaterEqual_3_5_2;
        public bool GreaterEqual_3_5_2
        {
            get => _greaterEqual_3_5_2;
            private set => Set(ref _greaterEqual_3_5_2, value);
        }

        private bool _greaterEqual_3_5_4;
        public bool GreaterEqual_3_5_4
        {
            get => _greaterEqual_3_5_4;
            private set => Set(ref _greaterEqual_3_5_4, value);
        }

        private bool _greaterEqual_3_5_6;
        public bool GreaterEqual_3_5_6
        {
            get => _greaterEqual_3_5_6;
            private set => Set(ref _greaterEqual_3_5_6, value);
        }

        private bool _greaterEqual_3_5_7;
        public bool GreaterEqual_3_5_7
        {
            get => _greaterEqual_3_5_7;
            private set => Set(ref _greaterEqual_3_5_7, value);
        }

        private bool _greaterEqual_3_7_0;
        public bool GreaterEqual_3_7_0
        {
            get => _greaterEqual_3_7_0;
            private set => Set(ref _greaterEqual_3_7_0, value);
        }

        private bool _greaterEqual_3_7_4;
        public bool GreaterEqual_3_7_4
        {
            get => _greaterEqual_3_7_4;
            private set => Set(ref _greaterEqual_3_7_4, value);
        }

        private bool _greaterEqual_3_7_8;
        public bool GreaterEqual_3_7_8
        {
            get => _greaterEqual_3_7_8;
            private set => Set(ref _greaterEqual_3_7_8, value);
        }

        private bool _greaterEqual_3_8_0;
        public bool GreaterEqual_3_8_0
        {
            get => _greaterEqual_3_8_0;
            private set => Set(ref _greaterEqual_3_8_0, value);
        }

        /// <summary>
        /// Strict like Greater_1_8_0: 3.8.0 gives false, 3.8.1 gives true.
        /// </summary>
        private bool _greater_3_8_0;
        public bool Greater_3_8_0
        {
            get => _greater_3_8_0;
            private set => Set(ref _greater_3_8_0, value);
        }

        private bool _greaterEqual_3_8_2;
        public bool GreaterEqual_3_8_2
        {
            get => _greaterEqual_3_8_2;
            private set => Set(ref _greaterEqual_3_8_2, value);
        }

        private bool _greaterEqual_3_8_4;
        public bool GreaterEqual_3_8_4
        {
            get => _greaterEqual_3_8_4;
            private set => Set(ref _greaterEqual_3_8_4, value);
        }

        private bool _greaterEqual_3_8_8;
        public bool GreaterEqual_3_8_8
        {
            get => _greaterEqual_3_8_8;
            private set => Set(ref _greaterEqual_3_8_8, value);
        }

        /// <summary>
        /// Strict: 3.9.0 gives false and 3.9.1 gives true, which is not the same as
        /// GreaterEqual_3_9_0.
        /// </summary>
        private bool _greater_3_9_0;
        public bool Greater_3_9_0
        {
            get => _greater_3_9_0;
            private set => Set(ref _greater_3_9_0, value);
        }

        private bool _greaterEqual_3_11_2;
        public bool GreaterEqual_3_11_2
        {
            get => _greaterEqual_3_11_2;
            private set => Set(ref _greaterEqual_3_11_2, value);
        }

        private bool _greaterEqual_3_50_3;
        public bool GreaterEqual_3_50_3
        {
            get => _greaterEqual_3_50_3;
            private set => Set(ref _greaterEqual_3_50_3, value);
        }

        /// <summary>
        /// An empty version counts as 0.0.0, so this is true for an empty or cleared instance.
        /// </summary>
        private bool _less_3_0_0;
        public bool Less_3_0_0
        {
            get => _less_3_0_0;
            private set => Set(ref _less_3_0_0, value);
        }

        /// <summary>
        /// Inclusive at both ends: 3.7.8 makes this true and GreaterEqual_3_7_8 true at the same
        /// time.
        /// </summary>
        private bool _lessEqual_3_7_8;
        public bool LessEqual_3_7_8
        {
            get => _lessEqual_3_7_8;
            private set => Set(ref _lessEqual_3_7_8, value);
        }

        /// <summary>
        /// Whether the version number has no value.
        /// </summary>
        public bool IsEmpty => (!_major.HasValue && !_minor.HasValue && !_patch.HasValue);

        #endregion

        #region Constructors

        /// <summary>
        /// Defines a version number with no value.
        /// </summary>
        public VersionClass() { }

        /// <summary>
        /// Defines a new 3-part version number with no 'build' and 'hash'.
        /// </summary>
        /// <param name="version">The version string (of the format "Major.Minor.Patch").</param>
        public VersionClass(string version) => Set(version);

        /// <summary>
        /// Defines a new 4-part version number ('major', 'minor', 'patch' and 'build').
        /// </summary>
        /// <param name="major">The 'Major' part of the version number.</param>
        /// <param name="minor">The 'Minor' part of the version number.</param>
        /// <param name="patch">The 'Patch' part of the version number.</param>
        /// <param name="build">The 'build' part of the version number.</param>
        /// <param name="hash">The 'hash' part of the version number.</param>
        public VersionClass(ushort major, ushort minor, ushort patch, uint? build = null, string hash = null) => Set(major, minor, patch, build, hash);

        #endregion

        #region Methods

        /// <summary>
        /// Redefines the version number.
        /// </summary>
        /// <param name="version">The version string (of the format "Major.Minor.Patch").</param>
        public void Set(string version)
        {
            // start the match
            var match = Regex.Match(version, "^(?<Major>\\d+)\\.(?<Minor>\\d+)\\.(?<Patch>\\d+)(?:\\.(?<Build>(?:\\d+)))?(?:-(?<Hash>(?:.*)))?$");

            // success?
            if (match.Success)
            {
                // define
                var major = (ushort)0;
                // A part that TryParse cannot fit into a ushort, such as "70000", comes out as 0,
                // so the version still sets with that part zeroed.
                var minor = (ushort)0;
                var patch = (ushort)0;
                // Build and hash stay null when their optional groups are absent or cannot be
                // parsed.
                uint? build = null;
                string hash = null;

                // match major?
                if (match.Groups["Major"].Success)
                    ushort.TryParse(match.Groups["Major"].Value, out major);
                // match minor?
                if (match.Groups["Minor"].Success)
                    ushort.TryParse(match.Groups["Minor"].Value, out minor);
                // match patch?
                if (match.Groups["Patch"].Success)
                    ushort.TryParse(match.Groups["Patch"].Value, out patch);

                // match build?
                if (match.Groups["Build"].Success && uint.TryParse(match.Groups["Build"].Value, out var outValue))
                    build = outValue;

                // match hash?
                if (match.Groups["Hash"].Success)
                {
                    // The hash group takes everything after the first "-" to the end, including
                    // further dashes or dots.
                    hash = match.Groups["Hash"].Value;
                    // A hash made only of whitespace is stored as null so it never prints a
                    // trailing "-".
                    if (string.IsNullOrWhiteSpace(hash))
                        hash = null;
                }

                // redefine
                Set(major, minor, patch, build, hash);
            }
        }

        /// <summary>
        /// Redefines the version number.
        /// </summary>
        /// <param name="major">The 'Major' part of the version number.</param>
        /// <param name="minor">The 'Minor' part of the version number.</param>
        /// <param name="patch">The 'Patch' part of the version number.</param>
        /// <param name="build">The 'build' part of the version number.</param>
        /// <param name="hash">The 'hash' part of the version number.</param>
        public void Set(ushort? major, ushort? minor, ushort? patch, uint? build, string hash)
        {
            // Whitespace-only hashes become null here too, so both Set overloads store the same
            // value for the same input.
            if (string.IsNullOrWhiteSpace(hash))
                hash = null;

            Major = major;
            Minor = minor;
            Patch = patch;
            Build = build;
            Hash = hash;
            // MajorMinorPatchHashAsString has no backing field, so its change is raised by hand
            // once all parts are assigned.
            NotifyOfPropertyChange(nameof(MajorMinorPatchHashAsString));

            // The flags must be recomputed after the fields are assigned, because
            // UpdateGreaterEqual reads the fields and not the arguments.
            UpdateGreaterEqual();
        }

        /// <summary>
        /// Performs 'Clear'.
        /// </summary>
        public void Clear() => Set(null, null, null, null, null);

        /// <summary>
        /// Missing parts count as 0, so a version with no value compares as 0.0.0 against every
        /// threshold.
        /// </summary>
        private void UpdateGreaterEqual()
        {
            var major = _major.GetValueOrDefault();
            var minor = _minor.GetValueOrDefault();
            var patch = _patch.GetValueOrDefault();
            // The ushort minor is widened to uint before the shift so 16 bits move up without
            // loss; major is widened to ulong because a shift by 32 needs 64 bits.
            ulong value = ((ulong)major << MAJOR_SHIFT) | ((uint)minor << MINOR_SHIFT) | patch;

            GreaterEqual_1_2_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)2 << MINOR_SHIFT));

            GreaterEqual_1_4_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)4 << MINOR_SHIFT));

            GreaterEqual_1_7_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)7 << MINOR_SHIFT));

            GreaterEqual_1_8_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT));
            Greater_1_8_0 = value > (((ulong)1 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT));

            GreaterEqual_1_9_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)9 << MINOR_SHIFT));

            GreaterEqual_1_99_0 = value >= (((ulong)1 << MAJOR_SHIFT) | ((uint)99 << MINOR_SHIFT));

            // With minor 0 the minor term drops out, so 3.0.2 packs to 3 << 32 | 2.
            GreaterEqual_3_0_2 = value >= (((ulong)3 << MAJOR_SHIFT) | 2);

            GreaterEqual_3_0_4 = value >= (((ulong)3 << MAJOR_SHIFT) | 4);

            GreaterEqual_3_2_0 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)2 << MINOR_SHIFT));

            GreaterEqual_3_5_2 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)5 << MINOR_SHIFT) | 2);

            GreaterEqual_3_5_4 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)5 << MINOR_SHIFT) | 4);

            GreaterEqual_3_5_6 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)5 << MINOR_SHIFT) | 6);

            GreaterEqual_3_5_7 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)5 << MINOR_SHIFT) | 7);

            GreaterEqual_3_7_0 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)7 << MINOR_SHIFT));

            GreaterEqual_3_7_4 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)7 << MINOR_SHIFT) | 4);

            GreaterEqual_3_7_8 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)7 << MINOR_SHIFT) | 8);

            GreaterEqual_3_8_0 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT));
            Greater_3_8_0 = value > (((ulong)3 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT));

            GreaterEqual_3_8_2 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT) | 2);

            GreaterEqual_3_8_4 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT) | 4);

            GreaterEqual_3_8_8 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)8 << MINOR_SHIFT) | 8);

            Greater_3_9_0 = value > (((ulong)3 << MAJOR_SHIFT) | ((uint)9 << MINOR_SHIFT));

            GreaterEqual_3_11_2 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)11 << MINOR_SHIFT) | 2);

            GreaterEqual_3_50_3 = value >= (((ulong)3 << MAJOR_SHIFT) | ((uint)50 << MINOR_SHIFT) | 3);

            Less_3_0_0 = value < ((ulong)3 << MAJOR_SHIFT);

            LessEqual_3_7_8 = value <= (((ulong)3 << MAJOR_SHIFT) | ((uint)7 << MINOR_SHIFT) | 8);
        }

        /// <summary>
        /// Retrieves the version number in string format (of the format "Major.Minor.Patch-Hash").
        /// </summary>
        public string MajorMinorPatchHashAsString
        {
            get
            {
                var str = new StringBuilder();

                // Parts are written only when present, so an empty version gives an empty string
                // and build is never shown.
                if (_major.HasValue)
                    str.Append(_major.Value);

                if (_minor.HasValue)
                    str.Append(".").Append(_minor.Value);

                if (_patch.HasValue)
                    str.Append(".").Append(_patch.Value);

                if (!string.IsNullOrWhiteSpace(_hash))
                    str.Append("-").Append(_hash);

                return str.ToString();
            }
        }

        #endregion

        #region Equality

        /// <summary>
        /// Compare this version number to another.
        /// </summary>
        /// <param name="other">The other version number.</param>
        /// <returns>Return True if version numbers are equal.</returns>
        private bool Equals(VersionClass other)
        {
            // The casts to object skip the overloaded == and so avoid calling back into Equals.
            if ((object)other == null)
                return false;

            if ((object)this == other)
                return true;

            // Nullable compares treat two missing parts as equal and a missing part as unequal to
            // 0, unlike the ordering operators.
            int? leftMajor = Major, rightMajor = other.Major;
            if (leftMajor == rightMajor)
            {
                int? leftMinor = Minor, rightMinor = other.Minor;
                if (leftMinor == rightMinor)
                {
                    int? leftPatch = Patch, rightPatch = other.Patch;
                    if (leftPatch == rightPatch)
                    {
                        var leftBuild = Build;
                        var rightBuild = other.Build;
                        // Equality also needs the same build and hash, although the < and >
                        // operators ignore both.
                        if (leftBuild == rightBuild)
                            return Hash == other.Hash;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compare a version number to another.
        /// </summary>
        /// <param name="obj">The other version number.</param>
        /// <returns>Return True if version numbers are equal.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // This == is the overloaded operator, which ends in a call to the static
            // object.Equals.
            if (this == obj)
                return true;

            // The exact type check means an instance of a derived type never equals a base
            // instance.
            return obj.GetType() == GetType() && Equals((VersionClass)obj);
        }

        /// <summary>
        /// Retrieve the hash code of this version number.
        /// </summary>
        /// <returns>The hash code of this version number.</returns>
        public override int GetHashCode() => (((((Major.GetHashCode() * 397) ^ Minor.GetHashCode()) * 397) ^ Patch.GetHashCode()) * 397) ^ Build.GetHashCode();

        #endregion

        #region Greater and Less Operators

        /// <summary>
        /// A null on either side gives false, so both a &gt; b and a &lt; b can be false without a
        /// == b.
        /// </summary>
        private static bool GreaterThan(VersionClass left, VersionClass right)
        {
            if ((object)left == null)
                return false;
            if ((object)right == null)
                return false;

            if ((object)left == right)
                return false;

            var leftMajor = left.Major.GetValueOrDefault();
            var leftMinor = left.Minor.GetValueOrDefault();
            var leftPatch = left.Patch.GetValueOrDefault();
            var rightMajor = right.Major.GetValueOrDefault();
            var rightMinor = right.Minor.GetValueOrDefault();
            var rightPatch = right.Patch.GetValueOrDefault();

            ulong leftValue = ((ulong)leftMajor << MAJOR_SHIFT) | ((uint)leftMinor << MINOR_SHIFT) | leftPatch;
            ulong rightValue = ((ulong)rightMajor << MAJOR_SHIFT) | ((uint)rightMinor << MINOR_SHIFT) | rightPatch;

            return leftValue > rightValue;
        }

        private static bool LessThan(VersionClass left, VersionClass right)
        {
            if ((object)left == null)
                return false;
            if ((object)right == null)
                return false;

            if ((object)left == right)
                return false;

            var leftMajor = left.Major.GetValueOrDefault();
            var leftMinor = left.Minor.GetValueOrDefault();
            var leftPatch = left.Patch.GetValueOrDefault();
            var rightMajor = right.Major.GetValueOrDefault();
            var rightMinor = right.Minor.GetValueOrDefault();
            var rightPatch = right.Patch.GetValueOrDefault();

            ulong leftValue = ((ulong)leftMajor << MAJOR_SHIFT) | ((uint)leftMinor << MINOR_SHIFT) | leftPatch;
            ulong rightValue = ((ulong)rightMajor << MAJOR_SHIFT) | ((uint)rightMinor << MINOR_SHIFT) | rightPatch;

            return leftValue < rightValue;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Operator '==' between two version numbers.
        /// </summary>
        /// <param name="left">The left side version number.</param>
        /// <param name="right">The right side version number.</param>
        /// <returns>Returns True if version numbers are equal.</returns>
        public static bool operator ==(VersionClass left, VersionClass right) => Equals(left, right);

        /// <summary>
        /// Operator '!=' between two version numbers.
        /// </summary>
        /// <param name="left">The left side version number.</param>
        /// <param name="right">The right side version number.</param>
        /// <returns>Returns True if version numbers are not equal.</returns>
        public static bool operator !=(VersionClass left, VersionClass right) => !Equals(left, right);

        /// <summary>
        /// Operator '&gt;' between two version numbers.
        /// </summary>
        /// <param name="left">The left side version number.</param>
        /// <param name="right">The right side version number.</param>
        /// <returns>Returns True if the left hand side argument is greater then its right hand side argument.</returns>
        public static bool operator >(VersionClass left, VersionClass right) => GreaterThan(left, right);

        /// <summary>
        /// Operator '&lt;' between two version numbers.
        /// </summary>
        /// <param name="left">The left side version number.</param>
        /// <param name="right">The right side version number.</param>
        /// <returns>Returns True if the left hand side argument is less then its right hand side argument.</returns>
        public static bool operator <(VersionClass left, VersionClass right) => LessThan(left, right);

        #endregion
    }
}
