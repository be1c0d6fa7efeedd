using System;
using System.ComponentModel;
using System.Reflection;

namespace Utility
{
    public static class Helpers
    {
        /// <summary>
        /// The text of an enum value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
