/*
 * Models Delphi class references over .NET types and forwards the TObject and TPersistent methods
 * of generated classes to reflection. ObjectClass.Of maps a runtime type to its class reference by
 * searching the type, then its ancestors, for a nested ObjectClass subclass that names it, and
 * caches the answer per type. TObjectHelper then reads names, ancestry, methods and fields from
 * the reference's InstanceType. TPersistentHelper.Assign hands the copy to the source's AssignTo
 * and raises EConvertError when no source can do it.
 */
namespace Elrevia.Delphi
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using Elrevia.Vcl;

    /// <summary>
    /// A Delphi class reference (metaclass). Every class of the runtime has a nested subclass of this
    /// that names its instance type and its parent's class reference.
    /// </summary>
    public class ObjectClass
    {
        protected internal RuntimeTypeHandle FInstanceTypeHandle;
        protected internal ObjectClass FClassParent;

        /// <summary>
        /// Activator picks a constructor of the instance type that accepts one Component argument,
        /// and throws MissingMethodException when there is none.
        /// </summary>
        public virtual object CreateInstance(Component AOwner)
        {
            return Activator.CreateInstance(Type.GetTypeFromHandle(FInstanceTypeHandle), AOwner);
        }

        /// <summary>
        /// A default handle, one no metaclass constructor has set, yields null instead of a lookup.
        /// </summary>
        internal Type InstanceType => FInstanceTypeHandle.Value == IntPtr.Zero ? null : Type.GetTypeFromHandle(FInstanceTypeHandle);

        /// <summary>
        /// Keyed by the queried type, so a descendant without its own metaclass gets an entry that
        /// holds its ancestor's reference.
        /// </summary>
        private static readonly Dictionary<Type, ObjectClass> Cache = new Dictionary<Type, ObjectClass>();

        /// <summary>
        /// The class reference of a type: the nested metaclass the nearest class in its ancestry
        /// declares (its static instance when one is set), or a plain reference for the type itself.
        /// </summary>
        internal static ObjectClass Of(Type type)
        {
            // The lock covers only the lookup and the store, not the search, so two threads may
            // build an entry for the same type and the later store wins.
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out ObjectClass cached))
                    return cached;
            }
            ObjectClass result = null;
            for (Type t = type; t != null && result == null; t = t.BaseType)
            {
                foreach (Type nested in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!typeof(ObjectClass).IsAssignableFrom(nested) || nested.IsAbstract || nested.ContainsGenericParameters)
                        continue;
                    // Runs the nested class's static initializers so that a static Instance field
                    // is already set when it is read below.
                    RuntimeHelpers.RunClassConstructor(nested.TypeHandle);
                    foreach (FieldInfo f in nested.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(ObjectClass).IsAssignableFrom(f.FieldType) && f.GetValue(null) is ObjectClass inst && inst.InstanceType == t)
                            result = inst;
                    // A fresh metaclass is built from the parameterless constructor only when no
                    // static field named this type, and it is kept only if it names the same type.
                    if (result == null && nested.GetConstructor(Type.EmptyTypes) != null)
                    {
                        ObjectClass made = (ObjectClass)Activator.CreateInstance(nested);
                        if (made.InstanceType == t)
                            result = made;
                    }
                    if (result != null)
                        break;
                }
            }
            // Fallback: a plain reference for the type itself, with its parent resolved
            // recursively through the base types; System.Object ends the chain with a null parent.
            if (result == null)
                result = new ObjectClass { FInstanceTypeHandle = type.TypeHandle, FClassParent = type.BaseType == null ? null : Of(type.BaseType) };
            lock (Cache)
                Cache[type] = result;
            return result;
        }
    }

    /// <summary>The TObject methods every generated class forwards to.</summary>
    public static class TObjectHelper
    {
        public static void Free(object Self)
        {
            (Self as IDisposable)?.Dispose();
        }

        /// <summary>
        /// When the nearest metaclass is declared by an ancestor, this returns that ancestor's
        /// reference, so ClassName then reports the ancestor's name.
        /// </summary>
        public static ObjectClass ClassType(object Self) => ObjectClass.Of(Self.GetType());

        public static string ClassName(ObjectClass Self) => Self.InstanceType.Name;

        public static bool ClassNameIs(ObjectClass Self, string Name) => string.Equals(ClassName(Self), Name, StringComparison.OrdinalIgnoreCase);

        public static ObjectClass ClassParent(ObjectClass Self) => Self.FClassParent;

        public static Type ClassInfo(ObjectClass Self) => Self.InstanceType;

        /// <summary>
        /// Also true for the class itself, since IsAssignableFrom holds for equal types; a null
        /// AClass gives false.
        /// </summary>
        public static bool InheritsFrom(ObjectClass Self, ObjectClass AClass) => AClass != null && AClass.InstanceType.IsAssignableFrom(Self.InstanceType);

        /// <summary>
        /// Matching ignores case; several overloads with the name make GetMethod throw
        /// AmbiguousMatchException, and no match gives null.
        /// </summary>
        public static MemberInfo MethodAddress(ObjectClass Self, string AName) =>
            Self.InstanceType.GetMethod(AName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);

        public static string MethodName(ObjectClass Self, MemberInfo ACode) => ACode?.Name ?? "";

        /// <summary>
        /// Returns the field's current value, not a location; an unknown name gives null.
        /// </summary>
        public static object FieldAddress(object Self, string AName) =>
            Self.GetType().GetField(AName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase)?.GetValue(Self);

        /// <summary>No class of this runtime declares message handlers, so a message is left unhandled.</summary>
        public static void Dispatch(object Self, ref object Message) { }
    }

    /// <summary>The TPersistent methods: Assign asks the source to assign itself to the target.</summary>
    public static class TPersistentHelper
    {
        public static void Assign(object Self, MarshalByRefObject Source)
        {
            // Self must be a MarshalByRefObject for the cast to succeed; a source without
            // IPersistentObject, null included, raises EConvertError.
            if (Source is IPersistentObject p)
                p.AssignTo((MarshalByRefObject)Self);
            else
                AssignError(Source, Self);
        }

        public static void AssignTo(object Self, MarshalByRefObject Dest) => AssignError(Self, Dest);

        public static IDesignerNotify GetRootDesigner(object Self) => null;

        private static void AssignError(object Source, object Dest)
        {
            string name = Source == null ? "nil" : Source.GetType().Name;
            throw new EConvertError(string.Format("Cannot assign a {0} to a {1}", name, Dest.GetType().Name));
        }
    }
}
