/*
 * Stops MVC from reading the request body as a form before an action runs. It removes the form,
 * jQuery-form and form-file value providers from the provider list of each request that the
 * attribute marks. This leaves the raw multipart body for the action to stream itself.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.StaticFiles;
using System.Linq;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using AyaNova.Util;

namespace AyaNova.Api.ControllerHelpers
{
		[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
		public class DisableFormValueModelBindingAttribute : Attribute, IResourceFilter
		{
				/// <summary>
				/// This runs before model binding, which is why removing the factories here
				/// prevents the form read; any factory that is absent is skipped.
				/// </summary>
				public void OnResourceExecuting(ResourceExecutingContext context)
				{
						var formValueProviderFactory = context.ValueProviderFactories
								.OfType<FormValueProviderFactory>()
								.FirstOrDefault();
						if (formValueProviderFactory != null)
						{
								context.ValueProviderFactories.Remove(formValueProviderFactory);
						}

						var jqueryFormValueProviderFactory = context.ValueProviderFactories
								.OfType<JQueryFormValueProviderFactory>()
								.FirstOrDefault();
						if (jqueryFormValueProviderFactory != null)
						{
								context.ValueProviderFactories.Remove(jqueryFormValueProviderFactory);
						}
						// .NET 7+ also reads the form for IFormFile binding
						context.ValueProviderFactories.RemoveType<FormFileValueProviderFactory>();
				}

				/// <summary>
				/// Nothing needs to be undone after the action runs.
				/// </summary>
				public void OnResourceExecuted(ResourceExecutedContext context)
				{
				}
		}


}//eons
