using System;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Reach into the application's services from code that isn't created by dependency injection
    /// (static Biz helpers, jobs, the seeder).
    /// </summary>
    internal static class ServiceProviderProvider
    {
        //set by Startup.Configure
        internal static IServiceProvider Provider { get; set; }

        private static DbContextOptions<AyContext> _dbOptions = null;
        private static string _dbOptionsConnection = null;
        private static readonly object _lock = new object();

        /// <summary>
        /// A new database context on the configured connection; the caller disposes it.
        /// </summary>
        internal static AyContext DBContext
        {
            get
            {
                lock (_lock)
                {
                    //built once per connection string, same settings as the request-scoped context in Startup
                    if (_dbOptions == null || _dbOptionsConnection != ServerBootConfig.AYANOVA_DB_CONNECTION)
                    {
                        _dbOptionsConnection = ServerBootConfig.AYANOVA_DB_CONNECTION;
                        _dbOptions = new DbContextOptionsBuilder<AyContext>()
                            .UseNpgsql(_dbOptionsConnection)
                            .ConfigureWarnings(warnings => warnings.Throw())
                            .Options;
                    }
                }
                return new AyContext(_dbOptions);
            }
        }

        internal static IMailer Mailer => Provider.GetRequiredService<IMailer>();

        internal static ApiServerState ServerState => Provider.GetRequiredService<ApiServerState>();

        internal static IHttpClientFactory HttpClientFactory => Provider.GetRequiredService<IHttpClientFactory>();
    }
}
