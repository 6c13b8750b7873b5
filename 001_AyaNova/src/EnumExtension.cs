/*
 * Reports whether an enum value's declared member carries an attribute of the given type. It looks
 * up the member's name and checks that reflected field for the attribute.
 */
using System;
using System.Reflection;

public static class EnumExtension
{
    public static bool HasAttribute(this Enum value, Type t)
    {
        Type type = value.GetType();
        // GetName returns null for values with no named member, such as combined flags or an
        // out-of-range cast, and such values yield false.
        string? name = Enum.GetName(type, value);
        if (name != null)
        {
            FieldInfo? field = type.GetField(name);
            if (field != null)
            {
                if (Attribute.GetCustomAttribute(field,
                         t) != null)
                {
                    return true;
                }
            }
        }


        return false;
    }
}
