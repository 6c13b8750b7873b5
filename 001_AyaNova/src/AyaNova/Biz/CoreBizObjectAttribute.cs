/*
 * Declares an empty marker attribute with no members that can be applied to any kind of code
 * element.
 */
using System;

namespace AyaNova.Biz
{
    /// <summary>
    /// Only the targets are set, so by default the attribute is allowed once per element and is
    /// inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class CoreBizObjectAttribute : System.Attribute
    {
    }
}
