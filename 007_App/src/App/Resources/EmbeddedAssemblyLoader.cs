using System;
using System.Reflection;
using System.IO;

namespace App.Resources
{
    /// <summary>
    /// Utility class to dynamically load an assembly from the current assemnbly's
    /// resources.
    /// </summary>
    internal class EmbeddedAssemblyLoader
    {
        /// <summary>
        ///   Assembly containing required resources.
        /// </summary>
        private static readonly Assembly resourceAssembly;
                
        /// <summary>
        ///   Static constructor.  
        /// </summary>
        static EmbeddedAssemblyLoader()
        {
            // A static constructor runs once per type, so this check is always true here; the
            // field is assigned only below, which readonly allows inside the static constructor.
            if (resourceAssembly == null) 
            {
                // Figure who our calling and current assembly are.            
                Assembly callingAssembly = Assembly.GetExecutingAssembly();
                String assemblyName = callingAssembly.GetName().Name;                

                foreach (string resourceName in callingAssembly.GetManifestResourceNames())
                {
                    // Only a manifest resource whose name equals the assembly's simple name is
                    // treated as the packed resource assembly; if none matches, resourceAssembly
                    // stays null and every lookup returns null.
                    if (assemblyName != resourceName) continue;
                    Stream stream = callingAssembly.GetManifestResourceStream(assemblyName);
                    Byte[] assemblyData = ResourceDecoder.DecodeResource(stream);
                    // Loaded from a byte array, so the assembly has no file location; a failure in
                    // decoding or loading surfaces as a TypeInitializationException on first use
                    // of this class.
                    resourceAssembly = Assembly.Load(assemblyData);
                    break;
                }
            }
        }

        /// <summary>
        ///   Attach a <see cref="AppDomain.ResourceResolve"/> event handler.
        /// </summary>
         internal static void RegisterResourceResolve()
        {
            // Hook the AppDomain.ResourceResolve event so
            // that we can manually load our embedded .resources.dll
            // when asked during runtime.
            AppDomain.CurrentDomain.ResourceResolve +=
                new ResolveEventHandler(LookForResourceInResourceAssembly);
        }

        /// <summary>
        ///   Attempts to resolve the passed resource reference by examining
        ///   the embedded resources of the current assembly.
        /// </summary>
        /// <param name="sender">The source of the assembly resolution.</param>
        /// <param name="args">Arguments</param>
        /// <returns>
        ///   If found, a reference to the resource that was resolved,
        ///   otherwise <see langword="null"/>.
        /// </returns>
        private static Assembly LookForResourceInResourceAssembly(object sender, ResolveEventArgs args)
        {
            String[] resourceNames;
                                          
            // A match is by exact, case-sensitive name equality with the requested resource; the
            // whole resource assembly is returned, not a stream.
            if (resourceAssembly != null)
            {
                resourceNames = resourceAssembly.GetManifestResourceNames();

                foreach (var resourceName in resourceNames)
                    if (resourceName == args.Name)
                        return resourceAssembly;
            }
            // Returning null lets the runtime continue its normal failure path for resources not
            // found here.
            return null;
        }
    }
}
