using System;
using UnityEngine.Assertions;

namespace General.Extensions
{
    // *********************************************************************************
    //  * Description      : Extension methods for operations on Enums
    //  * Usage            :    MyEnum fruit = Fruit.Apple | Fruit.Banana;
    //                         fruit.Has(Fruit.Apple); // True
    //  *********************************************************************************
    public static class EnumerationExtensions
    {
        /// <summary>
        /// An enum value widened to 64 bits. Exactly one of Signed or Unsigned is set, chosen by
        /// the enum's underlying type.
        /// </summary>
        private class Value
        {
            public readonly long? Signed;
            public readonly ulong? Unsigned;

            /// <summary>
            /// The type checked is the enum's type. The value is converted to that width whatever
            /// its own type.
            /// </summary>
            public Value(object value, Type type)
            {
                if (type.IsEnum == false)
                {
                    throw new ArgumentException("Value provided is not an enumerated type!");
                }

                var compare = Enum.GetUnderlyingType(type);

                // enum is unsigned
                if (compare == UInt64 || compare == UInt32)
                {
                    // Unsigned values go through UInt64 so values above long.MaxValue fit.
                    Unsigned = Convert.ToUInt64(value);
                }
                // enum is signed
                else
                {
                    // Widening to Int64 keeps negative members negative, so the bitwise tests
                    // below still work on them.
                    Signed = Convert.ToInt64(value);
                }
            }

            private static readonly Type UInt64 = typeof(UInt64);
            private static readonly Type UInt32 = typeof(Int64);
        }

        /// <summary>
        /// True when every bit of check is set in value. A check of zero is always true.
        /// </summary>
        public static bool Has<T>(this Enum value, T check)
        {
            var type = value.GetType();
            var compare = new Value(check, type);

            if (compare.Signed != null)
            {
                return (Convert.ToInt64(value) & compare.Signed.Value) == compare.Signed;
            }

            if (compare.Unsigned != null)
            {
                return (Convert.ToUInt64(value) & compare.Unsigned.Value) == compare.Unsigned;
            }

            // Unreachable, because the Value constructor always sets one of the two fields.
            Assert.IsTrue(false);
            return false;
        }
        
        /// <summary>
        /// Clears the bits of remove. (Apple|Banana).Remove(Banana) gives Apple. T must be the enum
        /// type, or the cast fails.
        /// </summary>
        public static T Remove<T>(this Enum value, T remove)
        {
            var type = value.GetType();
            
            object result = value;
            var compare = new Value(remove, type);

            if (compare.Signed != null)
            {
                result = Convert.ToInt64(value) & ~compare.Signed.Value;
            }
            else if (compare.Unsigned != null)
            {
                result = Convert.ToUInt64(value) & ~compare.Unsigned.Value;
            }

            // Enum.Parse accepts a numeric string, so combinations with no named member still
            // convert back.
            return (T)Enum.Parse(type, result.ToString());
        }
        
        /// <summary>
        /// This method returns true if all bits in value are set.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasFlag(this Enum variable, Enum value)
        {
            // A null variable gives false, while a null value throws. In x.HasFlag(y) syntax the
            // instance Enum.HasFlag wins, so this runs only when called as
            // EnumerationExtensions.HasFlag(x, y).
            if (variable == null)
                return false;

            if (value == null)
                throw new ArgumentNullException("value");

            // Convert.ToUInt64 throws OverflowException for a negative member.
            var num = Convert.ToUInt64(variable);
            var num2 = Convert.ToUInt64(value);
            return (num & num2) == num2;
        }

        /// <summary>
        /// Converts an int to the matching enum value. If no matching enum value is found
        /// returns the default value. If logError is true then an error will be logged if no
        /// match is found.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T ToEnumWithDefault<T>(this int value, T defaultValue, bool logError = true)
        {
            // Enum.IsDefined wants a named member, so a flag combination such as 3 with only 1 and
            // 2 named returns the default. It throws ArgumentException if the enum's underlying
            // type is not int.
            Type enumType = typeof(T);

            if (!enumType.IsEnum)
            {
                throw new ArgumentException(string.Format("{0} is not an enum.", enumType));
            }

            if (!Enum.IsDefined(enumType, value))
            {
                if (logError)
                {
                    UnityEngine.Debug.LogErrorFormat("Undefined enum value {0}, using default {1}", value, defaultValue);
                }

                return defaultValue;
            }
            return (T)Enum.ToObject(enumType, value);
        }
    }
}
