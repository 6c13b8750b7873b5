using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using NLog.Extensions.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using System.Text;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using StackExchange.Profiling;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Core;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Generator;
using Asp.Versioning.ApiExplorer;
using Asp.Versioning;
namespace AyaNova;
public class Startup
{
    private readonly Microsoft.Extensions.Logging.ILogger _newLog;
    private readonly IWebHostEnvironment _hostingEnvironment;
    public Startup(IWebHostEnvironment hostingEnvironment)
    {
        var loggerfactory = new NLogLoggerProvider();
        _newLog = loggerfactory.CreateLogger("SERVER");
        _hostingEnvironment = hostingEnvironment;
        ApplicationLogging.LoggerProvider = loggerfactory;
        // The content root is stored before ConfigureServices runs, so later startup code can
        // resolve paths relative to it.
        ServerBootConfig.AYANOVA_CONTENT_ROOT_PATH = hostingEnvironment.ContentRootPath;
        ServerBootConfig.SEEDING = false;
    }//eoc
    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        _newLog.LogDebug("Initializing services...");
        _newLog.LogDebug("Health");
        services.AddHealthChecks().AddDbContextCheck<AyContext>();

        _newLog.LogDebug("Profiler");
        services.AddMemoryCache();
        services.AddMiniProfiler(options =>
        {
            options.RouteBasePath = "/profiler";
            // Requests under these paths are not recorded by the profiler.
            options.IgnorePath("/auth")
            .IgnorePath("/license")
            .IgnorePath("/user")
            .IgnorePath("/docs")
            .IgnorePath("/cust")
            .IgnorePath("/notify/hello")
            .IgnorePath("/notify/new-count");
            //profiler security, this gets checked when you request /profiler/results-index
            options.ResultsAuthorize = (request) =>
            {
                //check item for claim of any kind, don't care what kind could be anyone
                if (request.HttpContext.Items["AY_PROFILER_ALLOWED"] != null)
                    return true;
                else
                    return false;
            };
        }).AddEntityFramework();

        _newLog.LogDebug("ServerState service");
        services.AddSingleton(new ApiServerState());

        _newLog.LogDebug("Mail service");
        services.AddSingleton<Util.IMailer, Util.Mailer>();


        _newLog.LogDebug("Controllers");
        var mvcBuilder = services.AddControllers(config =>
        {
            //Register all filters for DI access here
            config.Filters.Add(new ApiCustomExceptionFilter(_newLog));
        });
        mvcBuilder.ConfigureApiBehaviorOptions(options =>
        {
            options.SuppressModelStateInvalidFilter = true;//validation errors are handled by the Biz objects instead of the automatic model state filter
        });

        _newLog.LogDebug("JSON");
        mvcBuilder.AddNewtonsoftJson(options =>
            {
                options.SerializerSettings.Formatting = Formatting.None;
                options.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            }
        );

        _newLog.LogDebug("HTTPClientFactory");
        services.AddHttpClient();

        _connectionString = ServerBootConfig.AYANOVA_DB_CONNECTION;

        //=======================================================
        _newLog.LogDebug("Testing database server connection...");
        //==============================
        //check connection and wait N seconds for database to come online if database is still starting
        //Used for Docker cases and where db server is shared with app server - other servers shut down or what have you
        //ref https://github.com/dotnet/aspnetcore/issues/6686 and others in that vein
        //which ignore the real issue of server is not up yet.
        DbUtil.ParseConnectionString(_newLog, _connectionString);
        // If the server is still unreachable after the wait, the exception ends startup before any
        // services are registered against the database.
        if (!DbUtil.DatabaseServerExists(_newLog, "Waiting for db server "))
        {
            string m = $"E1000 - GarroNex can't connect to the database server after trying for 5 minutes (connection string is:\"{DbUtil.DisplayableConnectionString}\")";
            _newLog.LogCritical(m);
            throw new System.ApplicationException(m);
        }

        // This flag is set only once the server has answered, so code that reads it never assumes
        // a database that is not there.
        ServerGlobalOpsSettingsCache.DBAVAILABLE = true;//<------------ here we go

        _newLog.LogInformation("Connected to database server - {0}", DbUtil.DisplayableConnectionString);
        DbUtil.EnsureDatabaseExists(_newLog);



        bool LOG_SENSITIVE_DATA = false;


