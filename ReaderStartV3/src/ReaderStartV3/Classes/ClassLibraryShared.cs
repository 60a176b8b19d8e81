/*
 * Defines small closed sets of localized choices for untraceable-tag settings, plus the data
 * objects behind update downloads. Each Untraceable* class wraps one enum member with a display
 * Key read from the string resources under that member's name. A private constructor means only
 * the static instances exist, and each class's list collects them in a fixed order for binding.
 * UpdateClass holds one downloadable package, with its size turned into a readable string once in
 * the constructor and download state that notifies bound views through Set. UpdateEventClass is an
 * immutable record pairing an ID with a name and version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using MahApps.Metro.IconPacks;
using ReaderStartV3.Properties;
using RRU4DotNet;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Input.Cursors;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Value object for the choice of showing or hiding memory above the EPC. The constructor is
    /// private, so the two static properties below are the only instances, and comparisons rest on
    /// Value rather than on reference.
    /// </summary>
    internal class UntraceableEPCClass : PropertyChangedBase
    {
        internal enum UntraceableEPCEnum
        {
            ShowMemoryAboveEPC,
            HideMemoryAboveEPC
        }

        public string Key { get; }
        public UntraceableEPCEnum Value { get; }

        private UntraceableEPCClass(UntraceableEPCEnum untraceableEPC)
        {
            // The enum member's name is the resource key, so renaming a member also needs a
            // matching resource entry for Key to find its text.
            Key = Resources.ResourceManager.GetString(untraceableEPC.ToString());
            Value = untraceableEPC;
        }

        protected bool Equals(UntraceableEPCClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact runtime type keeps a derived instance with the same Value from
            // comparing equal, so Equals stays symmetric.
            return obj.GetType() == GetType() && Equals((UntraceableEPCClass)obj);
        }

        public override int GetHashCode()
        {
            // The enum's underlying integer is the hash, so the two instances hash to 0 and 1.
            // Equal Values always give equal hashes, matching Equals.
            return (int)Value;
        }

        public static bool operator ==(UntraceableEPCClass left, UntraceableEPCClass right)
        {
            // With two arguments this binds to the static object.Equals, which returns true for
            // two nulls and false for one null before calling the virtual Equals. This keeps ==
            // from throwing on null operands.
            return Equals(left, right);
        }

        public static bool operator !=(UntraceableEPCClass left, UntraceableEPCClass right)
        {
            return !Equals(left, right);
        }

        public static UntraceableEPCClass UntraceableEPCShowMemoryAboveEPC { get; } =
            new UntraceableEPCClass(UntraceableEPCEnum.ShowMemoryAboveEPC);

        public static UntraceableEPCClass UntraceableEPCHideMemoryAboveEPC { get; } =
            new UntraceableEPCClass(UntraceableEPCEnum.HideMemoryAboveEPC);

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the instances it
        /// contains. Moved above them, it would hold nulls.
        /// </summary>
        public static List<UntraceableEPCClass> UntraceableEPCs { get; } = new List<UntraceableEPCClass>
        {
            UntraceableEPCShowMemoryAboveEPC,
            UntraceableEPCHideMemoryAboveEPC
        };
    }

    /// <summary>
    /// Same value-object pattern for the range setting, with three fixed instances.
    /// </summary>
    internal class UntraceableRangeClass : PropertyChangedBase
    {
        internal enum UntraceableRangeEnum
        {
            Normal,
            ToggleTemporarily,
            Reduced
        }

        public string Key { get; }
        public UntraceableRangeEnum Value { get; }

        private UntraceableRangeClass(UntraceableRangeEnum untraceableRange)
        {
            Key = Resources.ResourceManager.GetString(untraceableRange.ToString());
            Value = untraceableRange;
        }

        protected bool Equals(UntraceableRangeClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((UntraceableRangeClass)obj);
        }

        public override int GetHashCode()
        {
            // Hashes follow declaration order: Normal 0, ToggleTemporarily 1, Reduced 2.
            // Reordering the enum changes hashes but not equality.
            return (int)Value;
        }

        public static bool operator ==(UntraceableRangeClass left, UntraceableRangeClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UntraceableRangeClass left, UntraceableRangeClass right)
        {
            return !Equals(left, right);
        }

        public static UntraceableRangeClass UntraceableRangeNormal { get; } =
            new UntraceableRangeClass(UntraceableRangeEnum.Normal);

        public static UntraceableRangeClass UntraceableRangeToggleTemporarily { get; } =
            new UntraceableRangeClass(UntraceableRangeEnum.ToggleTemporarily);

        public static UntraceableRangeClass UntraceableRangeReduced { get; } =
            new UntraceableRangeClass(UntraceableRangeEnum.Reduced);

        /// <summary>
        /// List order is the order offered to a bound selector, and it matches the enum order.
        /// </summary>
        public static List<UntraceableRangeClass> UntraceableRanges { get; } = new List<UntraceableRangeClass>
        {
            UntraceableRangeNormal,
            UntraceableRangeToggleTemporarily,
            UntraceableRangeReduced
        };
    }

    /// <summary>
    /// Same pattern for how much of the TID to hide, from none through some to all.
    /// </summary>
    internal class UntraceableTIDClass : PropertyChangedBase
    {
        internal enum UntraceableTIDEnum
        {
            HideNone,
            HideSome,
            HideAll,
        }

        public string Key { get; }
        public UntraceableTIDEnum Value { get; }

        private UntraceableTIDClass(UntraceableTIDEnum untraceableTID)
        {
            Key = Resources.ResourceManager.GetString(untraceableTID.ToString());
            Value = untraceableTID;
        }

        protected bool Equals(UntraceableTIDClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((UntraceableTIDClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(UntraceableTIDClass left, UntraceableTIDClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UntraceableTIDClass left, UntraceableTIDClass right)
        {
            return !Equals(left, right);
        }

        public static UntraceableTIDClass UntraceableTIDHideNone { get; } = new UntraceableTIDClass(UntraceableTIDEnum.HideNone);
        public static UntraceableTIDClass UntraceableTIDHideSome { get; } = new UntraceableTIDClass(UntraceableTIDEnum.HideSome);
        public static UntraceableTIDClass UntraceableTIDHideAll { get; } = new UntraceableTIDClass(UntraceableTIDEnum.HideAll);

        /// <summary>
        /// Declared after the three instances for the same initialization-order reason as the other
        /// lists.
        /// </summary>
        public static List<UntraceableTIDClass> UntraceableTIDs { get; } = new List<UntraceableTIDClass>
        {
            UntraceableTIDHideNone,
            UntraceableTIDHideSome,
            UntraceableTIDHideAll
        };
    }
    /// <summary>
    /// Same pattern for the two states of the U setting, deasserted and asserted.
    /// </summary>
    internal class UntraceableUClass : PropertyChangedBase
    {
        internal enum UntraceableUEnum
        {
            DeassertU,
            AssertU,
        }

        public string Key { get; }
        public UntraceableUEnum Value { get; }

        private UntraceableUClass(UntraceableUEnum untraceableU)
        {
            Key = Resources.ResourceManager.GetString(untraceableU.ToString());
            Value = untraceableU;
        }

        protected bool Equals(UntraceableUClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((UntraceableUClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(UntraceableUClass left, UntraceableUClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UntraceableUClass left, UntraceableUClass right)
        {
            return !Equals(left, right);
        }

        public static UntraceableUClass UntraceableUDeassertU { get; } = new UntraceableUClass(UntraceableUEnum.DeassertU);
        public static UntraceableUClass UntraceableUAssertU { get; } = new UntraceableUClass(UntraceableUEnum.AssertU);

        public static List<UntraceableUClass> UntraceableUs { get; } = new List<UntraceableUClass>
        {
            UntraceableUDeassertU,
            UntraceableUAssertU
        };
    }
    /// <summary>
    /// Same pattern for showing or hiding user memory, with two fixed instances.
    /// </summary>
    internal class UntraceableUserClass : PropertyChangedBase
    {
        internal enum UntraceableUserEnum
        {
            Show,
            Hide,
        }

        public string Key { get; }
        public UntraceableUserEnum Value { get; }

        private UntraceableUserClass(UntraceableUserEnum untraceableUser)
        {
            Key = Resources.ResourceManager.GetString(untraceableUser.ToString());
            Value = untraceableUser;
        }

        protected bool Equals(UntraceableUserClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((UntraceableUserClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(UntraceableUserClass left, UntraceableUserClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UntraceableUserClass left, UntraceableUserClass right)
        {
            return !Equals(left, right);
        }

        public static UntraceableUserClass UntraceableUserShow { get; } = new UntraceableUserClass(UntraceableUserEnum.Show);
        public static UntraceableUserClass UntraceableUserHide { get; } = new UntraceableUserClass(UntraceableUserEnum.Hide);

        public static List<UntraceableUserClass> UntraceableUsers { get; } = new List<UntraceableUserClass>
        {
            UntraceableUserShow,
            UntraceableUserHide,
        };
    }
    /// <summary>
    /// One update package offered for download. Identity, location, size, hash and type are fixed
    /// at construction, while the download fields change as work proceeds and raise PropertyChanged
    /// through Set.
    /// </summary>
    public class UpdateClass : PropertyChangedBase
    {
        public VersionClass Version { get; }
        public string Name { get; }
        public string FileRemote { get; }

        private string _fileLocal;
        /// <summary>
        /// Set assigns the field and raises PropertyChanged, so a bound view sees the new local
        /// path.
        /// </summary>
        public string FileLocal
        {
            get => _fileLocal; set => Set(ref _fileLocal, value);
        }
        public string HumanReadableSize { get; }
        public string SHA256 { get; }
        public EnumUpdateType UpdateType { get; }

        /// <summary>
        /// Starts empty and has no setter, so callers fill the same list instance rather than
        /// replacing it.
        /// </summary>
        public List<string> IDs { get; } = new List<string>();

        public enum EnumUpdateType { Firmware, Linux, ReaderStart, App }

        private PackIconMaterialKind _downloadIcon;
        public PackIconMaterialKind DownloadIcon
        {
            get => _downloadIcon;
            set => Set(ref _downloadIcon, value);
        }

        private string _downloadIconToolTip;
        public string DownloadIconToolTip
        {
            get => _downloadIconToolTip;
            set => Set(ref _downloadIconToolTip, value);
        }

        private bool _downloadInProgress;
        public bool DownloadInProgress
        {
            get => _downloadInProgress;
            set => Set(ref _downloadInProgress, value);
        }

        private int _downloadProgress;
        public int DownloadProgress
        {
            get => _downloadProgress;
            set => Set(ref _downloadProgress, value);
        }

        /// <summary>
        /// A static field shared by every instance. Since it is not readonly, reassigning it
        /// changes the value for every reader.
        /// </summary>
        public static string RootURL = "https://downloads.example/Software/RFID/";

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => Set(ref _buttonText, value);
        }

        public enum EnumUpdateState { Download, Install }
        /// <summary>
        /// Defaults to Download, the first enum member, until a caller moves it to Install.
        /// </summary>
        private EnumUpdateState _updateState;
        public EnumUpdateState UpdateState
        {
            get => _updateState;
            set => Set(ref _updateState, value);
        }

        public UpdateClass(
            string name,
            VersionClass version,
            string fileRemote,
            long sizeInBytes,
            string sha256,
            EnumUpdateType updateType)
        {
            Name = name;
            Version = version;
            FileRemote = fileRemote;
            // The checks use strict greater-than, so exactly 1048576 bytes falls to the KiB branch
            // and shows as "1024 KiB". Exactly 1024 bytes shows as "1024 Byte".
            if (sizeInBytes > 1024 * 1024)
            {
                // 1024*1024*1024 is 1073741824, which still fits in int, so the constant does not
                // overflow before it is compared with the long.
                if (sizeInBytes > 1024 * 1024 * 1024)
                {
                    // Multiplying by 1.0 first makes the division floating point, so 1610612736
                    // bytes gives "1.50 GiB" rather than a truncated whole number.
                    HumanReadableSize = string.Format("{0:F2} GiB", 1.0 * sizeInBytes / 1024 / 1024 / 1024);
                }
                else
                {
                    HumanReadableSize = string.Format("{0:F2} MiB", 1.0 * sizeInBytes / 1024 / 1024);
                }
            }
            else if (sizeInBytes > 1024)
            {
                // Unlike the MiB and GiB branches, this format has no precision specifier, so 1536
                // shows as "1.5 KiB" and 1500 as "1.46484375 KiB".
                HumanReadableSize = string.Format("{0} KiB", 1.0 * sizeInBytes / 1024);
            }
            else
            {
                HumanReadableSize = string.Format("{0} Byte", sizeInBytes);
            }
            SHA256 = sha256;
            UpdateType = updateType;
            // The button starts with the localized Download text, matching the default
            // UpdateState.
            ButtonText = Resources.Download;
        }

        protected bool Equals(UpdateClass other)
        {
            // Identity is only Version, Name and UpdateType. Two entries that differ only in
            // remote file, size or SHA256 count as equal, for example in set or list lookups.
            return Version == other.Version && Name == other.Name && UpdateType == other.UpdateType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((UpdateClass)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Version and Name must be non-null here, or this throws NullReferenceException.
                // Equals has no such requirement, since == on null operands does not dereference
                // them.
                int hashCode = Version.GetHashCode();
                // Each step multiplies the running hash by the prime 397 and XORs in the next
                // field. unchecked lets the multiplication wrap on overflow instead of throwing in
                // a checked build.
                hashCode = (hashCode * 397) ^ Name.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)UpdateType;
                return hashCode;
            }
        }

    }
    /// <summary>
    /// Shows ID and Name in the debugger in place of the type name.
    /// </summary>
    [DebuggerDisplay("{ID}, {Name}")]
    public class UpdateEventClass : PropertyChangedBase
    {
        /// <summary>
        /// All three values are set once in the constructor and have no setters, so an instance
        /// never changes after creation.
        /// </summary>
        public string ID { get; }
        public VersionClass Version { get; }
        public string Name { get; }

        public UpdateEventClass(string id, string name, VersionClass version)
        {
            ID = id;
            Name = name;
            Version = version;
        }
        /// <summary>
        /// A separate type from UpdateClass.EnumUpdateType. Its members do not convert to that
        /// enum's members implicitly.
        /// </summary>
        public enum EnumUpdateType { Instance, Reader }

        /// <summary>
        /// A static, non-readonly field shared across the process. Any assignment to it is seen by
        /// all later readers.
        /// </summary>
        public static string ReaderStartUUID = "8498EB66-4962-4CB6-9D56-FB052E9D51FD";
    }
}
