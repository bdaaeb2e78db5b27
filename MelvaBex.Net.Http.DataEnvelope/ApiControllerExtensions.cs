namespace MelvaBex.Net.Http.DataEnvelope
{
    using System.Net;
    using System.Web.Http;

    using Results;

    /// <summary>
    /// Glue to meet the exact usage of framework <see cref="ApiController"/>.
    /// </summary>
    public static class ApiControllerExtensions
    {
        /// <summary>
        /// Creates an <see cref="StatusCodeErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="StatusCodeErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static StatusCodeErrorMessageResult StatusCodeError(this ApiController controller, HttpStatusCode statusCode, string message)
        {
            // Forwards to Response so that extension and static call paths build the same
            // envelope; the controller supplies both the request and the configuration.
            return Response.StatusCodeError(statusCode, message, controller);
        }

        /// <summary>
        /// Creates an <see cref="StatusCodeErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="StatusCodeErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static StatusCodeErrorMessageResult StatusCodeError(this ApiController controller, HttpStatusCode statusCode, Error error)
        {
            // The given error's Code is overwritten with statusCode by the result's constructor,
            // so callers need not keep the two in step.
            return Response.StatusCodeError(statusCode, error, controller);
        }

        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="BadRequestErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static BadRequestErrorMessageResult BadRequestError(this ApiController controller, string message)
        {
            // A null message yields an Error with code 400 and an empty detail list, since Error
            // adds a detail only for a non-null message.
            return Response.BadRequest(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="BadRequestErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="BadRequestErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static BadRequestErrorMessageResult BadRequestError(this ApiController controller, Error error)
        {
            // The error instance is not copied: its Code becomes 400 and the caller's object is
            // the one serialized.
            return Response.BadRequest(error, controller);
        }

        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="ConflictErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static ConflictErrorMessageResult ConflictError(this ApiController controller, string message)
        {
            // Builds a 409 envelope whose single detail repeats the message.
            return Response.Conflict(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="ConflictErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="ConflictErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static ConflictErrorMessageResult ConflictError(this ApiController controller, Error error)
        {
            return Response.Conflict(error, controller);
        }

        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="NotFoundErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static NotFoundErrorMessageResult NotFoundError(this ApiController controller, string message)
        {
            // Builds a 404 envelope whose single detail repeats the message.
            return Response.NotFound(message, controller);
        }

        /// <summary>
        /// Creates an <see cref="NotFoundErrorMessageResult"/>.
        /// </summary>
        /// <returns>An <see cref="NotFoundErrorMessageResult"/>.</returns>
        /// <see cref="System.Web.Http.ApiController"/>
        public static NotFoundErrorMessageResult NotFoundError(this ApiController controller, Error error)
        {
            return Response.NotFound(error, controller);
        }
    }
}
