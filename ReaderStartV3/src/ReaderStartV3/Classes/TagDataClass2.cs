using System;
using System.Linq;
using System.Text;

using Caliburn.Micro;

using static ReaderStartV3.Classes.ConvertToISO17367Class;

namespace ReaderStartV3.Classes
{
  /// <summary>
  /// Holds one memory-bank read from the parent tag, rendered in several text forms.
  /// </summary>
  public class TagDataClass2 : PropertyChangedBase
  {
    public TagClass Metadata { get; }

    // Data as a string of 4 digit hex numbers.
    public string DataAsString { get; }

    // As above, but formatted so each four-digit number is separated by a 'space.'
    public string DataAsFormattedString { get; }

    // Data as UTF8.
    public string DataAsUTF8 { get; }

    // Data with ISO17367 PC conventions applied
    public string DataAsISO17367 { get; }

    // Name of the memory bank
    public string DataMemoryBank { get; }

    public TagDataClass2(TagClass parent, ushort[] data, string memoryBank)
    {
      Metadata = parent;
      // Each word becomes four uppercase hex digits, so 0x1A becomes "001A".
      DataAsString = string.Join(null, data.Select(c => c.ToString("X4")));
      DataAsFormattedString = string.Join(" ", data.Select(c => c.ToString("X4")));
      // Each word contributes its high byte first. Unlike the EPC form, the word order is not
      // reversed.
      DataAsUTF8 = Encoding.UTF8.GetString(data.SelectMany(c => BitConverter.GetBytes(c).Reverse()).ToArray());
      // The words are passed in read order, with no reversal.
      DataAsISO17367 = ConvertToISO17367Class.Convert(data);
      DataMemoryBank = memoryBank;
    }
  }
}
