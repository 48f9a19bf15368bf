/*
 * Carries an image pyramid operation's outcome across a data contract; only the exception's text
 * is serialized, because the Exception property has no DataMember attribute.
 */
using System;
using System.Runtime.Serialization;
using Rendario.Stitching.Algorithms;

namespace Rendario.Stitching.ServiceInterfaces
{
    [DataContract]
    public class ImagePyramidResults
    {
        private Exception exception;

        public Exception Exception
        {
            get
            {
                return exception;
            }
            set
            {
                // Only a changed reference updates the message: null clears it, otherwise ToString
                // captures the type, message and stack trace.
                if (exception != value)
                {
                    exception = value;

                    if (exception == null)
                    {
                        ExceptionMessage = null;
                    }
                    else
                    {
                        ExceptionMessage = exception.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// After deserialization this text survives while Exception stays null.
        /// </summary>
        [DataMember]
        public string ExceptionMessage
        {
            get;
            private set;
        }
    }
}
