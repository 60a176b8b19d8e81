/*
 * Holds one immutable status message with its type, and maps that type to one of the global
 * status-view brushes for display.
 */
using ReaderStartV3.Globals;
using System.Windows.Media;

namespace ReaderStartV3.Classes
{
    public class StatusDataClass
    {
        public string Message { get; }

        public EnumMessageType MessageType { get; }

        public Brush MessageTypeBrush
        {
            get
            {
                // Info, which is the constructor's default, falls to the null arm, as does any
                // type not listed here, so such messages carry no brush.
                return MessageType switch
                {
                    EnumMessageType.Error => GlobalBrushes.StatusViewErrorBrush,
                    EnumMessageType.Warning => GlobalBrushes.StatusViewWarningBrush,
                    EnumMessageType.Going => GlobalBrushes.StatusViewGoingBrush,
                    EnumMessageType.Debug => GlobalBrushes.StatusViewDebugBrush,
                    EnumMessageType.DebugError => GlobalBrushes.StatusViewDebugErrorBrush,
                    _ => null
                };
            }
        }

        public StatusDataClass(string message, EnumMessageType messageType = EnumMessageType.Info)
        {
            Message = message;
            MessageType = messageType;
        }
    }
}
