namespace MelvaBex.Net.Http.DataEnvelope
{
    using System;
	using System.Net;
	using System.Net.Http;

    using Results;

    /// <summary>
    /// Base envelope carrying only metadata and an optional error; the generic Response&lt;T&gt;
    /// used by Ok and Created adds the data payload.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Initializes an empty <see cref="Response"/> instance.
        /// </summary>
        public Response()
        {
        }

        /// <summary>
        /// Routes an error to the correct client.
        /// </summary>
        /// <param name="error">The source of the error.</param>
        public Response(Error error)
        {
            // Id, ApiVersion and Context are left null; the error results only fill in Error.
            Error = error;
        }

        /// <summary>
        /// Gets or sets the source of the error.
        /// </summary>
        /// <value>The error.</value>
        public Error Error { get; set; }

        /// <summary>
        /// Gets interface version string.
        /// </summary>
        /// <value>The api version.</value>
        public string ApiVersion { get; set; }

        /// <summary>
        /// Gets or sets value identifying the <see cref="Response"/>.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets value identifying routing information.
        /// </summary>
        /// <value>The id.</value>
        public string Context { get; set; }

        /// <summary>
        /// Creates a response from an instance of T.
        /// </summary>
        /// <param name="content">The object.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <typeparam name="T">The type of the wrapped object.</typeparam>
        /// <returns>An instance of <see cref="OkNegotiatedContentResult{Response}"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static System.Web.Http.Results.OkNegotiatedContentResult<Response<T>>  Ok<T>(T content, System.Web.Http.ApiController controller)
        {
            // Wraps content in Response<T> so success bodies share the envelope shape with error
            // bodies; content may be null and is wrapped as is.
            return new System.Web.Http.Results.OkNegotiatedContentResult<Response<T>>(new Response<T>(content), controller);
        }

        /// <summary>
        /// Creates a response from an instance of T.
        /// </summary>
        /// <param name="content">The object.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <typeparam name="T">The type of the wrapped object.</typeparam>
        /// <returns>An instance of <see cref="CreatedNegotiatedContentResult{Response}"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static System.Web.Http.Results.CreatedNegotiatedContentResult<Response<T>> Created<T>(T content, System.Web.Http.ApiController controller)
        {
            // An empty relative Uri is used as the location, so the Created result carries no
            // meaningful Location target.
            return new System.Web.Http.Results.CreatedNegotiatedContentResult<Response<T>>(new Uri(string.Empty, UriKind.RelativeOrAbsolute), new Response<T>(content), controller);
        }

        /// <summary>
        /// Creates a response from an instance of T.
        /// </summary>
        /// <param name="location">The URL</param>
        /// <param name="content">The object.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <typeparam name="T">The type of the wrapped object.</typeparam>
        /// <returns>An instance of <see cref="CreatedNegotiatedContentResult{Response}"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static System.Web.Http.Results.CreatedNegotiatedContentResult<Response<T>> Created<T>(string location, T content, System.Web.Http.ApiController controller)
        {
            return new System.Web.Http.Results.CreatedNegotiatedContentResult<Response<T>>(new Uri(location, UriKind.RelativeOrAbsolute), new Response<T>(content), controller);
        }

        /// <summary>
        /// Creates a <see cref="StatusCodeErrorMessageResult"/>.
        /// </summary>
        /// <param name="statusCode">The Http status code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="StatusCodeErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static StatusCodeErrorMessageResult StatusCodeError(HttpStatusCode statusCode, string message, System.Web.Http.ApiController controller)
        {
            // The message is turned into an Error whose Code equals (int)statusCode, for example
            // 503 for ServiceUnavailable.
            return new StatusCodeErrorMessageResult(statusCode, message, controller);
        }

        /// <summary>
        /// Creates a <see cref="StatusCodeErrorMessageResult"/>.
        /// </summary>
        /// <param name="statusCode">The Http status code.</param>
        /// <param name="error">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="StatusCodeErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static StatusCodeErrorMessageResult StatusCodeError(HttpStatusCode statusCode, Error error, System.Web.Http.ApiController controller)
        {
            // Any HttpStatusCode is accepted, including success codes, and the response body is
            // always the error envelope.
            return new StatusCodeErrorMessageResult(statusCode, error, controller);
        }

        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.BadRequest"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="BadRequestErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static BadRequestErrorMessageResult BadRequest(string message, System.Web.Http.ApiController controller)
        {
            // Delegates to the 400-specific result type so callers can return a narrower type than
            // StatusCodeErrorMessageResult.
            return new BadRequestErrorMessageResult(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.BadRequest"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="BadRequestErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static BadRequestErrorMessageResult BadRequest(Error error, System.Web.Http.ApiController controller)
        {
            return new BadRequestErrorMessageResult(error, controller);
        }

        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.Conflict"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="ConflictErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static ConflictErrorMessageResult Conflict(string message, System.Web.Http.ApiController controller)
        {
            return new ConflictErrorMessageResult(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.Conflict"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="ConflictErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static ConflictErrorMessageResult Conflict(Error error, System.Web.Http.ApiController controller)
        {
            return new ConflictErrorMessageResult(error, controller);
        }

        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.NotFound"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="NotFoundErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static NotFoundErrorMessageResult NotFound(string message, System.Web.Http.ApiController controller)
        {
            return new NotFoundErrorMessageResult(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.NotFound"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="NotFoundErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static NotFoundErrorMessageResult NotFound(Error error, System.Web.Http.ApiController controller)
        {
            return new NotFoundErrorMessageResult(error, controller);
        }
    }

    /// <summary>
    /// A response envelope carrying the <see cref="Data"/> of a successful call.
    /// </summary>
    /// <typeparam name="T">The type of the wrapped object.</typeparam>
    public class Response<T> : Response
    {
        /// <summary>
        /// Initializes an empty <see cref="Response{T}"/> instance.
        /// </summary>
        public Response()
        {
        }

        /// <summary>
        /// Wraps the data of a response.
        /// </summary>
        /// <param name="data">The datatype based on type parameter <typeparamref name="T"/></param>
        public Response(T data)
        {
            Data = data;
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The <see cref="T"/>.</value>
        public T Data { get; set; }
    }
}
