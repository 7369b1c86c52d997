using System;
using System.Linq;

/// <summary>
/// An extension class for adding helper methods to enum definitions.
/// </summary>
public static class EnumExtension
{
    /// <summary>
    /// Method to get string value from an enum field which is decorated with <see cref="StringValue"/> attributte
    /// </summary>
    /// <param name="value">Enum which implements <see cref="StringValue"/> attribute</param>
    /// <returns>Value of the string attribute</returns>
    public static string GetStringValue(this Enum value)
    {
        // Get the type
        Type type = value.GetType();

        // Get fieldinfo for this type
        System.Reflection.FieldInfo fieldInfo = type.GetField(value.ToString());

        // Get the stringvalue attributes
        StringValue[] attribs = fieldInfo.GetCustomAttributes(typeof (StringValue), false) as StringValue[];

        // Return the first if there was a match.
        return attribs != null && attribs.Length > 0 ? attribs[0].Value : null;
    }

    /// <summary>
    /// Method to get generic value from an enum field which is decorated with <see cref="ObjectValue"/> attributte
    /// </summary>
    /// <param name="value">Enum which implements <see cref="ObjectValue"/> attribute</param>
    /// <returns>Value of the object attribute</returns>
    public static T GetObjectValue<T>(this Enum value)
    {
        // Get the type
        Type type = value.GetType();

        // Get fieldinfo for this type
        System.Reflection.FieldInfo fieldInfo = type.GetField(value.ToString());

        // Get the objectvalue attributes
        ObjectValue[] attribs = fieldInfo.GetCustomAttributes(typeof (ObjectValue), false) as ObjectValue[];

        // Return the first if there was a match.
        return attribs != null && attribs.Length > 0 ? (T) attribs.First().Value : default(T);
    }

    /// <summary>
    /// Helper method to check if an enum variable has the given flag which is also coming from the same enum type
    /// </summary>
    /// <param name="variable">Target variable</param>
    /// <param name="value">Flag to check</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException">Flag is not from the same type as variable</exception>
    public static bool HasFlag(this Enum variable, Enum value)
    {
        // check if from the same type.
        if (variable.GetType() != value.GetType())
        {
            // Mixed enum types are rejected because the bitwise test below would compare unrelated
            // flags.
            throw
                new System.ArgumentException("The checked flag is not from the same type as the checked variable.");
        }

        // ToUInt64 throws on negative values of signed enums, so this test works only for
        // non-negative flags. A zero flag always returns true.
        ulong flagBits = Convert.ToUInt64(value);
        ulong variableBits = Convert.ToUInt64(variable);

        return (variableBits & flagBits) == flagBits;
    }

    /// <summary>
    /// Helper method to check if the any of the given values are matched with given variable 
    /// </summary>
    /// <param name="variable">Base variable</param>
    /// <param name="values">Values to match</param>
    /// <returns></returns>
    public static bool EqualsAnyOf<T>(this T variable, params T[] values)
    {
        // For value types this check is always false, so only null references are screened.
        if (variable == null)
        {
            return false;
        }

        // A null entry in values throws here, and an empty array gives false.
        return values.Any(x => x.Equals(variable));
    }

    /// <summary>
    /// Attribute class for representing an string text for an enum value
    /// </summary>
    public class StringValue : System.Attribute
    {
        private readonly string _value;

        /// <summary>
        /// Creates a new string attribute instance
        /// </summary>
        /// <param name="value">String value</param>
        public StringValue(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Attribute class for representing an object value for an enum value
    /// </summary>
    public class ObjectValue : System.Attribute
    {
        private readonly object _value;

        /// <summary>
        /// Creates a new object attribute instance
        /// </summary>
        /// <param name="value">Object value</param>
        public ObjectValue(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public object Value
        {
            get { return _value; }
        }
    }
}
