namespace MelvaBex.Net.Http.DataEnvelope
{
    using System.Collections.Generic;
	using System.Net;

    /// <summary>
    /// Error messages returned to the client.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Created in every constructor path, so Errors is never null unless a subclass bypasses
        /// the constructors.
        /// </summary>
        private List<ErrorDetail> details;

        /// <summary>
        /// Initializes an error instance using Http returns code (500).
        /// </summary>
        public Error() : this(500)
        {
        }

        /// <summary>
        /// Initializes an error instance using the given error code.
        /// </summary>
        /// <param name="code">The error code.</param>
        public Error(int code) : this(code, null)
        {

        }

        /// <summary>
        /// Initializes an error instance using the given Http status code.
        /// </summary>
        /// <param name="code">The Http status code.</param>
        public Error(HttpStatusCode code) : this((int)code)
        {
            
        }

        /// <summary>
        /// Initializes an error instance using the given Http status code and message.
        /// </summary>
        /// <param name="code">The Http status code.</param>
        /// <param name="message">The error message.</param>
        public Error(HttpStatusCode code, string message) : this((int)code, message)
        {
            
        }

        /// <summary>
        /// Initializes an error instance using the given error code and message.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="message">The error message.</param>
        public Error(int code, string message)
        {
            // Code is not validated; any int is accepted, and a result class later overwrites it
            // with the HTTP status.
            Code = code;
            Message = message;
            details = new List<ErrorDetail>();

            // A non-null message is recorded twice, once as Message and once as the first detail;
            // an empty string still counts as a message and adds an empty detail.
            if (message != null)
            {
                AddDetail(message);
            }
        }

        /// <summary>
        /// Gets or sets the code associated with error.
        /// </summary>
        /// <value>The error code.</value>
        public int Code { get; set; }

        /// <summary>
        /// Gets the rerror description.
        /// </summary>
        /// <value>The error message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets the list of <see cref="ErrorDetail"/> describing the erroring environment.
        /// </summary>
        /// <value>The list of <see cref="ErrorDetail"/> associated with this error.</value>
        public IList<ErrorDetail> Errors { get { return details; } }

        /// <summary>
        /// Adds a <see cref="ErrorDetail"/> to the <see cref="Errors"/> collection.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The current <see cref="Error"/></returns>
        public Error AddDetail(string message)
        {
            // Every AddDetail overload returns this so calls can be chained, for example new
            // Error(400, "bad").AddDetail("name", "required", "Name is missing") leaves two
            // details in insertion order.
            Errors.Add(new ErrorDetail(message));
            return this;
        }

        /// <summary>
        /// Adds a <see cref="ErrorDetail"/> to the <see cref="Errors"/> collection.
        /// </summary>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <returns>The current <see cref="Error"/></returns>
        public Error AddDetail(string reason, string message)
        {
            Errors.Add(new ErrorDetail(reason, message));
            return this;
        }

        /// <summary>
        /// Adds a <see cref="ErrorDetail"/> to the <see cref="Errors"/> collection.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <returns>The current <see cref="Error"/></returns>
        public Error AddDetail(string domain, string reason, string message)
        {
            Errors.Add(new ErrorDetail(domain, reason, message));
            return this;
        }

        /// <summary>
        /// Adds a <see cref="ErrorDetail"/> to the <see cref="Errors"/> collection.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <param name="location">Where the error occurred.</param>
        /// <param name="locationType">TThe type of error.</param>
        /// <returns>The current <see cref="Error"/></returns>
        public Error AddDetail(string domain, string reason, string message, string location, string locationType)
        {
            Errors.Add(new ErrorDetail(domain, reason, message, location, locationType));
            return this;
        }

        /// <summary>
        /// Adds a <see cref="ErrorDetail"/> to the <see cref="Errors"/> collection.
        /// </summary>
        /// <param name="errordetail">The <see cref="ErrorDetail"/> instance.</param>
        /// <returns>The current <see cref="Error"/></returns>
        public Error AddDetail(ErrorDetail errordetail)
        {
            // No null check: a null errordetail is stored as a null entry in Errors and serialized
            // that way.
            Errors.Add(errordetail);
            return this;
        }
    }
}
