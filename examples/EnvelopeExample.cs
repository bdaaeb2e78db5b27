using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MelvaBex.Net.Http.DataEnvelope;

namespace Examples
{
    /// <summary>
    /// Drawers kept by name: GET answers Ok or NotFound, POST answers Created or Conflict, and a
    /// name that is not letters and digits is a BadRequest. Every answer is in the data envelope.
    /// </summary>
    public class DrawersController : ApiController
    {
        private static readonly ConcurrentDictionary<string, DateTime> Drawers = new ConcurrentDictionary<string, DateTime>();

        public IHttpActionResult Get(string id)
        {
            if (!id.All(char.IsLetterOrDigit))
            {
                return this.BadRequestError("A drawer name is letters and digits: " + id);
            }

            return Drawers.TryGetValue(id, out DateTime created)
                ? (IHttpActionResult)Response.Ok(new { Name = id, Created = created }, this)
                : this.NotFoundError("No drawer " + id);
        }

        public IHttpActionResult Post(string id)
        {
            if (!id.All(char.IsLetterOrDigit))
            {
                return this.BadRequestError("A drawer name is letters and digits: " + id);
            }

            return Drawers.TryAdd(id, DateTime.UtcNow)
                ? (IHttpActionResult)Response.Created("api/drawers/" + id, new { Name = id }, this)
                : this.ConflictError(new Error(System.Net.HttpStatusCode.Conflict, "Drawer exists").AddDetail("name", id));
        }
    }

    /// <summary>
    /// Hosts DrawersController in Web API's in-memory server and, for each name on the command
    /// line, gets it and creates it, printing each status and JSON body.
    /// </summary>
    public static class EnvelopeExample
    {
        public static int Run(string[] names)
        {
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("default", "api/{controller}/{id}");
            using (var client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/drawers/") })
            {
                foreach (string name in names)
                {
                    Print("GET", client.GetAsync(Uri.EscapeDataString(name)).Result);
                    Print("POST", client.PostAsync(Uri.EscapeDataString(name), null).Result);
                }
            }

            return 0;
        }

        private static void Print(string method, HttpResponseMessage response)
        {
            Console.WriteLine("{0} {1} -> {2} {3}{4}", method, response.RequestMessage.RequestUri.AbsolutePath,
                (int)response.StatusCode, response.StatusCode, response.Headers.Location == null ? "" : " Location: " + response.Headers.Location);
            Console.WriteLine("  " + response.Content.ReadAsStringAsync().Result);
        }
    }
}
