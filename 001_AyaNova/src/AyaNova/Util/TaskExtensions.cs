using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace AyaNova.Util
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without waiting for it; a failure is logged instead of being lost.
        /// </summary>
        internal static void Forget(this Task task)
        {
            task.ContinueWith(t => ApplicationLogging.CreateLogger("Task").LogError(t.Exception, "Background task failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
