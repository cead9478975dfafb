/*
 * An exception carrying a numeric error code. The base message combines the code with the text.
 */
using System;

namespace ETModel
{
    [Serializable]
    public class RpcException : Exception
    {
        /// <summary>
        /// The error code given to the constructor.
        /// </summary>
        public int Error { get; private set; }

        /// <summary>
        /// The message without the code, as an error reply carries it.
        /// </summary>
        public string Text { get; private set; }

        public RpcException(int error, string message)
            : base($"Error: {error} Message: {message}")
        {
            this.Error = error;
            this.Text = message;
        }

        /// <summary>
        /// Same as above, but it also keeps the causing exception as the inner exception.
        /// </summary>
        public RpcException(int error, string message, Exception e)
            : base($"Error: {error} Message: {message}", e)
        {
            this.Error = error;
            this.Text = message;
        }
    }
}
