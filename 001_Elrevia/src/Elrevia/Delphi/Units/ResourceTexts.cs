/*
 * Maps the DBConsts resource keys to their English message texts, inside a partial of a class
 * named System; that is why framework namespaces are written with global:: here. Every key is the
 * K prefix followed by the resource name, the same form as the literal key the filter encoder
 * passes to TDataSet.Res. Texts use Delphi format placeholders, %s for text and %g for floating
 * values, filled in argument order.
 */
namespace Elrevia.Delphi.Units
{
    using global::System.Collections.Generic;

    public static partial class System
    {
        /// <summary>
        /// Keys are compared exactly, case included, by the default string comparer, so a caller
        /// must spell both the unit prefix and the resource name the same way. The collection
        /// initializer calls Add, so listing a key twice makes the type's static initialization
        /// throw. Argument order differs between entries: SBcdFieldRangeError expects the value,
        /// the field name, the maximum and then the minimum, while SFieldRangeError expects the
        /// value, the field name, the minimum and then the maximum.
        /// </summary>
        private const string K = "Elrevia.Vcl.DBConsts:";

        /// <summary>The texts of the DBConsts resource keys, with the format arguments in the order the callers pass them.</summary>
        private static readonly Dictionary<string, string> ResourceTexts = new Dictionary<string, string>
        {
            { K + "SBcdFieldRangeError", "%s is not a valid value for field '%s': it must be at most %s and at least %s" },
            { K + "SBcdOverflow", "BCD overflow" },
            { K + "SInvalidBcdValue", "'%s' is not a valid BCD value" },
            { K + "SCircularDataLink", "Circular data links are not allowed" },
            { K + "SDataSetMissing", "Field '%s' is not part of a dataset" },
            { K + "SExprBadScope", "An operation cannot mix aggregate values with record values" },
            { K + "SExprEmptyInList", "An IN list needs at least one value" },
            { K + "SExprExpected", "An expression was expected, but %s was found" },
            { K + "SExprIncorrect", "The filter expression is not formed correctly" },
            { K + "SExprNoAggFilter", "A filter expression cannot hold aggregates" },
            { K + "SExprNoArith", "Arithmetic is not supported in filter expressions" },
            { K + "SExprNoLParen", "'(' was expected, but %s was found" },
            { K + "SExprNoRParen", "')' was expected, but %s was found" },
            { K + "SExprNoRParenOrComma", "')' or ',' was expected, but %s was found" },
            { K + "SExprNotAgg", "The expression is not an aggregate" },
            { K + "SExprNothing", "nothing" },
            { K + "SExprTermination", "The filter expression ends in the wrong place" },
            { K + "SExprTypeMis", "Type mismatch in expression" },
            { K + "SExprInvalidChar", "The filter expression holds an invalid character: '%s'" },
            { K + "SExprStringError", "A string constant in the filter expression is not closed" },
            { K + "SExprNameError", "A field name in the filter expression is not closed" },
            { K + "SExprBadField", "Field '%s' cannot be used in a filter expression" },
            { K + "SFieldAccessError", "Field '%s' cannot be read or written as %s" },
            { K + "SFieldRangeError", "%g is not a valid value for field '%s': the range is %g to %g" },
            { K + "SFieldValueError", "The value given to field '%s' is not valid" },
            { K + "SInvalidFieldSize", "The field size is not valid" },
            { K + "SInvalidVarByteArray", "The byte array is too long for field '%s'" },
            { K + "SInvalidVersion", "The parameters cannot be read: unknown stream version" },
            { K + "SLookupInfoError", "The lookup information of field '%s' is incomplete" },
            { K + "SParameterNotFound", "Parameter '%s' was not found" },
            { K + "STextTrue", "True" },
            { K + "STextFalse", "False" },
            { K + "SInvalidIntegerValue", "'%s' is not a valid integer value for field '%s'" },
            { K + "SFieldRequired", "Field '%s' needs a value" },
            { K + "SFieldNotFound", "Field '%s' was not found" },
            { K + "SDuplicateFieldName", "The field name '%s' is already in use" },
            { K + "SFieldNameMissing", "The field has no name" },
            { K + "SFieldReadOnly", "Field '%s' cannot be modified" },
            { K + "SDataSetOpen", "This cannot be done on an open dataset" },
            { K + "SDataSetClosed", "This cannot be done on a closed dataset" },
            { K + "SNotEditing", "The dataset is not being edited or inserted into" },
            { K + "SDataSetReadOnly", "A read-only dataset cannot be modified" },
            { K + "SInvalidSqlTimeStamp", "The SQL date/time value is not valid" },
            { K + "SCouldNotParseTimeStamp", "'%s' could not be read as an SQL date/time value" },
        };
    }
}
