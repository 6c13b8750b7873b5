/*
 * Registers one Swagger document per API version reported by the injected version description
 * provider, keyed by that version's group name. Each document gets a fixed title and description
 * plus the version string, and a deprecation notice is added when the provider marks the version
 * deprecated.
 */
using System;
using Microsoft.Extensions.Options;
using Asp.Versioning.ApiExplorer;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.Extensions.DependencyInjection;

namespace AyaNova;
public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
{
    private readonly IApiVersionDescriptionProvider provider;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="provider"></param>
    public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) => this.provider = provider;

    /// <summary>
    /// Configure swagger
    /// </summary>
    /// <param name="options"></param>
    public void Configure(SwaggerGenOptions options)
    {
        // add a swagger document for each discovered API version

        foreach (var description in provider.ApiVersionDescriptions)
        {
            options.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
        }
    }

    static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
    {


        var text = "AyaNova service management software API";

        var info = new OpenApiInfo()
        {
            Title = "AyaNova API",
            Version = description.ApiVersion.ToString(),
            Description = text,
        };

        if (description.IsDeprecated)
        {
            // The notice is appended, so deprecated versions keep the base text, giving "AyaNova
            // service management software API This API version has been deprecated."
            info.Description += " This API version has been deprecated.";
        }

        return info;
    }
}
