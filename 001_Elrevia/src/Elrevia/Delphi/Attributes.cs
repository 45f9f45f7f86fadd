namespace Elrevia.Delphi
{
    using global::System;

    // Markers the Delphi compiler puts on the generated code; they carry the Pascal names and kinds
    // of the declarations and have no behaviour of their own.
    public enum TMethodKind : uint { Static = 0, Constructor = 1, Destructor = 2, Instance = 3, Class = 4 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TUnitNameAttribute : Attribute { public TUnitNameAttribute(string UnitName) { this.UnitName = UnitName; } public readonly string UnitName; }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TMethodAttribute : Attribute
    {
        public TMethodAttribute(uint Kind) { this.Kind = (TMethodKind)Kind; }
        public TMethodAttribute(TMethodKind Kind) { this.Kind = Kind; }
        public readonly TMethodKind Kind;
    }

    [AttributeUsage(AttributeTargets.All)] public sealed class TAliasTypeAttribute : Attribute { public TAliasTypeAttribute(Type T) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class TAliasAttribute : Attribute { public TAliasAttribute(Type T) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class TSetElementTypeAttribute : Attribute { public TSetElementTypeAttribute(Type T) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class TSubrangeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class TUInt32SubrangeAttribute : Attribute { public TUInt32SubrangeAttribute(uint Low, uint High, Type T) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class TComponentNameAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class TIdentifierAttribute : Attribute { public TIdentifierAttribute(string Name) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class TResourceKeyStringAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class ExtendedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class TEditMaskAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class IInterfaceAttribute : Attribute { }

    /// <summary>Base of the marker classes that tag a type alias (e.g. a set of AnsiChar held in a byte array).</summary>
    public class TUniqueTypeModifier { }
    /// <summary>The one-byte character type named by set markers.</summary>
    public sealed class AnsiChar { }
}

namespace Elrevia.Vcl
{
    /// <summary>Marks a parameter, property or result as a Delphi Variant (held as object).</summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.All)]
    public sealed class VariantAttribute : global::System.Attribute { }
}
