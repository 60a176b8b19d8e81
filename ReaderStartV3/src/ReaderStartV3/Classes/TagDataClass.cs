/*
 * Immutable pairing of a memory address with a single 16-bit data value.
 */
namespace ReaderStartV3.Classes
{
  public class TagDataClass
  {
    public uint MemoryAddress { get; }
    public ushort Data { get; }

    public TagDataClass(uint memoryAddress, ushort data)
    {
      MemoryAddress = memoryAddress;
      Data = data;
    }
  }
}
