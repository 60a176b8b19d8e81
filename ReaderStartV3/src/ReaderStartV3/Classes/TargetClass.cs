/*
 * Pairs each of four target enum values with a display label from the resources and exposes the
 * four shared instances in Targets. Equality and hashing use Value alone, so Key never affects
 * comparisons.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
  public class TargetClass
  {
    public enum EnumTarget
    {
      TargetA,
      TargetB,
      TargetDualSpecificA,
      TargetDualSpecificB,
    }

    public static TargetClass TargetA { get; } = new TargetClass(EnumTarget.TargetA);
    public static TargetClass TargetB { get; } = new TargetClass(EnumTarget.TargetB);
    public static TargetClass TargetDualSpecificA { get; } = new TargetClass(EnumTarget.TargetDualSpecificA);
    public static TargetClass TargetDualSpecificB { get; } = new TargetClass(EnumTarget.TargetDualSpecificB);

    public static List<TargetClass> Targets { get; } = new List<TargetClass>()
    {
      TargetA,
      TargetB,
      TargetDualSpecificA,
      TargetDualSpecificB
    };

    public string Key { get; }
    public EnumTarget Value { get; }

    private TargetClass(EnumTarget value)
    {
      // Has no fallback, so a missing resource name leaves Key null.
      Key = Resources.ResourceManager.GetString(value.ToString(), Resources.Culture);
      Value = value;
    }

    /// <summary>
    /// Unlike the private constructor this one is public, so callers can build an instance with any
    /// label. Such an instance still equals the shared one with the same Value: new
    /// TargetClass(EnumTarget.TargetB, "B") == TargetB is true.
    /// </summary>
    public TargetClass(EnumTarget value, string key)
    {
      Key = key;
      Value = value;
    }

    private bool Equals(TargetClass other)
    {
      return Value == other.Value;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj.GetType() == GetType() && Equals((TargetClass)obj);
    }

    public override int GetHashCode()
    {
      // Returns the enum value, 0 through 3 for the four members, as the hash, which is consistent
      // with Equals comparing Value only.
      return (int)Value;
    }

    public static bool operator ==(TargetClass left, TargetClass right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(TargetClass left, TargetClass right)
    {
      return !Equals(left, right);
    }
  }
}
