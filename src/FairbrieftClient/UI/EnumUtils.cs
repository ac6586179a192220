/*
 * Turns enum values into display strings, using each member's Description attribute text when
 * present and its name otherwise; the two generic helpers run every declared value of a type
 * through that lookup, one of them dropping chosen values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FairbrieftClient.UI
{
    public class EnumUtils
    {
        public static string GetEnumDescription(Enum value)
        {
            var attribute = (DescriptionAttribute[])value
                .GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Falls back to the member name, so an undescribed member shows as its identifier.
            return attribute != null && attribute.Length > 0 ? attribute[0].Description : value.ToString();
        }

        public static List<string> GetEnumerableOf<T>()
        {
            var result = new List<string>();

            foreach (T op in Enum.GetValues(typeof(T)))
            {
                result.Add(GetEnumDescription(op as Enum));
            }
            return result;
        }

        public static List<string> GetEnumerableOfExcept<T>(params T[] Skip)
        {
            var result = new List<string>();

            foreach (T op in Enum.GetValues(typeof(T)))
            {
                // Values passed in Skip are left out; the rest keep the order Enum.GetValues
                // returns.
                if (!Skip.Contains(op)) result.Add(GetEnumDescription(op as Enum));
            }
            return result;
        }
    }
}
