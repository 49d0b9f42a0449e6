using System;
using System.ComponentModel;
using System.Reflection;

namespace SelriRix.Share
{
    // Enum values shown to the user by their Description attribute
    public static class EnumUtils
    {
        // Return the Description text of an enum value, or its name when it has none
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }
            return value.ToString();
        }

        // Return the enum value whose Description (or name) is description
        public static object Parse(Type enumType, string description)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if ((attribute != null && attribute.Description == description) || field.Name == description)
                {
                    return field.GetValue(null);
                }
            }
            throw new ArgumentException(string.Format("'{0}' is not a description of {1}", description, enumType.Name));
        }
    }
}
