/*
 * Holds the immutable message published on the event aggregator, made of a type and an optional
 * payload, together with a base view model that gives default settings for MahApps flyouts.
 * DialogManager reacts to messages of type ReaderDisconnected. Flyout subclasses override the
 * virtual properties they need. Only IsOpen raises change notifications.
 */
using MahApps.Metro.Controls;

namespace ReaderStartV3.Caliburn
{
    public class CaliburnMessageClass
    {
        public CaliburnMessageClass(EnumMessageType messageType , object messageObject = null )
        {
            MessageType = messageType;
            MessageObject = messageObject;
		}

        public EnumMessageType MessageType { get;}
        public object MessageObject { get;}
    }

    public abstract class FlyoutBaseViewModel : global::Caliburn.Micro.PropertyChangedBase
    {
        bool _isOpen;

        /// <summary>
        /// Gets the flyout's header. Can be null.
        /// </summary>
        public virtual string Header
        {
            get { return null; }
        }

        public virtual bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                // Set stores the value and raises PropertyChanged only when it differs from the
                // current one.
                Set(ref _isOpen, value);
            }
        }

        public virtual Position Position
        {
            get { return Position.Left; }
        }

        public virtual FlyoutTheme Theme
        {
            get { return FlyoutTheme.Dark; }
        }

        public virtual bool IsModal
        {
            get { return true; }
        }

        public virtual bool IsPinned
        {
            get { return false; }
        }

        /// <summary>
        /// Unlike IsOpen, setting this raises no change notification.
        /// </summary>
        public virtual bool IsAutoCloseEnabled { get; set; }

        public virtual long AutoCloseInterval
        {
            // Fixed at 5000 unless a subclass overrides it.
            get { return 5000; }
        }

        public virtual System.Windows.VerticalAlignment VerticalAlignment
        {
            get { return System.Windows.VerticalAlignment.Stretch; }
        }

        public virtual System.Windows.HorizontalAlignment HorizontalAlignment
        {
            get { return System.Windows.HorizontalAlignment.Stretch; }
        }
    }
}
