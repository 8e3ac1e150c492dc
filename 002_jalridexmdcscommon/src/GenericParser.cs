using System;

namespace jalridex.mdcs.common
{
    public static class GenericParser
    {
        /// <summary>
        /// Performs a parse of a string into an Enum
        /// Returns default(T) if the parse fails
        /// </summary>
        /// <param name="item">item to parse</param>
        /// <typeparam name="T">Enum to parse to</typeparam>
        /// <returns></returns>
        public static T ParseToEnum<T>(string item) where T : struct, IConvertible
        {
            // TryParse also accepts numeric text such as "42", so IsDefined rejects values that
            // name no member.
            if (Enum.TryParse<T>(item, out var result))
            {
                return Enum.IsDefined(typeof(T), result) ? result : default;
            }

            return default;
        }
    }
}
