using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace AyaNova.Util
{
    //https://learn.microsoft.com/en-us/aspnet/core/fundamentals/logging/loggermessage?view=aspnetcore-6.0
    //https://learn.microsoft.com/en-us/aspnet/core/log-mon/?view=aspnetcore-6.0
    internal static class ApplicationLogging
    {
        internal static ILogger theLogger { get; set; }
        /// <summary>
        /// Must be assigned before either CreateLogger overload runs; both dereference it directly,
        /// so calling them first fails with a NullReferenceException.
        /// </summary>
        internal static NLogLoggerProvider LoggerProvider { get; set; }
        /// <summary>
        /// Use this mostly only at startup, there are some places when you just need the logger but not really any one piece of code
        /// so this is so you just need use ApplicationLogging.CreateLogger(); and you'll get a logger without calling that overhead every
        /// time which is so unnecessary and sort of defeats the purpose
        /// and not using DI in that case is ok as it's only used at startup or in rare circumstances
        /// </summary>
        internal static ILogger CreateLogger<T>()
        {
            // The category is the type's namespace-qualified name, so it matches categories other
            // code produces for the same type.
            return LoggerProvider.CreateLogger(typeof(T).FullName);
        }

        ///Same as above but feed it a string instead of a Type

        internal static ILogger CreateLogger(string categoryName)
        {
            // The category name is passed through unchanged.
            return LoggerProvider.CreateLogger(categoryName);
        }

    }
}
