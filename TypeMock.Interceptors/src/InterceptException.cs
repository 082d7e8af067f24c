using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace TypeMock.Interceptors
{
    /// <summary>
    /// Represents errors that occur during Typemock Interceptors runtime.
    /// </summary>
    [Serializable]
    public class InterceptException : Exception
    {
        #region insane

        public delegate void ExceptionCreatedHandler(Exception exception);
        static ExceptionCreatedHandler ExceptionCreatedEvent;

        public static event ExceptionCreatedHandler ExceptionCreated
        {
            // Synchronized on a static accessor locks on the type, so concurrent subscribers
            // cannot lose each other's handler in the delegate combine.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ExceptionCreatedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ExceptionCreatedEvent -= value;
            }
        }
        public void OnExceptionCreated()
        {
            // The field is read once into a local, so an unsubscribe on another thread cannot
            // make the invoke hit null.
            ExceptionCreatedHandler handler = ExceptionCreatedEvent;
            if (handler != null)
              handler(this);
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InterceptException"/> class.
        /// </summary>        
        public InterceptException()
        {
            // Every constructor raises the event, so listeners hear about each instance whether or
            // not it is ever thrown.
            OnExceptionCreated();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InterceptException"/> 
        /// class with a specified error message
        /// </summary>        
        /// <param name="message">Message describing the exception.</param>

        public InterceptException(String message)
            : base(message)
        {
            OnExceptionCreated();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InterceptException"/> 
        /// class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>        
        /// <param name="message">Message describing the exception. </param>
        /// <param name="inner">The inner exception reference.</param>
        public InterceptException(String message, Exception inner)
            : base(message, inner)
        {
            OnExceptionCreated();

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="InterceptException"/> class with 
        /// serialized data.
        /// </summary>        
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">An object that contains contextual information about the source or destination.</param>        
        protected InterceptException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
            // Deserializing an instance also counts as creation, so listeners are notified again
            // for a copy that crossed a serialization boundary.
            OnExceptionCreated();

        }
    }
}
