using System;
using System.Collections.Generic;
using System.Reflection;

namespace AyaNova.Util;

/// <summary>
/// Utilities for import feature
/// </summary>
internal static class ImportUtil
{
    /// <summary>
    /// Copies props from source type to target type (reflection based)
    /// </summary>
    /// <param name="source"></param>
    /// <param name="target"></param>
    /// <param name="propertiesToUpdate">Properties to update (case dependent)</param>
    public static void Update(object source, object target, List<string> propertiesToUpdate)
    {
        // Only public instance members of the target are considered, so private or static members
        // never get copied even when listed.
        var members = target.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);

        foreach (var m in members)
        {
            var memberName = m.Name;

            //user specifies which properties to update, if not included in update dto, skip them
            if (!propertiesToUpdate.Contains(memberName))
            {
                continue;
            }

            if (m.MemberType == MemberTypes.Field)
            {
                // The source must have a public field with the same name; if it has none, the
                // target field keeps its current value.
                var sourceField = source.GetType().GetField(memberName);
                if (sourceField != null)
                {
                    var val = sourceField.GetValue(source);
                    ((FieldInfo)m).SetValue(target, val);
                }
            }

            if (m.MemberType == MemberTypes.Property)
            {
                var targetPi = m as PropertyInfo;
                // Source and target may be different types; only the name must match, and a type
                // mismatch makes SetValue throw.
                var sourcePi = source.GetType().GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
                if (sourcePi != null)
                {
                    // A get-only target or set-only source is skipped silently rather than failing
                    // the whole copy.
                    if (targetPi.CanWrite && sourcePi.CanRead)  //some things are readonly
                    {
                        var val = sourcePi.GetValue(source, null);
                        targetPi.SetValue(target, val, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Return the "import tag" which is appended for every new import to the front of the text field, provides an index of operations and allows the user to easily find and evaluate the effects of an import and if need be go in manually and fix things
    /// </summary>
    /// <returns></returns>
    public static string GetImportTag()
    {
        // Uses local time to the second, so two imports started within the same second get the
        // same tag, e.g. zz-import-20240131143005.
        return $"zz-import-{DateTime.Now.ToString("yyyyMMddHHmmss")}";
    }
}
