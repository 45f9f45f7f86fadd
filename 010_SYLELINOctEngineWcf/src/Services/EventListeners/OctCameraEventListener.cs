/*
 * Relays one chosen event of an OCT camera to a session's event agent. The constructor attaches a
 * handler for that event, the handler forwards it through the base class's ReportEvent, and
 * OnDispose detaches it.
 */
using System;

using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
	internal class OctCameraEventListener : BaseEventListener
	{
		private OctCameraEventType _eventType;
		private IOctCamera _instance;

		internal OctCameraEventListener(
			SessionEventAgent sessionEventAgent,
			IOctCamera instance,
			OctCameraEventType eventType )
			: base( sessionEventAgent, InstanceType.OctCamera )
		{
			_eventType = eventType;
			_instance = instance;

			// Only Started is supported; any other event type throws before a handler is attached.
			switch ( _eventType )
			{
				case OctCameraEventType.Started:
					_instance.Started += new EventHandler<EventArgs>( Started );
					break;
				default:
					throw new NotImplementedException();
			}
		}

		private void Unsubscribe()
		{
			if ( _instance == null )
				return;

			switch ( _eventType )
			{
				case OctCameraEventType.Started:
					_instance.Started -= Started;
					break;
			}
		}

		private void Started( Object sender, EventArgs args )
		{
			//No Arguments
			ReportEvent();
		}

		#region BaseEventListener Members

		internal override int EventTypeId
		{
			get { return (Int32)_eventType; }
		}

		internal override int InstanceId
		{
			// Always 0, so a listener is identified by its event type alone.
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
