/*
 * Hosts ItemsController in an in-memory Web API server and checks the JSON envelope that the
 * DataEnvelope result helpers write. Success results carry Data with Error set to null; error
 * results carry Error with Code and Message and no Data at all. Each id picks one helper in the
 * controller's switch, so each test row covers one kind of result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MelvaBex.Net.Http.DataEnvelope;
using MelvaBex.Net.Http.DataEnvelope.Results;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class ItemsController : ApiController
    {
        public IHttpActionResult Get(string id)
        {
            switch (id)
            {
                case "ok": return Response.Ok(new { Name = "drawer" }, this);
                // Without a location, Created still sends a Location header, but its text is
                // empty, which is why the test expects "" rather than null.
                case "created": return Response.Created(new { Name = "drawer" }, this);
                case "located": return Response.Created("items/7", new { Name = "drawer" }, this);
                case "bad": return this.BadRequestError("bad input");
                // The Error built here says 500, yet the response and the body's Code both come
                // out as 409, so ConflictError sets the code itself.
                case "conflict": return this.ConflictError(new Error(HttpStatusCode.InternalServerError, "taken").AddDetail("name", "exists"));
                case "missing": return Response.NotFound("no item", this);
                // Any other id, such as "other", ends here with 503.
                default: return this.StatusCodeError(HttpStatusCode.ServiceUnavailable, "later");
            }
        }
    }

    public class EnvelopeTests
    {
        /// <summary>
        /// HttpServer runs as the client's message handler, so requests never touch the network and
        /// the host name "localhost" is never resolved; the response is returned as well so that
        /// its headers can be checked.
        /// </summary>
        private static (HttpStatusCode, JObject, HttpResponseMessage) Call(string id)
        {
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("default", "api/{controller}/{id}");
            using (var client = new HttpClient(new HttpServer(config)))
            {
                HttpResponseMessage response = client.GetAsync("http://localhost/api/items/" + id).Result;
                return (response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result), response);
            }
        }

        [Theory]
        [InlineData("ok", HttpStatusCode.OK, null)]
        [InlineData("created", HttpStatusCode.Created, "")]
        [InlineData("located", HttpStatusCode.Created, "items/7")]
        public void SuccessEnvelopesCarryTheData(string id, HttpStatusCode status, string location)
        {
            var (code, body, response) = Call(id);

            Assert.Equal(status, code);
            Assert.Equal("drawer", (string)body["Data"]["Name"]);
            Assert.Equal(JTokenType.Null, body["Error"].Type);
            // For "ok" no Location header is sent, and the null-conditional gives null.
            Assert.Equal(location, response.Headers.Location?.OriginalString);
        }

        [Theory]
        [InlineData("bad", HttpStatusCode.BadRequest, "bad input")]
        [InlineData("conflict", HttpStatusCode.Conflict, "taken")]
        [InlineData("missing", HttpStatusCode.NotFound, "no item")]
        [InlineData("other", HttpStatusCode.ServiceUnavailable, "later")]
        public void ErrorResultsCarryStatusAndError(string id, HttpStatusCode status, string message)
        {
            var (code, body, _) = Call(id);

            Assert.Equal(status, code);
            Assert.Equal((int)status, (int)body["Error"]["Code"]);
            Assert.Equal(message, (string)body["Error"]["Message"]);
            // Data is absent from error bodies, while success bodies keep Error as an explicit
            // JSON null.
            Assert.Null(body["Data"]);
        }

        [Fact]
        public void ErrorDetailsAreKept()
        {
            var (_, body, _) = Call("conflict");
            // The Error's own message comes first in Errors, followed by each detail added with
            // AddDetail.
            Assert.Equal("taken", (string)body["Error"]["Errors"][0]["Message"]);
            Assert.Equal("name", (string)body["Error"]["Errors"][1]["Reason"]);
            Assert.Equal("exists", (string)body["Error"]["Errors"][1]["Message"]);
        }
    }
}