        _newLog.LogDebug("EF Core");
        services.AddDbContext<AyContext>(options =>
            options.UseNpgsql(_connectionString)
            .ConfigureWarnings(warnings => warnings.Throw())
            .EnableSensitiveDataLogging(LOG_SENSITIVE_DATA), ServiceLifetime.Scoped, ServiceLifetime.Scoped);


        _newLog.LogDebug("CORS");
        services.AddCors(options =>
        {
            options.AddPolicy("CorsPolicy",
                builder => builder.AllowAnyOrigin()
                .AllowAnyMethod()
                .AllowAnyHeader()
                .SetPreflightMaxAge(TimeSpan.FromSeconds(600)));
        });


        services.AddApiVersioning(options =>
        {
            options.AssumeDefaultVersionWhenUnspecified = true;
            // Requests that give no version are served as 8.0.
            options.DefaultApiVersion = new ApiVersion(8, 0);//defaults to latest so no version specified will give most recent version
            options.ReportApiVersions = true;
        }).AddApiExplorer(options =>
        {
            //Url segment based versioning
            //Version must be one of {**version**}
            options.GroupNameFormat = "'v'VVV";
            // The version placeholder in route templates is replaced by the actual version in the
            // generated documentation paths.
            options.SubstituteApiVersionInUrl = true;

        });
        //needed for the version number to work https://github.com/domaindrivendev/Swashbuckle.AspNetCore
        services.AddTransient<Microsoft.Extensions.Options.IConfigureOptions<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions>, ConfigureSwaggerOptions>();

        //=============================
        //Swagger / Swashbuckle https://github.com/domaindrivendev/Swashbuckle.AspNetCore
        _newLog.LogDebug("OpenAPI");
        services.AddSwaggerGen(c =>
        {
            //Set the comments path for the swagger json and ui
            c.IncludeXmlComments(XmlCommentsFilePath);
            c.AddSecurityDefinition("Bearer", new Microsoft.OpenApi.Models.OpenApiSecurityScheme
            {
                Description = "JWT Authorization header using the Bearer scheme.",
                Type = Microsoft.OpenApi.Models.SecuritySchemeType.Http,
                Scheme = "bearer"
            });
            c.AddSecurityRequirement(new Microsoft.OpenApi.Models.OpenApiSecurityRequirement{
                    {new Microsoft.OpenApi.Models.OpenApiSecurityScheme{
                                        Reference = new Microsoft.OpenApi.Models.OpenApiReference{
                                                    Id = "Bearer",
                                                    Type = Microsoft.OpenApi.Models.ReferenceType.SecurityScheme }},
                                                    new List<string>()
                    }});

        });

        //Surprisingly needed if your api/methods use Newtonsoft.Json
        //https://github.com/domaindrivendev/Swashbuckle.AspNetCore/blob/master/README.md#swashbuckleaspnetcoreswaggergen-2
        services.AddSwaggerGenNewtonsoftSupport();


        //=========================
        //GarroNex authorization is custom, JWT bearer tokens
        var SIGNING_KEY = ServerBootConfig.AYANOVA_JWT_SECRET;
        if (string.IsNullOrWhiteSpace(SIGNING_KEY))
        {
            _newLog.LogWarning("AYANOVA_JWT_SECRET configuration setting is missing; GarroNex will randomly generate one. Any Users who were logged in when the server restarted will need to login to get a fresh auth token. See manual 'AYANOVA_JWT_SECRET' page for details.");

            // A generated key differs on every start, so tokens signed before a restart no longer
            // validate.
            SIGNING_KEY = Hasher.GenerateSalt();
        }
        //Must be at least 32 characters
        if (SIGNING_KEY.Length < 32)
            SIGNING_KEY = SIGNING_KEY.PadRight(32, '-');

        //write back out in case was auto-generated
        ServerBootConfig.AYANOVA_JWT_SECRET = SIGNING_KEY;

        var signingKey = new SymmetricSecurityKey(System.Text.Encoding.ASCII.GetBytes(ServerBootConfig.AYANOVA_JWT_SECRET));

