/*
 * Declares an empty public class with no members, which OEMSettings uses as its base type.
 */
using System.Xml.Serialization;

namespace ReaderStartV3.Classes
{
    public class OEMClass
    {
    }
}
