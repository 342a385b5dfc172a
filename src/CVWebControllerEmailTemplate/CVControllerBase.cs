/*
 * Base controller that reads typed parameters from the route or the query string, and turns
 * handler exceptions thrown by actions into JSON error bodies that carry the matching HTTP status.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using GALLANIX.WebServer.Handlers;

namespace GALLANIX.WebServer.Controllers
{
    public class CVControllerBase : Controller
    {
        public CVControllerBase(IServiceProvider provider) { }

        protected T GetConvertParameter<T>(string name, T defaultValue, string methodName)
        {
            // Route values take precedence over the query string, and a missing query key converts
            // to null, which the next check maps to the default.
            string value = RouteData.Values[name]?.ToString() ?? Request.Query[name];

            if (string.IsNullOrEmpty(value))
                return defaultValue;

            try
            {
                // Enum names parse case-insensitively and numeric strings parse too, so
                // propertyLevel=1 gives DisplayAllProperties.
                return (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value, true) : Convert.ChangeType(value, typeof(T)));
            }
            catch
            {
                // Any conversion failure, such as "abc" for an int, becomes a 400 through
                // ParameterException.
                throw new ParameterException("Invalid value of parameter " + name + ".", methodName);
            }
        }

        protected T GetConvertParameter<T>(string name, string methodName)
        {
            return GetConvertParameter(name, default(T), methodName);
        }

        public override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only HandlerException is handled, and its body's errorCode repeats the HTTP status;
            // other exceptions propagate unchanged.
            if (context.Exception is HandlerException e)
            {
                context.Result = new ObjectResult(new ApiMsg.GenericResp { errorCode = (int)e.StatusCode, errorMessage = e.Message }) { StatusCode = (int)e.StatusCode };
                context.ExceptionHandled = true;
            }
        }
    }
}
