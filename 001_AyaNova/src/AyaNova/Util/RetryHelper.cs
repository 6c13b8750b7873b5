/*
 * Runs a synchronous action up to a set number of attempts, logging each failure and blocking for
 * a fixed delay before the next try.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace AyaNova.Util
{
    public static class RetryHelper
    {
        public static void RetryOnException(
                    int times, TimeSpan delay, ILogger log, string logPrepend, Action operation)
        {
            var attempts = 0;
            do
            {
                try
                {
                    attempts++;
                    operation();
                    break; // Sucess! Lets exit the loop!
                }
                catch (Exception ex)
                {
                    // The last allowed attempt rethrows unlogged: times 3 gives two logged
                    // failures and then a throw, while zero or less never matches, so the loop
                    // continues until success.
                    if (attempts == times)
                        throw;
                    log.LogError(ex, $"{logPrepend} Exception caught on attempt {attempts} of {times} - will retry after delay {delay}");
                    Task.Delay(delay).Wait();
                }
            } while (true);

        }
    }
}//eons
