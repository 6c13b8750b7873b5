using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using AyaNova.Util;
using AyaNova.Biz;
namespace AyaNova.Generator
{
    //taken from https://codereview.stackexchange.com/questions/218229/main-thread-terminates-before-background-thread-can-finish-processes
    public abstract class BackgroundService : IHostedService, IDisposable
    {
        private readonly CancellationTokenSource _stoppingCts =
                                                      new CancellationTokenSource();

        private Task _executingTask;

        // This method should be called by subclasses to initialize and run the background task
        protected abstract Task ExecuteAsync(CancellationToken stoppingToken);

        public virtual Task StartAsync(CancellationToken cancellationToken)
        {
            // The loop starts on the stopping token owned by this class, not on the startup token,
            // so only StopAsync or Dispose can end it.
            _executingTask = ExecuteAsync(_stoppingCts.Token);

            // If ExecuteAsync already finished, for example by throwing before its first await,
            // that task is returned so the host sees the failure. Otherwise startup continues
            // while the loop keeps running.
            if (_executingTask.IsCompleted)
            {
                return _executingTask;
            }
            return Task.CompletedTask;
        }

        public virtual async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_executingTask == null)
            {
                return;
            }

            try
            {
                // Cancel sits in try so the wait in finally still runs even if a cancellation
                // callback throws.
                _stoppingCts.Cancel();
            }
            finally
            {
                // Waits for the loop to end, or gives up when the host's shutdown token fires. The
                // infinite delay only finishes through that token.
                await Task.WhenAny(_executingTask, Task.Delay(-1, cancellationToken));
            }
        }

        public virtual void Dispose()
        {
            _stoppingCts.Cancel();
        }
    }//eoc
    //used to be IHostedService but didn't seem to always work as it shuts down in container environments too early??
    //https://github.com/aspnet/Docs/issues/2040#issuecomment-481682388
    /*A better pattern is to use a single long-running background task instance that's started via IHostedService and activates scoped services.
     * Use Task.Run to start a long-running background task. 
     * Don't try to run a long-running, intensive blocking task with QueueBackgroundWorkItem.
     * Avoid a hybrid approach of running a long-running task in Task.Run that waits for queued work items.*/

    public class GeneratorService : BackgroundService
    {
        private readonly ILogger<GeneratorService> log;
        public GeneratorService(ILogger<GeneratorService> logger)
        {
            log = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            log.LogInformation("GeneratorService is starting.");

            // Logs once when cancellation is requested, which is separate from the final
            // "stopping" log after the loop exits.
            stoppingToken.Register(() =>
                log.LogDebug(" GeneratorService background task is stopping."));

            // SEE https://github.com/aspnet/AspNetCore/blob/master/src/Servers/Kestrel/Core/src/Internal/Infrastructure/KestrelThread.cs
            // Mainly the relationship between the thread and the heartbeat should never be blocked.
            while (!stoppingToken.IsCancellationRequested)
            {
                //A higher granularity timer (think milliseconds) would be great so jobs
                //can be processed every second but beware there are no 
                //idle threads available so this will have to use one of the
                //pooled threads for socket i/o and it's processed quickly
                //so that's a consideration
                if (!ServerGlobalOpsSettingsCache.BOOTING)
                {
                    // The exception is caught so one failed job pass does not end the loop, and
                    // the next pass runs after the delay.
                    try
                    {
                        await JobsBiz.ProcessJobsAsync();
                    }
                    catch (Exception ex)
                    {
                        log.LogError(ex, "Generate::ProcessJobs result in exception error ");
                    }
                }
                // The delay is not tied to stoppingToken, so a stop request can take up to a
                // second to be noticed. Passes are spaced one second apart plus however long
                // processing takes.
                await Task.Delay(1000);
            }
            log.LogInformation("GeneratorService is stopping");
        }

        /// <summary>
        /// This override does not call base.StopAsync, so it neither cancels the stopping token nor
        /// waits for the loop.
        /// </summary>
        public override Task StopAsync(CancellationToken stoppingToken)
        {
            log.LogDebug("GeneratorService StopAsync triggered");
            return Task.FromResult(0);
        }




    }//eoc





}//eons
