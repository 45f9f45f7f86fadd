/*
 * Reads identity metadata from a given assembly for display. Title, product, trademark and company
 * come from assembly-level attributes, while the full name and version come from the assembly
 * itself. Each attribute getter returns an empty string when its attribute is absent.
 */
using System;
using System.Reflection;

namespace SYLELIN.Utility
{
    public static class AssemblyHelper
    {
        public static string GetAssemblyTitle(Assembly assembly)
        {
            var result = string.Empty;
            // IsDefined is checked first so that the cast and the property read below only run
            // when the attribute exists, since GetCustomAttribute returns null for a missing
            // attribute.
            if (Attribute.IsDefined(assembly, typeof(AssemblyTitleAttribute)))
            {
                result = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute))).Title;
            }
            return result;
        }

        public static string GetAssemblyFullName(Assembly assembly)
        {
            var result = "";
            // A null assembly gives an empty string here, whereas the attribute getters hand the
            // assembly straight to Attribute.IsDefined.
            if (assembly != null)
            {
                result = assembly.FullName;
            }
            return result;
        }
        public static string GetProductName(Assembly assembly)
        {
            var result = string.Empty;
            if (Attribute.IsDefined(assembly, typeof(AssemblyProductAttribute)))
            {
                result = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
            }
            return result;
        }
        public static string GetTradeMark(Assembly assembly)
        {
            var result = "";
            if (Attribute.IsDefined(assembly, typeof(AssemblyTrademarkAttribute)))
            {
                result = ((AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTrademarkAttribute))).Trademark;
            }
            return result;
        }

        public static string GetAssemblyVersion(Assembly assembly)
        {
            // There is no fallback here: the version comes from the assembly name rather than an
            // attribute and is returned in its dotted numeric form.
            return assembly.GetName().Version.ToString();
        }

        public static string GetAssemblyCompany(Assembly assembly)
        {
            var result = "";
            if (Attribute.IsDefined(assembly, typeof(AssemblyCompanyAttribute)))
            {
                result = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute))).Company;
            }
            return result;
        }
    }
}
