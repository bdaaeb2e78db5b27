namespace MelvaBex.Net.Http.DataEnvelope.Results
{
    using System.Net;
    using System.Web.Http;

    /// <summary>
    /// Bad Request (400) error result type.
    /// </summary>
    public class BadRequestErrorMessageResult : StatusCodeErrorMessageResult
    {
        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.BadRequest"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="BadRequestErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public BadRequestErrorMessageResult(string message, ApiController controller) : this(new Error(HttpStatusCode.BadRequest, message), controller)
        {
        }

        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.BadRequest"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="BadRequestErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public BadRequestErrorMessageResult(Error error, ApiController controller) : base(HttpStatusCode.BadRequest, error, controller)
        {
        }
    }
}
