namespace MelvaBex.Net.Http.DataEnvelope.Results
{
	using System.Net;
	using System.Net.Http;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web.Http;

    /// <summary>
    /// Returns a preconfigured response wijth Status Code error message and 
    /// message.
    /// </summary>
	public class StatusCodeErrorMessageResult : IHttpActionResult
    {
        /// <summary>
        /// Passed to CreateResponse so content negotiation uses the controller's formatters; it may
        /// be null because only request and error are checked.
        /// </summary>
        private readonly HttpConfiguration configuration;

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusCodeErrorMessageResult"/> class.
		/// </summary>
		/// <param name="statusCode">Http StatusCode value.</param>
		/// <param name="message">The error message.</param>
		/// <param name="request">The <see cref="HttpRequestMessage"/> that caused the error.</param>
		/// <param name="configuration">The <see cref="HttpConfiguration"/> associated with the environment.</param>
		public StatusCodeErrorMessageResult(HttpStatusCode statusCode, string message, HttpRequestMessage request, HttpConfiguration configuration) : this(statusCode, new Error(statusCode, message), request, configuration)
        {
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusCodeErrorMessageResult"/> class.
        /// </summary>
        /// <param name="statusCode">Http StatusCode value.</param>
        /// <param name="error">The error message.</param>
        /// <param name="request">The <see cref="HttpRequestMessage"/> that caused the error.</param>
        /// <param name="configuration">The <see cref="HttpConfiguration"/> associated with the environment.</param>
        /// <see cref="System.Exception"/>
        public StatusCodeErrorMessageResult(HttpStatusCode statusCode, Error error, HttpRequestMessage request, HttpConfiguration configuration)
        {
            // Request is required because ExecuteAsync builds the reply from it; failing here
            // surfaces the problem at creation rather than at execution.
            if (request == null)
            {
                throw new System.ArgumentNullException("request");
            }

            if (error == null)
            {
                throw new System.ArgumentNullException("error");
            }

            // Assignments follow the null checks so a rejected argument leaves no partially built
            // instance.
            Request = request;
            this.configuration = configuration;
            StatusCode = statusCode;
            Error = error;
            // Forces the envelope code to match the HTTP status, so an Error built with code 500
            // but passed with NotFound serializes with 404; this mutates the caller's Error.
            Error.Code = (int)statusCode;
            // The Response wraps the same Error object, so later changes to Error appear in the
            // serialized body.
            Response = new Response(Error);
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusCodeErrorMessageResult"/> class.
		/// </summary>
		/// <param name="statusCode">Http StatusCode value.</param>
		/// <param name="message">The error message.</param>
		/// <param name="controller">The ApiController context.</param>
		public StatusCodeErrorMessageResult(HttpStatusCode statusCode, string message, ApiController controller) : this(statusCode, new Error(statusCode, message), controller)
        {
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusCodeErrorMessageResult"/> class.
        /// </summary>
        /// <param name="statusCode">Http StatusCode value.</param>
        /// <param name="error">The error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <see cref="System.Exception"/>
        public StatusCodeErrorMessageResult(HttpStatusCode statusCode, Error error, ApiController controller)
            :this(statusCode, error, controller.Request, controller.Configuration)
        {
        }

		/// <summary>
		/// Gets the status code.
		/// </summary>
		public HttpStatusCode StatusCode { get; private set; }

		/// <summary>
		/// Gets the error describing the cause for the exception.
		/// </summary>
		public Error Error { get; private set; }

		/// <summary>
		/// Gets the <see cref="System.Net.Http.HttpRequestMessage"/> that caused the exception.
		/// </summary>
		public HttpRequestMessage Request { get; private set; }

		/// <summary>
		/// Gets the <see cref="Response"/> returned when this instance is returned by an action method including
		///  <see cref="MelvaBex.Net.Http.DataEnvelope.Response.Id"/> and <see cref="MelvaBex.Net.Http.DataEnvelope.Response.Context"/> information.
		/// </summary>
		public Response Response { get; private set; }

		/// <summary>
		/// Creates the response message and returns it as a completed task.
		/// </summary>
		/// <param name="cancellationToken">A cancellation token. This parameter is ignored.</param>
		/// <returns>A completed task.</returns>
		public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Creation is synchronous, so the token is never observed and the task is already
            // complete when returned.
            return Task.FromResult(Request.CreateResponse(StatusCode, Response, configuration));
        }
	}
}
