using System;

namespace Quabevel.USB
{
	/// <summary>
	/// lucamexception inherits from the standard Exception class.  It is used to return both native API and 
	/// .Net exceptions back to the caller.
	/// </summary>
	public class LucamException: System.Exception{

		public LucamNative.LucamError lucamError;	//!< Lucam error code

        public LucamException(LucamNative.LucamError errorCode, string message = null)
            : base(message)
        {
			lucamError = errorCode;
		}

        /// <summary>
        /// Looks up the last error recorded for the camera handle h to use as the code.
        /// </summary>
        public LucamException(IntPtr h, string message = null)
            : this(LucamNative.LucamGetLastErrorForCamera(h), message)
        {
        }
        
        override public string Message
        {
            get
            {
                // Appends the native error code to whatever message was given, including a null
                // one.
                return base.Message + " (error: " + lucamError.Format() + ")";
            }
        }

        override public string ToString()
        {
	        return base.ToString() + "\r\n\r\n" + Data.Format("\r\n");
        }

	}
    

}
