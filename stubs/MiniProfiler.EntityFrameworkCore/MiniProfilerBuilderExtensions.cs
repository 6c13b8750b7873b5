// Replacement for MiniProfiler.EntityFrameworkCore (package not served): AddEntityFramework() listens to
// EF Core's command diagnostics and records each database command as a MiniProfiler "sql" custom timing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore.Diagnostics;
using StackExchange.Profiling;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MiniProfilerBuilderExtensions
    {
        /// <summary>
        /// Records EF Core commands in the current MiniProfiler (if one is running).
        /// </summary>
        public static IMiniProfilerBuilder AddEntityFramework(this IMiniProfilerBuilder builder)
        {
            DiagnosticListener.AllListeners.Subscribe(new EFCoreCommandObserver());
            return builder;
        }
    }

    internal sealed class EFCoreCommandObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private readonly ConcurrentDictionary<Guid, CustomTiming> _timings = new ConcurrentDictionary<Guid, CustomTiming>();

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == Microsoft.EntityFrameworkCore.DbLoggerCategory.Name)
                listener.Subscribe(this);
        }

        /// <summary>
        /// This stub handles only the executing, executed and error events of commands, matched by
        /// CommandId. The package's listener also records connection opens and closes, which no
        /// event here records.
        /// </summary>
        public void OnNext(KeyValuePair<string, object> evt)
        {
            if (evt.Key == RelationalEventId.CommandExecuting.Name && evt.Value is CommandEventData start)
            {
                var timing = MiniProfiler.Current?.CustomTiming("sql", start.Command.CommandText, start.ExecuteMethod.ToString());
                if (timing != null)
                    _timings[start.CommandId] = timing;
            }
            else if (evt.Key == RelationalEventId.CommandExecuted.Name && evt.Value is CommandEndEventData done)
            {
                if (_timings.TryRemove(done.CommandId, out var timing))
                    timing.Stop();
            }
            else if (evt.Key == RelationalEventId.CommandError.Name && evt.Value is CommandErrorEventData failed)
            {
                if (_timings.TryRemove(failed.CommandId, out var timing))
                {
                    timing.Errored = true;
                    timing.Stop();
                }
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
