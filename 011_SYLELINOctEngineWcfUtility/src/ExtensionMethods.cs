/*
 * Gathers small stateless helpers used across the utility: string slicing by position or
 * separator, reflection lookups of properties and enum-member attributes, WPF binding setup,
 * number formatting, collection copying, stream reading and serialized-size measurement. The enum
 * attribute readers all go through one generic GetAttributeValue, and IsRequireNumeric builds on
 * them to decide whether an AggregateCode applies only to numeric fields. The Left, LeftOfFirst
 * and RightOfFirst string helpers are what Helpers uses to parse command-line switches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using SYLELIN.OctEngine.Wcf.Utility.Service;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    internal static class ExtensionMethods
    {
        #region Stopwatch extensions

        /// <summary>
        /// Stopping, then resetting, then starting again sets the elapsed time back to zero and
        /// keeps the stopwatch running, whatever state it was in before.
        /// </summary>
        internal static void Restart(this Stopwatch stopwatch)
        {
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
        }

        #endregion

        #region T

        /// <summary>
        /// Only double and int count as numeric here; float, long, decimal and the other numeric
        /// types return false.
        /// </summary>
        internal static bool IsTypeNumeric(this Type type)
        {
            if (type == typeof(double) || type == typeof(int)) return true;
            return false;
        }

        /// <summary>
        /// Reads the RequireNumericAttribute flag from the enum member; a code without that
        /// attribute is treated as usable for non-numeric fields.
        /// </summary>
        internal static bool IsRequireNumeric(this AggregateCode aggregateCode)
        {
            return GetRequireNumericAttribute(aggregateCode);
        }

        #endregion

        #region String Extensions - Methods

        /// <summary>
        /// A length longer than the string returns the whole string, and a negative length returns
        /// an empty string; for example, Right("abcdef", 2) gives "ef".
        /// </summary>
        internal static string Right(this string value, int length)
        {
            if (value.Length < length) return value;
            if (length < 0) return "";
            return value.Substring(value.Length - length);
        }

        /// <summary>
        /// Same bounds rules as Right, taken from the start: Left("abcdef", 2) gives "ab",
        /// Left("ab", 5) gives "ab".
        /// </summary>
        internal static string Left(this string value, int length)
        {
            if (value.Length < length) return value;
            if (length < 0) return "";
            return value.Substring(0, length);
        }

        /// <summary>
        /// Joins a directory and a file name with exactly one backslash; for example, " C:/logs "
        /// and "a.txt" become "C:\logs\a.txt".
        /// </summary>
        internal static string BuildPath(this string directory, string fileName)
        {
            string result = directory.Trim();

            // Forward slashes become backslashes before the trailing-separator check, so a path
            // ending in "/" does not get a second separator.
            result = result.Replace("/", @"\");

            // An empty or all-blank directory yields "\" plus the file name, because Right of an
            // empty string returns the empty string.
            if (Right(result, 1) != @"\") result += @"\";
            return result + fileName;
        }

        /// <summary>
        /// Splits on the first character of the separator only and returns the text after the last
        /// occurrence; with no occurrence the whole text comes back.
        /// </summary>
        internal static string RightOfLast(this string text, string character)
        {
            string[] split = text.Split(character[0]);
            if (split.Count() == 0) return "";
            return split[split.Length - 1];
        }

        internal static string RightOfFirst(this string text, string character)
        {
            int position = text.IndexOf(character, StringComparison.Ordinal);
            if (position < 0) return "";
            // Skips exactly one character past the match, so a multi-character separator leaves
            // its remaining characters in the result; "key:value" with ":" gives "value", and a
            // separator at the very end gives "".
            position += 1;
            if (position >= text.Length) return "";
            return text.Substring(position, text.Length - position);
        }

        /// <summary>
        /// Splits on the first character of the separator and returns the part before its first
        /// occurrence, or the whole text when it does not occur.
        /// </summary>
        internal static string LeftOfFirst(this string text, string character)
        {
            string[] split = text.Split(character[0]);
            if (split.Count() == 0) return "";
            return split[0];
        }

        /// <summary>
        /// Returns the text before the last occurrence of the separator, or the whole text when the
        /// separator never occurs; "a.b.c" with "." gives "a.b".
        /// </summary>
        internal static string LeftOfLast(this string text, string character)
        {
            int prior = -1;
            int position = text.IndexOf(character, StringComparison.Ordinal);
            if (position < 0) return text;
            // Walks forward one match at a time, keeping the start of the last match found in
            // prior.
            while (position >= 0)
            {
                prior = position;
                position = text.IndexOf(character, prior + 1, StringComparison.Ordinal);
            }
            return text.Substring(0, prior);
        }

        #endregion

        #region Object

        /// <summary>
        /// Looks for a public property by reflection first; when none exists, falls back to the
        /// properties an ICustomTypeDescriptor exposes, and returns null when neither has the name.
        /// </summary>
        internal static object Property(this object obj, string propertyName)
        {
            PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName);
            if (propertyInfo == null)
            {
                if (obj is ICustomTypeDescriptor)
                {
                    ICustomTypeDescriptor typeDescriptor = (ICustomTypeDescriptor) obj;
                    PropertyDescriptorCollection propertyDescriptors = typeDescriptor.GetProperties();
                    foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
                    {
                        if (propertyDescriptor.Name == propertyName)
                        {
                            return propertyDescriptor.GetValue(obj);
                        }
                    }
                }
                return null;
            }

            return propertyInfo.GetValue(obj, null);
        }

        /// <summary>
        /// Unlike Property, this has no type-descriptor fallback, and it substitutes the default
        /// both when the property is missing and when its value is null.
        /// </summary>
        internal static object GetProperty(this object obj, string propertyName, object defaultResult)
        {
            PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName);
            if (propertyInfo == null) return defaultResult;
            object result = propertyInfo.GetValue(obj, null);
            if (result == null) return defaultResult;
            return result;
        }

        #endregion

        #region DependencyObject Extensions - Methods

        internal static Binding BindToTarget(this DependencyObject source, string path, DependencyObject target,
            DependencyProperty targetProperty, BindingMode bindingMode)
        {
            return BindToTarget(source, path, target, targetProperty, null, bindingMode);
        }

        internal static Binding BindToTarget(this DependencyObject source, string path, DependencyObject target,
            DependencyProperty targetProperty)
        {
            return BindToTarget(source, path, target, targetProperty, null, BindingMode.OneWay);
        }

        internal static Binding BindToTarget(this DependencyObject source, string path, DependencyObject target,
            DependencyProperty targetProperty, IValueConverter valueConverter)
        {
            return BindToTarget(source, path, target, targetProperty, valueConverter, BindingMode.OneWay);
        }

        /// <summary>
        /// The other overloads forward here, defaulting to OneWay mode and no converter; the source
        /// object itself becomes the binding source and path names one of its properties.
        /// </summary>
        internal static Binding BindToTarget(this DependencyObject source, string path, DependencyObject target,
            DependencyProperty targetProperty, IValueConverter valueConverter, BindingMode bindingMode)
        {
            Binding binding = new Binding(path) {Source = source, Mode = bindingMode};
            if (valueConverter != null) binding.Converter = valueConverter;
            BindingExpressionBase bindingBase = BindingOperations.SetBinding(target, targetProperty, binding);
            // A binding that reports an error right after being set is turned into a
            // MemberAccessException naming the target property and source path, so binding
            // mistakes fail at setup rather than silently.
            if (bindingBase.HasError)
            {
                throw new MemberAccessException(source + "' data binding failed.  The target '" + targetProperty.Name + "' property value could not be bound to the source '" +
                                                path + "' property.");
            }
            return binding;
        }

        #endregion

        #region Enumeration Attributes - Helper Methods

        // Return the attribute value for the corresponding attribute, E = enumeration, T = attribute, R = enumeration value type
        internal static R GetAttributeValue<E, T, R>(this E enumeration)
        {
            // Forwards with default(R) as the fallback, e.g. null for string, false for bool, 0
            // for int.
            return GetAttributeValue<E, T, R>(enumeration, default(R));
        }

        // Return the attribute value for the corresponding attribute, E = enumeration, T = attribute, R = enumeration value type
        internal static R GetAttributeValue<E, T, R>(this object enumeration, R defaultResult)
        {
            R result = defaultResult; // Default return type
            if (enumeration != null)
            {
                // The enum member is found by its ToString name, so a value that is not a single
                // named member (such as a combination of flags) finds no field and yields the
                // default.
                FieldInfo fieldInfo = enumeration.GetType().GetField(enumeration.ToString());
                if (fieldInfo != null)
                {
                    // Only attributes declared directly on the member are read, and only the first
                    // matching one is used.
                    T[] attribs = fieldInfo.GetCustomAttributes(typeof(T), false) as T[];
                    if (attribs != null && attribs.Length > 0)
                    {
                        // The attribute must implement IAttribute<R> to supply a value; an
                        // attribute of type T that does not is ignored and the default is kept.
                        IAttribute<R> attributeValue = attribs[0] as IAttribute<R>;
                        // If we have an attribute value of the return type return it, else return a default return type
                        if (attributeValue != null) result = attributeValue.Value;
                    }
                }
            }
            return result;
        }

        internal static string GetDescriptionAttribute<T>(this T enumeration)
        {
            return GetAttributeValue<T, DescriptionAttribute, string>(enumeration, "");
        }

        internal static string GetUnitsAttribute<T>(this T enumeration)
        {
            return GetAttributeValue<T, UnitsAttribute, string>(enumeration, "");
        }

        internal static bool GetRequireNumericAttribute<T>(this T enumeration)
        {
            return GetAttributeValue<T, RequireNumericAttribute, bool>(enumeration, false);
        }

        /// <summary>
        /// Returns -1 when the member carries no DecimalPlacesAttribute, which lets callers tell
        /// "not set" apart from zero places.
        /// </summary>
        internal static int GetDecimalPlacesAttribute<T>(this T enumeration)
        {
            return GetAttributeValue<T, DecimalPlacesAttribute, int>(enumeration, -1);
        }

        #endregion

        #region double Extensions - Methods

        internal static string ToFormattedString(this double value, int decimalPlaces)
        {
            // Builds a fixed-decimal format; with decimalPlaces 2 the format is "{0:0.00}", so
            // 3.14159 becomes "3.14" using invariant-culture separators; a negative count throws
            // from the string constructor.
            string format = "{0:0." + new string('0', decimalPlaces) + "}";
            return string.Format(CultureInfo.InvariantCulture, format, value);
        }

        #endregion

        #region IEnumerable Extensions - Method

        /// <summary>
        /// Copies the items eagerly into a new collection, so later changes to the source are not
        /// reflected.
        /// </summary>
        internal static Collection<T> ToCollection<T>(this IEnumerable<T> source)
        {
            Collection<T> result = new Collection<T>();

            foreach (T item in source) result.Add(item);
            return result;
        }

        internal static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            ObservableCollection<T> result = new ObservableCollection<T>();

            foreach (T item in source) result.Add(item);
            return result;
        }

        #endregion

        #region Serialization Extensions - Methods

        /// <summary>
        /// Measures the byte length of a BinaryFormatter serialization; the type must be
        /// serializable by that formatter or Serialize throws.
        /// </summary>
        internal static long SerializedLength(this object toSerialize)
        {
            var mem = new MemoryStream();
            var bf = new BinaryFormatter();
            bf.Serialize(mem, toSerialize);
            // After writing from position zero, the stream position equals the number of bytes
            // written.
            return mem.Position;
        }

        #endregion

        #region Stream Extensions

        /// <summary>
        /// Reads repeatedly until length bytes are in the buffer or the stream reports end of data;
        /// reaching the end early stops quietly, leaving the rest of the buffer untouched, and the
        /// caller is not told how many bytes arrived.
        /// </summary>
        public static void ReadToEnd(this Stream stream, byte[] destinationBuffer, int length)
        {
            int offset = 0;
            while (offset < length)
            {
                int bytesRead = stream.Read(destinationBuffer, offset, length - offset);
                if (bytesRead == 0) break;

                offset = offset + bytesRead;
            }
        }

        /// <summary>
        /// Measures the serialized size as the number of characters in the DataContract XML, using
        /// the static type T rather than the runtime type, and returns -1 when the type cannot be
        /// serialized that way.
        /// </summary>
        internal static long DataContractLengthX<T>(this T obj)
        {
            try
            {
                var builder = new StringBuilder();
                var serializer = new DataContractSerializer(typeof(T));
                using (var writer = XmlWriter.Create(builder))
                    serializer.WriteObject(writer, obj);

                return builder.Length;
            }
            catch (SerializationException)
            {
            }
            catch (InvalidDataContractException)
            {
            }

            return -1; // Thrown an exception - means we cannot serialize
        }

        #endregion
    }
}
