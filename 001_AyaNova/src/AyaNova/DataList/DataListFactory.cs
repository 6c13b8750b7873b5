/*
 * Finds data list types in this assembly by reflection: it creates a list object from its class
 * name, lists the names of concrete types implementing IDataListProcessing, and checks whether a
 * key is one of those names. Keys are bare type names, and the factory adds the AyaNova.DataList
 * namespace prefix when creating an instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace AyaNova.DataList
{

    internal static class DataListFactory
    {
        internal static IDataListProcessing GetAyaDataList(string ListKey, long translationId)
        {
            Assembly asm = typeof(DataListFactory).Assembly;
            // The lookup is case-sensitive and passes translationId to the constructor. The result
            // is null if no such type exists or the type does not implement IDataListProcessing.
            var trueList = asm.CreateInstance(
                            "AyaNova.DataList." + ListKey,
                            false,
                            BindingFlags.Default,
                            null,
                            new object[] { translationId },
                            null,
                            null) as IDataListProcessing;
            return trueList;
        }

        internal static List<string> GetListOfAllDataListKeyNames()
        {

            var retval = new List<string>();
            Assembly asm = typeof(DataListFactory).Assembly;
            foreach (TypeInfo ti in asm.DefinedTypes)
            {
                // Skipping abstract types keeps DataListProcessingBase out of the results, even
                // though it implements the interface.
                if (!ti.IsAbstract && ti.ImplementedInterfaces.Contains(typeof(IDataListProcessing)))
                {
                    retval.Add(ti.Name);
                }
            }

            return retval;
        }


        //returns true when listKey exists
        internal static bool ListKeyIsValid(string listKey)
        {
            Assembly asm = typeof(DataListFactory).Assembly;
            foreach (TypeInfo ti in asm.DefinedTypes)
            {
                if (!ti.IsAbstract && ti.ImplementedInterfaces.Contains(typeof(IDataListProcessing)))
                {
                    // This string comparison is case-sensitive, like the lookup in GetAyaDataList.
                    if (ti.Name == listKey)
                        return true;
                }
            }
            return false;
        }

    }
}
