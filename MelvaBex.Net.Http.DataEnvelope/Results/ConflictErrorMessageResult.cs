namespace MelvaBex.Net.Http.DataEnvelope.Results
{
    using System.Net;
    using System.Web.Http;

    /// <summary>
    /// Conflict (409) error result type.
    /// </summary>
    public class ConflictErrorMessageResult : StatusCodeErrorMessageResult
    {
        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.Conflict"/>.</remarks>
        /// <param name="message">The error message.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="ConflictErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public ConflictErrorMessageResult(string message, ApiController controller) : this(new Error(HttpStatusCode.Conflict, message), controller)
        {
        }

        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <remarks>Helper using translation of the <see cref="HttpStatusCode.Conflict"/>.</remarks>
        /// <param name="error">The Error instance.</param>
        /// <param name="controller">The ApiController context.</param>
        /// <returns>An instance of <see cref="ConflictErrorMessageResult"/></returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public ConflictErrorMessageResult(Error error, ApiController controller) : base(HttpStatusCode.Conflict, error, controller)
        {
        }
    }
}
