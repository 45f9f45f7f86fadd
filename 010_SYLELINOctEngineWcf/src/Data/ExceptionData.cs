/*
 * Turns an exception chain into nested serializable records and back again. Each level is rebuilt
 * as a plain System.Exception, so the original exception types are not kept.
 */
using System;
using System.Runtime.Serialization;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ExceptionData
    {
        [DataMember]
        public string HelpLink { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        /// <summary>
        /// Private but still a data member, so the nested chain is serialized while callers cannot
        /// reach it.
        /// </summary>
        [DataMember]
        private ExceptionData InnerException { get; set; }

        public ExceptionData(Exception exception)
        {
            HelpLink = exception.HelpLink;
            Message = exception.Message;
            Source = exception.Source;
            StackTrace = exception.StackTrace;
            if (exception.InnerException != null)
            {
                InnerException = new ExceptionData(exception.InnerException);
            }
        }

        public Exception ToException()
        {
            Exception innerException = null;
            if (InnerException != null) innerException = InnerException.ToException();
            var exception = new Exception(Message, innerException);
            exception.HelpLink = HelpLink;
            // Exception.StackTrace cannot be assigned, so the remote trace is appended to Source
            // after a newline: Source "Engine" with trace "at Run()" gives "Engine\nat Run()".
            exception.Source = Source + "\n" + StackTrace;
            return exception;
        }
    }
}
