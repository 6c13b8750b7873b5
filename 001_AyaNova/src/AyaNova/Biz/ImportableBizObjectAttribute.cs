using System;

namespace AyaNova.Biz
{
    /// <summary>
    /// Marks the AyaType values whose records can be imported.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ImportableBizObjectAttribute : Attribute
    {
    }
}
