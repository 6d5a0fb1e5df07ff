/*
 * Copies an exception's message and stack trace, and then its chain of inner exceptions, into a
 * data contract that DataContractSerializer can write. The exception's type and any other
 * properties are not carried over.
 */
using System;
using System.Runtime.Serialization;

namespace aFx
{
    [DataContract]
    public class SerializableException
    {
        public SerializableException(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            Message = ex.Message;
            StackTrace = ex.StackTrace;
            // The constructor calls itself on each inner exception in turn. An exception with two
            // nested causes therefore becomes three linked objects, and the last one has a null
            // InnerException.
            if (ex.InnerException != null)
            {
                InnerException = new SerializableException(ex.InnerException);
            }
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [DataMember]
        public SerializableException InnerException { get; set; }
    }
}
