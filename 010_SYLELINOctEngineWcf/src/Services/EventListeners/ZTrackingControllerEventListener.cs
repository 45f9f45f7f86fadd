/*
 * Relays one chosen event of a Z-tracking controller to a session's event agent. The constructor
 * stores the event type and controller and attaches the matching handler. Events with a payload
 * wrap their argument in an event-data object before ReportEvent, while start and stop are
 * reported with no payload. OnDispose detaches the handler and drops the controller reference.
 */
using System;

using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data.EventTypes;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
	internal class ZTrackingControllerEventListener : BaseEventListener
	{
		private ZTrackingControllerEventType _eventType;
		private IZTrackingController _instance;

		internal ZTrackingControllerEventListener(
			SessionEventAgent sessionEventAgent,
			IZTrackingController instance,
			ZTrackingControllerEventType eventType )
			: base( sessionEventAgent, InstanceType.ZTrackingController )
		{
			_eventType = eventType;
			_instance = instance;

			// Each of the five event types maps to one handler; an unknown type throws
			// NotImplementedException, so construction fails without subscribing anything.
			switch ( _eventType )
			{
				case ZTrackingControllerEventType.ZDiagnosticsReady:
					_instance.ZDiagnosticsReady += new EventHandler<ZTrackingDiagnostics>( ZDiagnositcsReady );
					break;
				case ZTrackingControllerEventType.ZStatusReady:
					_instance.ZStatusReady += new EventHandler<ZTrackingStatus>( ZStatusReady );
					break;
				case ZTrackingControllerEventType.ZTrackingStarted:
					_instance.ZTrackingStarted += new EventHandler( ZTrackingStarted );
					break;
				case ZTrackingControllerEventType.ZTrackingStopped:
					_instance.ZTrackingStopped += new EventHandler( ZTrackingStopped );
					break;
				case ZTrackingControllerEventType.ZTrackingTrace:
					_instance.ZTrackingTrace += new EventHandler<ZTrackerTrace>( ZTrackingTrace );
					break;
				default:
					throw new NotImplementedException();
			}
		}

		private void ZTrackingTrace( object sender, ZTrackerTrace e )
		{
			ZTrackerTraceEventData eData = new ZTrackerTraceEventData( e );
			ReportEvent( eData );
		}

		/// <summary>
		/// Start and stop carry only EventArgs, so nothing is wrapped and the two-flag ReportEvent
		/// overload is used instead.
		/// </summary>
		private void ZTrackingStopped( object sender, EventArgs e )
		{
			//No type Action
			ReportEvent(true, true);
		}

		private void ZTrackingStarted( object sender, EventArgs e )
		{
			//No type Action
			ReportEvent(true, true);
		}

		private void ZStatusReady( object sender, ZTrackingStatus e )
		{
			ZTrackingStatusEventData eData = new ZTrackingStatusEventData( e );
			ReportEvent( eData );
		}

		private void ZDiagnositcsReady( object sender, ZTrackingDiagnostics e )
		{
			ZTrackingDiagnosticsEventData eData = new ZTrackingDiagnosticsEventData( e );
			ReportEvent( eData );
		}

		private void Unsubscribe()
		{
			// The field is null after OnDispose, so a repeated dispose skips detaching.
			if ( _instance == null )
				return;

			// Removing by method group matches the delegate added in the constructor because it is
			// the same method on the same object; a type with no case falls through and does
			// nothing.
			switch ( _eventType )
			{
				case ZTrackingControllerEventType.ZDiagnosticsReady:
					_instance.ZDiagnosticsReady -= ZDiagnositcsReady;

					break;
				case ZTrackingControllerEventType.ZStatusReady:
					_instance.ZStatusReady -= ZStatusReady;
					break;
				case ZTrackingControllerEventType.ZTrackingStarted:
					_instance.ZTrackingStarted -= ZTrackingStarted;
					break;
				case ZTrackingControllerEventType.ZTrackingStopped:
					_instance.ZTrackingStopped -= ZTrackingStopped;
					break;
				case ZTrackingControllerEventType.ZTrackingTrace:
					_instance.ZTrackingTrace -= ZTrackingTrace;
					break;
			}
		}

		#region BaseEventListener Members

		internal override int EventTypeId
		{
			get { return (Int32)_eventType; }
		}

		internal override int InstanceId
		{
			// Always 0, so only the event type tells listeners of this controller apart.
			get { return (Int32)0; }
		}

		protected override void OnDispose()
		{
			Unsubscribe();
			_instance = null;
		}

		#endregion
	}
}
