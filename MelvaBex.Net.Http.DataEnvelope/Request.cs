namespace MelvaBex.Net.Http.DataEnvelope
{
    /// <summary>
    /// An instance of a prepresesning envelope
    /// </summary>
    public static class Request
    {
        /// <summary>
        /// Creates an instance of <see cref="Request{T}"/>
        /// </summary>
        /// <typeparam name="T">The type used to receive data.</typeparam>
        /// <param name="content">The datatype used to create <see cref="Request{T}.Data"/></param>
        /// <returns>An instance of <see cref="Request{T}"/></returns>
        public static Request<T> Create<T>(T content)
        {
            // Lets the compiler infer T from content, so callers can write Request.Create(x)
            // instead of naming the type.
            return new Request<T>(content);
        }
    }

    /// <summary>
    /// A pre-processing envelope for an uncommitted request.
    /// </summary>
    public class Request<T>
    {
        /// <summary>
        /// Routes the response to the correct client.
        /// </summary>
        /// <param name="data">The datataype based on type parameter <typeparamref name="T"/>/></param>
        public Request(T data)
        {
            // Context is not set here and stays null until assigned.
            Data = data;
        }

        /// <summary>
        /// Gets or sets piece the <see cref="Data"/>.
        /// </summary>
        /// <value>The <see cref="T"/>.</value>
        public T Data { get; set; }

        /// <summary>
        /// Gets or sets value identifying additional request information.
        /// </summary>
        /// <value>The id.</value>
        public string Context { get; set; }
    }
}