        _newLog.LogDebug("Authorization");
        services.AddAuthentication(options =>
        {
            options.DefaultAuthenticateScheme = "Bearer";
            options.DefaultChallengeScheme = "Bearer";
        })
        .AddJwtBearer(options =>
        {
            //NOTICE:  This must match the corresponding information in the Authorization Controller
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                RequireSignedTokens = true,
                IssuerSigningKey = signingKey,
                ValidateIssuer = true,
                ValidIssuer = "garronex.com",
                ValidateAudience = false,
                ValidateLifetime = true,
                RequireExpirationTime = true,
                //No tolerance after expiry
                ClockSkew = TimeSpan.Zero
            };
        });


        // +=========================================+
        // |                                         |
        // |           Services                      |
        // |                                         |
        // +=========================================+
        _newLog.LogDebug("Generator");
        services.AddSingleton<IHostedService, GeneratorService>();

    }//eoc

    string _connectionString = "";

    // ===============================================================================
    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    //Required services (such as the db context) are injected on 'Configure()' instead of the constructor due to
    // https://stackoverflow.com/questions/45375872/asp-net-core-constructor-dependency-injection-vs-configure-dependency-injectio
    // also
    // https://github.com/aspnet/Docs/issues/6850
    //
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env, AyContext dbContext, IApiVersionDescriptionProvider provider, ApiServerState apiServerState, IServiceProvider serviceProvider)
    {
        _newLog.LogDebug("Configuring request pipeline...");

        //Required for services access like controllers etc.
        ServiceProviderProvider.Provider = app.ApplicationServices;

        // If on Azure, NGINX, IIS etc
        //https://stackoverflow.com/questions/41335841/include-x-forwarded-proto-header-in-asp-net-core-handling
        app.UseForwardedHeaders(new ForwardedHeadersOptions { ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto });

        _newLog.LogDebug("Static files");
        //https://blogs.msdn.microsoft.com/webdev/2016/09/19/serving-static-files-with-asp-net-core/
        app.UseDefaultFiles();
        app.UseStaticFiles();

        _newLog.LogDebug("Routing pipeline");
        app.UseRouting();

        _newLog.LogDebug("CORS pipeline");
        app.UseCors("CorsPolicy");//Must be before auth

        _newLog.LogDebug("Authentication pipeline");
        app.UseAuthentication();

        _newLog.LogDebug("Authorization pipeline");
        app.UseAuthorization();


        // This runs after UseAuthentication, so context.User is already filled from the bearer
        // token. It also runs before UseMiniProfiler, so the AY_PROFILER_ALLOWED item it may set
        // is in place by the time the profiler's ResultsAuthorize check reads it.
        app.Use(async (context, next) =>
        {
            if (context.User.Identity.IsAuthenticated)
            {
                //Get roles, friendly name and userid for custom IPrincipal property resolution in the Controller base class
                //
                long userId = Convert.ToInt64(context.User.FindFirst(x => x.Type == "id").Value);
                string requestToken = string.Empty;
                foreach (var authHeader in context.Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization])
                {
                    if (authHeader.ToLowerInvariant().Contains("bearer"))
                    {
                        // This takes the text after the first space, so "Bearer abc123" gives
                        // "abc123". The result is compared to CurrentAuthToken below, and an empty
                        // string never matches a stored token unless that token is also empty.
                        requestToken = authHeader.Split(' ')[1];
                        break;
                    }
                }

                // This is the request-scoped context, so it is disposed with the request.
                var _dbContext = context.RequestServices.GetService<AyContext>();

                // FirstAsync throws when no row has this id. A token for a deleted user id
                // therefore fails here rather than falling through to the token comparison.
                var user = await _dbContext.User.AsNoTracking().Where(a => a.Id == userId)
                .Select(
                    m => new
                    {
                        m.Roles,
                        m.Name,
                        m.UserType,
                        m.Id,
                        translationId = m.UserOptions.TranslationId,
                        m.CurrentAuthToken
                    }
                    ).FirstAsync();

                // Controllers read identity from these Items rather than from the claims. Every
                // key must be set on each authenticated request.
                context.Request.HttpContext.Items["AY_ROLES"] = user.Roles;
                context.Request.HttpContext.Items["AY_USERNAME"] = user.Name;
                context.Request.HttpContext.Items["AY_USER_ID"] = user.Id;
                context.Request.HttpContext.Items["AY_TRANSLATION_ID"] = user.translationId;
                context.Request.HttpContext.Items["AY_USER_TYPE"] = user.UserType;
                var currentToken = user.CurrentAuthToken;

                //if request has been made with a different token then that user is only allowed to access AUTH
                //in order to get a current token
                if (!context.Request.Path.Value.EndsWith("/auth") &&
                !context.Request.Path.Value.EndsWith("notify/hello") &&
                user.CurrentAuthToken != requestToken)
                {


                    // This stays false unless the local-request exception below finds an "rpl"
                    // claim. When that happens, the stale token is accepted and the translation id
                    // from the claim replaces the one loaded from the user row.
                    bool bGoTime = false;
                    //Special case for local requests carrying a replacement translation claim
                    if (context.Request.Host.Host == "127.0.0.1" && IsLocalExtension.IsLocal(context.Request))
                    {
                        //Get the Translation ID
                        var translationIdClaim = context.User.Claims.FirstOrDefault(c => c.Type == "rpl");
                        if (translationIdClaim != null)
                        {
                            bGoTime = true;
                            context.Request.HttpContext.Items["AY_TRANSLATION_ID"] = Convert.ToInt64(translationIdClaim.Value);
                        }
                    }


                    if (!bGoTime)
                    {
                        // The 401 response is written here and next() is skipped, so nothing later
                        // in the pipeline runs for this request.
                        context.Response.StatusCode = 401;
                        context.Response.Headers.Append("X-GarroNex-Authorization-Error", "E2004 - Authorization token replaced by more recent login");
                        await context.Response.WriteAsync("E2004 - Authorization token replaced by more recent login");
                        return;
                    }
                }
            }
            else
            {
                //Profiler must use the token auth since html form requests can't supply the bearer token in the header.  It's the only exception I'm aware of.
                var pv = context.Request.Path;
                // Profiler results pages are opened by browser navigation, which sends no
                // Authorization header. For that reason, authorization here comes from a download
                // key rather than a bearer token.
                if (pv.Value.StartsWith("/profiler/results"))
                {
                    //take the key directly from the query string and validate it's from a user with full read access to server metrics

                    //key may be missing from the query string, attempt to extract it from the referer header in that event which will be
                    //the case when you view a profile after running a request - this is because the browser is following a link and has no idea about the bearer token
                    //You can test this with APP => debug tools => profiling

                    var token = string.Empty;
                    // The query string "t" takes priority. The Referer header is only consulted
                    // when "t" is absent, for example when following a link from a page whose URL
                    // carried "?t=...".
                    if (context.Request.Query.ContainsKey("t"))
                    {
                        token = context.Request.Query["t"];
                    }
                    else
                    {
                        if (context.Request.Headers["Referer"].Count > 0)
                        {
                            var sUrl = context.Request.Headers["Referer"].ToString();
                            var vals = sUrl.Split('?');
                            if (vals.Count() > 1)
                            {
                                var queryParameters = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(vals[1]);
                                if (queryParameters.ContainsKey("t"))
                                    token = queryParameters["t"];
                            }
                        }
                    }
                    if (!String.IsNullOrWhiteSpace(token))
                    {
                        // This context comes from outside the request scope and is disposed by the
                        // using block.
                        using (var _dbContext = ServiceProviderProvider.DBContext)
                        {
                            // All of these must hold: the key matches an active user's DlKey,
                            // DlKeyExpire is still in the future in UTC, and the user has full
                            // read rights on ServerMetrics. If any one fails, the item stays unset
                            // and ResultsAuthorize returns false.
                            var user = _dbContext.User.AsNoTracking().SingleOrDefault(z => z.DlKey == token.ToString() && z.Active == true);
                            if (user != null && user.DlKeyExpire > DateTime.UtcNow && Authorized.HasReadFullRole(user.Roles, AyaType.ServerMetrics))
                                context.Request.HttpContext.Items["AY_PROFILER_ALLOWED"] = true;
                        }
                    }
                }
                // Anonymous requests get a roles value of 0, so code that reads AY_ROLES always
                // finds an entry.
                context.Request.HttpContext.Items["AY_ROLES"] = 0;
            }
            // Call the next delegate/middleware in the pipeline
            //  
            await next();
        }
               );

        _newLog.LogDebug("Profiler");
        //IMPORTANT: this must be after the exception handling and before the API controllers etc and also before the Endpoint routing if you want it to work with ASP.NET controllers!
        //https://miniprofiler.com/dotnet/AspDotNet
        //https://www.nuget.org/packages/MiniProfiler.AspNetCore.Mvc https://github.com/MiniProfiler/dotnet/blob/master/src/MiniProfiler.AspNetCore.Mvc/README.md
        //https://www.nuget.org/packages/MiniProfiler.EntityFrameworkCore https://github.com/MiniProfiler/dotnet/blob/master/src/MiniProfiler.AspNetCore.Mvc/README.md
        //
        ///profiler/results-index
        app.UseMiniProfiler();



        _newLog.LogDebug("Endpoints pipeline");

        app.UseEndpoints(endpoints =>
        {
            endpoints.MapHealthChecks("/health");
            endpoints.MapControllers();//required if using ASPNET controllers - automatic endpoint mapping
        });

        _newLog.LogDebug("API explorer pipeline");
        app.UseSwagger();//Swagger JSON document endpoint already mapped by swagger no need for anything else
                         // Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.),
                         // specifying the Swagger JSON endpoint.


        app.UseSwaggerUI(options =>
        {
            //build a swagger endpoint for each discovered API version
            foreach (var description in provider.ApiVersionDescriptions)
            {
                options.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
            }
            options.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
            options.DefaultModelsExpandDepth(-1);
            options.DocumentTitle = "GarroNex API explorer";
            //has to be api-docs because /docs is used by vue router directly
            options.RoutePrefix = "api-docs";
        });

        //Permanent erasure of database
        if (ServerBootConfig.AYANOVA_PERMANENTLY_ERASE_DATABASE)
        {
            _newLog.LogWarning("AYANOVA_PERMANENTLY_ERASE_DATABASE has been set - deleting and recreating database");
            // The database is dropped and recreated, then the schema is built right away, because
            // the version, licence and settings steps that follow read from its tables.
            DbUtil.DropAndRecreateDbAsync(_newLog).Wait();
            AySchema.CheckAndUpdateAsync(dbContext, _newLog).Wait();
        }


        //Database version & runtime parameters (puts these in window diags)
        var DBSrvVersion = DbUtil.DBServerVersion(dbContext);
        var DBSrvParams = DbUtil.DBServerRunTimeParameters(dbContext);
        _newLog.LogInformation("Database server version - {0}", DBSrvVersion);
        _newLog.LogTrace("Database server runtime parameters" + System.Environment.NewLine +
                        string.Join(System.Environment.NewLine,
                        DBSrvParams));
        ServerBootConfig.DBSERVER_DIAGNOSTIC_INFO.Add("DB SERVER", DBSrvVersion);
        foreach (var pair in DBSrvParams)
        {
            ServerBootConfig.DBSERVER_DIAGNOSTIC_INFO.Add(pair.Key, pair.Value);
        }



        if (ServerBootConfig.AYANOVA_REMOVE_LICENSE_FROM_DB)
        {
            _newLog.LogWarning("AYANOVA_REMOVE_LICENSE_FROM_DB has been set - removing license from database");
            DbUtil.RemoveLicenseFromDB(_newLog);
        }

        //Prevent database & lic mismatch causing catastrophic data loss
        try
        {
            AyaNova.Core.License.BootSafetyCheck(dbContext, _newLog);
        }
        catch (Exception ex)
        {
            // The check may wrap its error. The innermost exception carries the E1020 message that
            // is tested below.
            while (ex.InnerException != null)
                ex = ex.InnerException;

            // Only the E1020 licence/version mismatch stops the boot. Any other exception from
            // BootSafetyCheck is caught and boot continues.
            if (ex.Message.Contains("1020") && ex.Message.Contains("E1020 - Not licensed for this version of GarroNex. Fix: revert to previous version used or contact technical support for options"))
            {
                throw new Exception("GarroNex did not start to protect the integrity of your data, see the console and / or error log for details");
            }
        }

        //Check schema is up to date with the latest migrations and run them if not
        _newLog.LogDebug("DB schema check");
        // This runs before the fingerprint check and licence initialization, so both of those see
        // the migrated schema.
        AySchema.CheckAndUpdateAsync(dbContext, _newLog).Wait();


        //The database integrity test
        _newLog.LogDebug("DB integrity check");
        //Be sure to include every migration file that has a statement of fingerprint update in it here!
        DbUtil.CheckFingerPrintAsync(1389L, 160L, 204L, 11L, 2L, _newLog).Wait();

        //---------
        //License
        AyaNova.Core.License.InitializeAsync(apiServerState, dbContext, _newLog).Wait();


        //---------
        //Load global settings cache
        _newLog.LogDebug("Global settings");
        //Note: The DBContext is a Scoped service and injected into the Controller base so it's a per request thing.
        //This would not have access to the db context because it's outside of the request scope (see above where passed in)
        AyaNova.Util.ServerGlobalBizSettings.Initialize(null, dbContext);

        //---------
        //Ops settings cache
        _newLog.LogDebug("Ops settings");
        ServerGlobalOpsSettingsCache.Initialize(dbContext);

        //---------
        //Ensure translations are initialized if not then fix that issue
        //Not returning result, merely logging the translations job (internal with it's own biz obj so data can't leak)
        var translationBiz = new AyaNova.Biz.TranslationBiz(dbContext, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AyaNova.Biz.AuthorizationRoles.OpsAdmin);
        translationBiz.ValidateTranslationsAsync().Wait();


        //anonymous method for 404 redirect so it deals better with SPA with HTML 5 history mode navigation
        //ref https://github.com/aspnet/JavaScriptServices/issues/412
        app.Use(async (context, next) =>
            {
                await next();
                if (context.Response.HasStarted)
                    return;
                // API paths keep their real 404, so clients can tell a missing resource from the
                // web client page.
                if (context.Request.Path.Value.StartsWith("/api"))
                    return;
                if (context.Request.Path.Value == "/docs")//this is the vue router route
                    return;
                if (context.Request.Path.Value == "/cust" || context.Response.StatusCode != 404)
                    return;
                // Paths with a file extension, such as "/missing.js", keep their 404 so the
                // browser does not receive HTML in place of a missing asset.
                if (Path.HasExtension(context.Request.Path.Value))
                    return;
                context.Request.Path = "/index.html";
                context.Response.StatusCode = 200;
                context.Response.ContentType = "text/html";
                await context.Response.SendFileAsync(Path.Combine(env.WebRootPath, "index.html"));
            });


        //OUTPUT DATABASE INFORMATION
        _newLog.LogInformation($"DB Schema version - {AySchema.currentSchema}");
        ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("DB Schema version", AySchema.currentSchema.ToString());

        //Current active user count
        _newLog.LogInformation($"Active Customer contact Users - {AyaNova.Biz.UserBiz.ActiveCustomerContactUserCountAsync().Result}");
        _newLog.LogInformation($"Active internal staff Users - {AyaNova.Biz.UserBiz.ActiveInternalUserCountAsync().Result}");


        //license status
        _newLog.LogInformation("License - [" + AyaNova.Core.License.LicenseInfoLogFormat + "]");

        //If there's a super user defined pwd to create/reset then do it now
        if (!String.IsNullOrWhiteSpace(ServerBootConfig.AYANOVA_SET_SUPERUSER_PW))
        {
            _newLog.LogWarning("### AYANOVA_SET_SUPERUSER_PW IS PRESENT - RESETTING SUPERUSER PASSWORD NOW... ###");
            UserBiz.ResetSuperUserPassword();
            _newLog.LogWarning("### AYANOVA_SET_SUPERUSER_PW HAS BEEN USED TO RESET SUPER USER PASSWORD YOU CAN REMOVE THIS SETTING NOW ###");
        }


        // Periodic operations wait on this flag, so it is cleared only after schema, licence and
        // settings caches are loaded.
        ServerGlobalOpsSettingsCache.BOOTING = false;//start periodic operations

        _newLog.LogDebug("Setting server state open");
        // The server is opened last, after every boot step has succeeded.
        apiServerState.SetOpen();

        _newLog.LogInformation("Boot complete - server open");

        //Output startup info in a fashion to make it easy to see in logs where one server start begins and others end
        Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-");
        Console.WriteLine("BOOT: COMPLETED - SERVER OPEN");
        Console.WriteLine($"AYANOVA_USE_URLS setting: \"{ServerBootConfig.AYANOVA_USE_URLS}\"");
        Console.WriteLine("Controlled shutdown: GarroNex APP -> \"Operations\" -> \"ServerState\" -> \"Shut down server\" from menu");
        Console.WriteLine("Forced shutdown: Ctrl+C keyboard shortcut");
        Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-");



    }//eoc

    /// <summary>
    /// The XML file is named after the assembly and must sit in the base directory, or
    /// IncludeXmlComments cannot load it.
    /// </summary>
    private static string XmlCommentsFilePath
    {
        get
        {
            var basePath = AppContext.BaseDirectory;
            var fileName = typeof(Startup).GetTypeInfo().Assembly.GetName().Name + ".xml";
            return System.IO.Path.Combine(basePath, fileName);
        }
    }
}//eoc
