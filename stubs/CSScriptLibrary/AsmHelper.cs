// Replacement for CS-Script's CSScriptLibrary.AsmHelper (not served): calls a method of a compiled script.
using System;
using System.Linq;
using System.Reflection;

namespace CSScriptLibrary
{
    public class AsmHelper
    {
        private readonly Assembly _assembly;

        public AsmHelper(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// Calls "Type.Method" (the type found by its own name, nested or not) with the arguments; an instance
        /// method gets a new instance of its type. An exception thrown by the script is rethrown as it is.
        /// </summary>
        public object Invoke(string methodName, params object[] list)
        {
            int dot = methodName.LastIndexOf('.');
            string typeName = methodName.Substring(0, dot), name = methodName.Substring(dot + 1);
            Type type = _assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
            MethodInfo method = type == null ? null : type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == list.Length);
            if (method == null)
                throw new ApplicationException("Method " + methodName + "(" + string.Join(", ", list.Select(a => a.GetType().Name)) + ") cannot be found.");
            try
            {
                return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), list);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
