namespace MelvaBex.Net.Http.DataEnvelope.Results
{
    using System.Net;
    using System.Web.Http;

    /// <summary>
    /// Not Found (404) error result type.
    /// </summary>
    public class NotFoundErrorMessageResult : StatusCodeErrorMessageResult
    {
        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.NotFound"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="NotFoundErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public NotFoundErrorMessageResult(string message, ApiController controller) : this(new Error(HttpStatusCode.NotFound, message), controller)
        {
        }

        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.NotFound"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="NotFoundErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public NotFoundErrorMessageResult(Error error, ApiController controller) : base(HttpStatusCode.NotFound, error, controller)
        {
        }
    }
}
