/*
 * Flag and value enums and an attribute for marking code. The Flags enums combine by bitwise OR,
 * and their composite members are fixed bit sets.
 */
using System;

namespace Jalmetor.NovaScope.View.Properties
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default equals 7, the Access, Assign and fixed-constructor bits together.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithInheritors = 4,
    /// <summary>
    /// WithMembers equals 3, which covers both the type itself and its members.
    /// </summary>
    WithMembers = Itself | Members
  }

  public enum AssertionConditionType
  {
    IS_TRUE = 0,

    IS_FALSE = 1,

    IS_NULL = 2,

    IS_NOT_NULL = 3,
  }

  [Flags]
  public enum CollectionAccessType
  {
    None = 0,

    Read = 1,

    ModifyExistingContent = 2,

    /// <summary>
    /// UpdatedContent equals 6, so it also carries the ModifyExistingContent bit.
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4
  }

  public enum InjectedLanguage
  {
    CSS = 0,

    HTML = 1,

    JAVASCRIPT = 2,

    JSON = 3,

    XML = 4
  }

  /// <summary>
  /// Marks the method that raises PropertyChanged, optionally naming its parameter.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
    /// <summary>
    /// When this constructor is used, ParameterName stays null.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute() { }

    public NotifyPropertyChangedInvocatorAttribute(string parameterName)
    {
      ParameterName = parameterName;
    }

    public string ParameterName { get; }
  }
}
