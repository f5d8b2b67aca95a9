using System;

/// <summary>
/// An Enumeration Helper class.
/// </summary>
public static class EnumerationHelper
{
    /// <summary>
    /// Returns the count of the total number of enumerations in enumration type.
    /// </summary>
    /// <typeparam name="TEnumerationType"></typeparam>
    /// <returns></returns>
    public static int Count<TEnumerationType>() where TEnumerationType : struct, IConvertible
    {
        // Counts declared names, so enum members that share a value are each counted.
        return Enum.GetNames(typeof(TEnumerationType)).Length;
    }
}
