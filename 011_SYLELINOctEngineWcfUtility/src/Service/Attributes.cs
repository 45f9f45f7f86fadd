/*
 * Attribute classes that each carry one value of type string, bool or int. They share the
 * IAttribute<R> interface, so one reader can fetch any of them by value type.
 */
using System;

namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
    /// <summary>
    /// An attribute that carries one value, read by ExtensionMethods.GetAttributeValue.
    /// </summary>
    internal interface IAttribute<R>
    {
        R Value { get; }
    }

    /// <summary>
    /// Only fields may carry these; with AllowMultiple left at its default, a field holds at most
    /// one of each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class UnitsAttribute : Attribute, IAttribute<string>
    {
        public UnitsAttribute(string value) { Value = value; }
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class RequireNumericAttribute : Attribute, IAttribute<bool>
    {
        public RequireNumericAttribute(bool value) { Value = value; }
        public bool Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class DecimalPlacesAttribute : Attribute, IAttribute<int>
    {
        public DecimalPlacesAttribute(int value) { Value = value; }
        public int Value { get; private set; }
    }
}
