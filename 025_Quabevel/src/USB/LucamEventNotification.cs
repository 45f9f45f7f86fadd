namespace Quabevel.USB
{
	public class LucamEventNotification
	{
		/// <summary>
		/// Only the field exists here; the code sets no scale or range for it.
		/// </summary>
		public int Severity;	//!< The severity of the event.
		public string Message;	// display-able, such as in a notification/alert, tooltip, or event log
	}
}
