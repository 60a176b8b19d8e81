/*
 * Serves as the abstract base for the hosted applications, giving each one bindable state through
 * Caliburn.Micro's Set, which raises a change notification only when the value actually changes.
 * Subclasses override the lifecycle hooks that they need, and two instances are treated as the
 * same app when their runtime types match and their UUID strings are equal.
 */
using Caliburn.Micro;
using ReaderStartV3Contracts;
using System;
using System.Threading.Tasks;

namespace ReaderStartV3.Classes
{
    public abstract class AppClass : PropertyChangedBase, IAppContract
    {
        /// <summary>
        /// Fixed identifiers for known apps, meant to be compared with the UUID property.
        /// </summary>
        public static class UUIDs
        {
            public const string AccessManager = "EC5BD95F-1296-4F94-957F-897219748C9C";

            public const string TorvozoEthernet = "156EF677-B2BF-47A2-BB18-81455695A742";

            public const string TagBlower = "786E42EE-3A8F-4FFE-BA2E-81866302BDC2";

            public const string ProfinetIO = "D93F7187-7A5B-47D1-AA1D-9B68E10445AF";

            public const string CrossTalk = "E0D8AB77-1A0C-4605-AA46-22E538AE1451";

            public const string SJ5511 = "BB329CD6-B256-4C32-AD43-7484F2FBAE3D";

            public const string MoBiLEGarrino = "A58E5500-B1E0-4E1C-A0D7-D64A298AE992";

            public const string JalteviaApp = "415E7710-D14E-472F-98D2-BD994D98D836";
        }

        public bool UseInternalLicenseManagement { get; set; }
        public ushort AppID { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// -1 is the default when a subclass sets no timeout.
        /// </summary>
        public int Timeout { get; set; } = -1;
        public string Name { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Nullable so that a third state, not yet known, stays distinct from true and false.
        /// </summary>
        private bool? _isAlive = null;
        public bool? IsAlive
        {
            get => _isAlive;
            set => Set(ref _isAlive, value);
        }
        private bool? _autoStart = null;
        public bool? AutoStart
        {
            get => _autoStart;
            set => Set(ref _autoStart, value);
        }
        private bool _isBusy = false;
        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        private bool _forceEnableView = false;
        public bool ForceEnableView
        {
            get => _forceEnableView;
            set => Set(ref _forceEnableView, value);
        }

        /// <summary>
        /// Each hook completes at once unless a subclass overrides it, so callers can await every
        /// hook unconditionally.
        /// </summary>
        public virtual Task DoAfterStart() => Task.CompletedTask;
        public virtual Task DoBeforeStop() => Task.CompletedTask;
        public virtual Task DoAfterStop() => Task.CompletedTask;
        public virtual Task DoOnActivate() => Task.CompletedTask;
        public virtual Task DoOnDeactivate() => Task.CompletedTask;

        private bool Equals(IAppContract other)
        {
            // The string comparison is ordinal and case-sensitive, so the same GUID written in
            // different letter case counts as a different app.
            return string.Equals(UUID, other.UUID);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means that two different subclasses sharing a UUID are never
            // equal.
            return obj.GetType() == GetType() && Equals((IAppContract)obj);
        }

        public override int GetHashCode()
        {
            // A null UUID hashes to 0, which matches Equals treating two null UUIDs as equal;
            // because UUID is settable, changing it after the object is placed in a hash set or
            // dictionary leaves it unreachable there.
            return UUID?.GetHashCode() ?? 0;
        }

        public static bool operator ==(AppClass left, AppClass right)
        {
            // The static object.Equals handles null on either side before it calls the override,
            // so comparing with null does not throw.
            return Equals(left, right);
        }

        public static bool operator !=(AppClass left, AppClass right)
        {
            return !Equals(left, right);
        }
    }
}
