/*
 * Offers two fixed revision choices for binding to lists, each pairing an enum value with a
 * display label from the resources. The constructor is private, so TAM2Revisions holds every
 * instance, and equality and hashing use Value alone.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
  internal class TAM2RevisionClass : PropertyChangedBase
  {
    internal enum TAM2RevisionEnum
    {
      Revision0,
      Revision1
    }

    public static TAM2RevisionClass TAM2Revision0 { get; } = new TAM2RevisionClass(TAM2RevisionEnum.Revision0);
    public static TAM2RevisionClass TAM2Revision1 { get; } = new TAM2RevisionClass(TAM2RevisionEnum.Revision1);

    public static List<TAM2RevisionClass> TAM2Revisions { get; } = new List<TAM2RevisionClass>()
    {
      TAM2Revision0,
      TAM2Revision1
    };

    public string Key { get; }
    public TAM2RevisionEnum Value { get; }

    private TAM2RevisionClass(TAM2RevisionEnum tam2Revision)
    {
      // ResourceManager.GetString returns null for a missing name, so the label falls back to the
      // enum name, e.g. "Revision1".
      Key = Resources.ResourceManager.GetString(tam2Revision.ToString(), Resources.Culture) ??
            $"{tam2Revision}";
      Value = tam2Revision;
    }

    protected bool Equals(TAM2RevisionClass other)
    {
      return Value == other.Value;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj.GetType() == GetType() && Equals((TAM2RevisionClass)obj);
    }

    public override int GetHashCode()
    {
      return (int)Value;
    }

    public static bool operator ==(TAM2RevisionClass left, TAM2RevisionClass right)
    {
      // Calls the static object.Equals, which handles null on either side before it reaches the
      // Equals override.
      return Equals(left, right);
    }

    public static bool operator !=(TAM2RevisionClass left, TAM2RevisionClass right)
    {
      return !Equals(left, right);
    }
  }
}
