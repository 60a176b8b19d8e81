/*
 * Turns a raw action byte array into display values: a command name from its first two bytes, a
 * copy of the bytes and their spaced uppercase hex text, or only a message when fewer than two
 * bytes arrive.
 */
using System.Linq;
using Caliburn.Micro;
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
    public class ActionListActionClass : PropertyChangedBase
    {
        public string Command { get; }

        public byte[] CommandData { get; }

        public string CommandDataAsString { get; }

        public string Description { get; }

        public ActionListActionClass(byte[] action)
            : this(null, action)
        {
        }

        public ActionListActionClass(string description, byte[] action)
        {
            if (action.Length > 1)
            {
                Description = description;
                // Low byte first: bytes 34 12 (hex) give 0x1234, and a value with no tCommandId
                // member leaves Command null.
                Command = System.Enum.GetName(typeof(tCommandId), action[0] | (action[1] << 8))?.Replace("CMD_", null);
                CommandData = new byte[action.Length];
                System.Array.Copy(action, CommandData, action.Length);
                CommandDataAsString = string.Join(" ", action.Select(c => c.ToString("X2")));
            }
            else
            {
                CommandDataAsString = "No valid action";
            }
        }
    }
}
