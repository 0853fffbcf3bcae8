/*
 * Returns every routed endpoint in the app as JSON at /-/info/endpoints. The injected endpoint
 * sources are flattened, and each route endpoint is reduced to its first HTTP verb and its route
 * pattern. Controller actions also get the controller and action names and the full type and
 * method name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc.Controllers;
using System.Linq;

namespace ZALNOTOR.UI.Host.Controllers
{
    [Route("/-/info")]
    public class InfoController : Controller
    {
        private readonly IEnumerable<EndpointDataSource> _endpointSources;

        public InfoController(IEnumerable<EndpointDataSource> endpointSources)
        {
            _endpointSources = endpointSources;
        }

        [HttpGet("endpoints")]
        public IActionResult ListAllEndpoints()
        {
            // Only RouteEndpoint instances carry a route pattern, so other endpoint kinds are
            // skipped.
            var endpoints = _endpointSources
                .SelectMany(es => es.Endpoints)
                .OfType<RouteEndpoint>();

            var output = endpoints.Select(e =>
            {
                var controller = e.Metadata.OfType<ControllerActionDescriptor>().FirstOrDefault();
                // Endpoints without controller action metadata get null Action and
                // ControllerMethod.
                var action = controller != null
                    ? $"{controller.ControllerName}.{controller.ActionName}"
                    : null;
                var controllerMethod = controller != null
                    ? $"{controller.ControllerTypeInfo.FullName}:{controller.MethodInfo.Name}"
                    : null;
                return new
                {
                    Verb = e.Metadata.OfType<HttpMethodMetadata>().FirstOrDefault()?.HttpMethods?[0],
                    Route = $"/{e.RoutePattern?.RawText?.TrimStart('/')}",
                    Action = action,
                    ControllerMethod = controllerMethod
                };
            });

            return Json(output);
        }
    }
}
