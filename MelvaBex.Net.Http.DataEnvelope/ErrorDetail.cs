namespace MelvaBex.Net.Http.DataEnvelope
{
    /// <summary>
    /// Holds specific details an <see cref="Error"/>. The value field is optional.
    /// </summary>
    public class ErrorDetail
    {
        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="message">The message.</param>
        public ErrorDetail(string message) : this(null, null, message, null, null)
        {
        }

        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        public ErrorDetail(string reason, string message) : this(null, reason, message, null, null)
        {
        }

        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        public ErrorDetail(string domain, string reason, string message) : this(domain, reason, message, null, null)
        {
        }

        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <param name="location">Where the error occurred.</param>
        /// <param name="locationType">The type of error.</param>
        public ErrorDetail(string domain, string reason, string message, string location, string locationType)
            : this(domain, reason, message, location, locationType, null, null)
        {
        }

        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <param name="location">Where the error occurred.</param>
        /// <param name="locationType">The type of error.</param>
        /// <param name="extendedHelp">The extended help documentation URL</param>
        public ErrorDetail(string domain, string reason, string message, string location, string locationType, string extendedHelp)
            : this(domain, reason, message, location, locationType, extendedHelp, null)
        {
        }

        /// <summary>
        /// Initializes the <see cref="ErrorDetail"/> instance.
        /// </summary>
        /// <param name="domain">The domain of the error.</param>
        /// <param name="reason">The reason for the error.</param>
        /// <param name="message">The message.</param>
        /// <param name="location">Where the error occurred.</param>
        /// <param name="locationType">The type of error.</param>
        /// <param name="extendedHelp">The extended help documentation URL</param>
        /// <param name="sendReport">A URL to the error report form.</param>
        public ErrorDetail(string domain, string reason, string message, string location, string locationType, string extendedHelp, string sendReport)
        {
            // All overloads funnel here, so any field left out by a shorter overload stays null
            // rather than empty.
            Domain = domain;
            // Reason, Domain, Location and LocationType are free text; nothing here restricts them
            // to a fixed vocabulary.
            Reason = reason;
            Message = message;
            Location = location;
            LocationType = locationType;
            // ExtendedHelp and SendReport are plain strings, never parsed as URIs, so malformed
            // values pass through unchanged.
            ExtendedHelp = extendedHelp;
            SendReport = sendReport;
        }

        /// <summary>
        /// Gets or sets the domain of the error.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the reason for the error.
        /// </summary>
        /// <value>The reason.</value>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the message describing the error.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a location indicator pointing to the error source.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the type of the location identifier.
        /// </summary>
        /// <value>The type of the location.</value>
        public string LocationType { get; set; }

        /// <summary>
        /// Gets or sets the extended help documentation URL.
        /// </summary>
        /// <value>The extended help.</value>
        public string ExtendedHelp { get; set; }

        /// <summary>
        /// Gets or sets the URL to send error report.
        /// </summary>
        /// <value>The send report.</value>
        public string SendReport { get; set; }
    }
}
