// Replacement for CS-Script's CSScriptLibrary.CSScript (not served): LoadMethod compiles with the framework's
// CodeDom C# compiler (under Mono: mcs).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        // The leading part of the code that may stand outside a class: blanks, comments and using directives.
        private static readonly Regex Usings = new Regex(@"\A(?:\s+|//[^\n]*|/\*.*?\*/|using\s+[\w.\s=]+;)*", RegexOptions.Singleline);

        /// <summary>
        /// Compiles methods (or nested classes) into an in-memory assembly: the leading using directives stay at
        /// the top, the rest goes into <c>namespace Scripting { public class DynamicClass { ... } }</c>. The
        /// assemblies loaded in this AppDomain are referenced, plus <paramref name="refAssemblies"/>.
        /// Compile errors throw an exception whose message lists them.
        /// </summary>
        public static Assembly LoadMethod(string code, string[] refAssemblies)
        {
            string head = Usings.Match(code).Value;
            string source = head + "\nnamespace Scripting { public class DynamicClass {\n" + code.Substring(head.Length) + "\n} }";

            CompilerParameters options = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "mscorlib" };
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || string.IsNullOrEmpty(a.Location) || !names.Add(a.GetName().Name))
                    continue;
                options.ReferencedAssemblies.Add(a.Location);
            }
            options.ReferencedAssemblies.AddRange(refAssemblies ?? new string[0]);

            CompilerResults results;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
                results = provider.CompileAssemblyFromSource(options, source);
            if (results.Errors.HasErrors)
            {
                StringBuilder sb = new StringBuilder();
                foreach (CompilerError e in results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning))
                    sb.AppendLine("(" + e.Line + "," + e.Column + "): error " + e.ErrorNumber + ": " + e.ErrorText);
                throw new ApplicationException(sb.ToString());
            }
            return results.CompiledAssembly;
        }
    }
}
