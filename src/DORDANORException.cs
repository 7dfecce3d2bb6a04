namespace DORDANOR
{
    using System;

    /// <summary>
    /// Defines the <see cref="DORDANORException" />
    /// </summary>
    public class DORDANORException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DORDANORException"/> class.
        /// </summary>
        /// <param name="message">The message<see cref="string"/></param>
        public DORDANORException(string message) : base(message)
        { }
    }
}
