namespace jalridex.mdcs.common;

public static class EnumParser
{
    /// <summary>
    /// Try to parse a enum value by name
    /// </summary>
    /// <param name="enumValue">the name of the enum value</param>
    /// <param name="parsedEnum">the parsed enum value</param>
    /// <typeparam name="T">enum type</typeparam>
    /// <returns>bool where true means the input it's a valid value for the T enum and false otherwise</returns>
    public static bool TryParse<T>(string enumValue, out T parsedEnum) where T : struct, IConvertible
    {
        parsedEnum = default;
        // Returns false for any type that is not an enum.
        if (!IsEnum(out parsedEnum, out var enumType)) return false;
        // Name matching ignores case; the IsDefined check also turns down numeric strings such as
        // "99" that Enum.TryParse accepts but that match no member.
        return Enum.TryParse(enumValue, true, out T possibleValue) &&
               IsDefined(ref parsedEnum, enumType, possibleValue);
    }

    public static bool TryParse<T>(int enumValue, out T parsedEnum) where T : struct, IConvertible
    {
        parsedEnum = default;
        if (!IsEnum(out parsedEnum, out var enumType)) return false;
        // Boxing the int and unboxing it as T needs T's underlying type to be int; any other type
        // throws InvalidCastException.
        var possibleValue = (T)(object)enumValue;
        return IsDefined(ref parsedEnum, enumType, possibleValue);
    }

    /// <summary>
    /// Maps between enums by numeric value, e.g. a T2 member with value 3 becomes the T1 member
    /// with value 3; if T1 has no such value this throws.
    /// </summary>
    public static T1 Convert<T1, T2>(T2 enumValue) where T1 : struct, IConvertible where T2 : struct, IConvertible
    {
        if (TryParse((int)(object)enumValue, out T1 parsedEnum))
        {
            return parsedEnum;
        }

        throw new ArgumentOutOfRangeException(nameof(enumValue), enumValue,
            $"Out of range value for {nameof(enumValue)} from enum type {typeof(T2)}");
    }
    

    private static bool IsEnum<T>(out T parsedEnum, out Type enumType) where T : struct, IConvertible
    {
        parsedEnum = default;
        enumType = typeof(T);

        return enumType.IsEnum;
    }

    private static bool IsDefined<T>(ref T parsedEnum, Type enumType, T possibleValue)
        where T : struct, IConvertible
    {
        if (!Enum.IsDefined(enumType, possibleValue))
        {
            return false;
        }

        parsedEnum = possibleValue;
        return true;
    }
}
