namespace TcpSerSharp
{
    /// <summary>
    /// Exception that can carry an inner exception in its own field.
    /// </summary>
    public class GenericException : System.Exception
    {
        private System.Exception _exception = null;

        /// <summary>
        /// Constructs a new <code>GenericException</code> instance.
        /// </summary>
        public GenericException()
            : base()
        {
        }

        /// <summary>
        /// Constructs a new <code>GenericException</code> instance with a specified
        /// error message.  
        /// </summary>
        /// <param name="error">error message</param>
        public GenericException(System.String error)
            : base(error)
        {
        }

        /// <summary>
        /// Constructs a new <code>GenericException</code> instance.
        /// </summary>
        /// <param name="error">error message</param>
        /// <param name="t">the inner exception</param>
        public GenericException(System.String error, System.Exception t)
            : base(error, t)
        {
            // The inner exception is also passed to the base constructor, so InnerException
            // carries it.
            _exception = t;
        }
    }
}
