/*
 * Keeps one client's connection to the OCT server: a set of per-service proxy wrappers built from
 * one binding code, a server-assigned session id, and the delivery of that session's events to
 * registered client instances. Connect first tears down any previous connection. It then opens
 * every proxy and asks the session service for an id. After that it receives events either through
 * a server callback subscription or through a background polling loop, and Disconnect reverses
 * these steps and closes the server session. The polling loop alternates a worker that only sleeps
 * out the rest of the poll interval with a completion handler that fetches events since the last
 * seen tick and restarts the same worker. Polled events and those forwarded by the callback
 * handler both end in ReportEvent, which hands each one to a snapshot of the registered instances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SYLELIN.OctEngine.Wcf.Data;
using System.Windows;
using System.ComponentModel;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;
using SYLELIN.OctEngine.ConnectionManager.Properties;

namespace SYLELIN.OctEngine.ConnectionManager
{
	/// <summary>
	///   Represents the OCT client connection to the central OCT server.
	/// </summary>
	public sealed class ClientSession : IDisposable
	{
		#region Private members

		/// <summary>
		/// Counts per packed instance/event key; all access goes through TrackActiveEvents under a
		/// lock on this dictionary.
		/// </summary>
		Dictionary<int, int> _activeEventTally = new Dictionary<int, int>();
		/// <summary>
		/// Server-assigned id, -1 while no server session is open; Disconnect calls CloseSession
		/// only when it is zero or above.
		/// </summary>
		int _sessionId = -1;
		/// <summary>
		/// Highest tick seen among polled events; DoRemoteEvents sends it as the starting point of
		/// the next fetch.
		/// </summary>
		long _lastEventTick = -1; // Grab all of the events

		AcquisitionControllerProxyWrapper _acquisitionControllerProxyWrapper;
		AcquisitionDataProxyWrapper _acquisitionDataProxyWrapper;
		DiagnosticProxyWrapper _diagnosticProxyWrapper;
		MotorProxyWrapper _motorProxyWrapper;
		OperationProxyWrapper _operationProxyWrapper;
		SessionProxyWrapper _sessionProxyWrapper;
		SessionEventProxyWrapper _sessionEventProxyWrapper;
		LargeDataProxyWrapper _largeDataProxyWrapper;
		/// <summary>
		/// Receives frame data copied from the host; created once in the constructor and kept
		/// across every Connect and Disconnect.
		/// </summary>
		LargeDataDeliveryDepot _largeDataDeliveryDepot;
		ImageSettingsProxyWrapper _imageSettingsProxyWrapper;
		ChinrestProxyWrapper _chinrestProxyWrapper;
		FixationDeviceProxyWrapper _fixationDeviceProxyWrapper;
		IrisIlluminationProxyWrapper _irisIlluminationProxyWrapper;
		SldProxyWrapper _sldProxyWrapper;
		FirmwareControllerProxyWrapper _firmwareControllerProxyWrapper;
		OctCameraProxyWrapper _octCameraProxyWrapper;
		OctEngineParametersProxyWrapper _octEngineParametersProxyWrapper;
		OctPatternDataProxyWrapper _octPatternDataProxyWrapper;
		ScanDataProxyWrapper _scanDataProxyWrapper;
		ZTrackingControllerProxyWrapper _zTrackingControllerProxyWrapper;
		/// <summary>
		/// Null whenever polling is off; IsPollingEvents tests exactly this field, and the
		/// completion handler compares its sender with it to tell a current pass from a stopped
		/// one.
		/// </summary>
		BackgroundWorker _backgroundWorkerEventsPump;
		/// <summary>
		/// Receivers of every reported event, and also the lock object shared by registration and
		/// the snapshot in ReportEvent.
		/// </summary>
		List<BaseClientInstance> _clientInstances = new List<BaseClientInstance>();
		/// <summary>
		/// Runs from the end of one sleep to the start of the next, so time spent fetching and
		/// dispatching is subtracted from the next sleep.
		/// </summary>
		System.Diagnostics.Stopwatch _stopwatchEventsProcessing = new System.Diagnostics.Stopwatch();
		/// <summary>
		/// Set once in the constructor, so every Connect and Disconnect on this instance uses the
		/// same delivery mode.
		/// </summary>
		bool _useCallbackEvents;
		/// <summary>
		/// Holds BindingCode.None from the start of Disconnect until the next Connect stores the
		/// new code.
		/// </summary>
		BindingCode _bindingCode;

		#endregion

		#region Constructors and destructors

		public ClientSession(BindingCode bindingCode, bool useCallbackEvents)
		{
			_largeDataDeliveryDepot = new LargeDataDeliveryDepot();
			_largeDataDeliveryDepot.PreallocateMemoryBlocks(4400000L, 1);
			_largeDataDeliveryDepot.PreallocateMemoryBlocks(1100000L, 3);

			// Must be set before Connect, which picks subscription or polling from it.
			_useCallbackEvents = useCallbackEvents;

			Connect(bindingCode);
		}

		/// <summary>
		/// Calling Disconnect first makes Connect usable for reconnecting. Old proxies are
		/// disposed, the old server session is closed and polling or the subscription stops before
		/// the new ones are created. On the constructor's first call every field is still null and
		/// _sessionId is -1, so that Disconnect only clears the binding code and the Versions
		/// registration.
		/// </summary>
		public void Connect(BindingCode bindingCode)
		{
			Disconnect();
			_bindingCode = bindingCode;

			_acquisitionControllerProxyWrapper = new AcquisitionControllerProxyWrapper(bindingCode);
			_acquisitionDataProxyWrapper = new AcquisitionDataProxyWrapper(bindingCode);
			_diagnosticProxyWrapper = new DiagnosticProxyWrapper(bindingCode);
			_largeDataProxyWrapper = new LargeDataProxyWrapper(bindingCode);
			_motorProxyWrapper = new MotorProxyWrapper(bindingCode);
			_imageSettingsProxyWrapper = new ImageSettingsProxyWrapper(bindingCode);
			_operationProxyWrapper = new OperationProxyWrapper(bindingCode);
			_sessionProxyWrapper = new SessionProxyWrapper(bindingCode);
			_chinrestProxyWrapper = new ChinrestProxyWrapper(bindingCode);
			_fixationDeviceProxyWrapper = new FixationDeviceProxyWrapper(bindingCode);
			_irisIlluminationProxyWrapper = new IrisIlluminationProxyWrapper(bindingCode);
			_sldProxyWrapper = new SldProxyWrapper(bindingCode);
			_firmwareControllerProxyWrapper = new FirmwareControllerProxyWrapper(bindingCode);
			_octCameraProxyWrapper = new OctCameraProxyWrapper(bindingCode);
			_octEngineParametersProxyWrapper = new OctEngineParametersProxyWrapper(bindingCode);
			_octPatternDataProxyWrapper = new OctPatternDataProxyWrapper(bindingCode);
			_scanDataProxyWrapper = new ScanDataProxyWrapper(bindingCode);
			_zTrackingControllerProxyWrapper = new ZTrackingControllerProxyWrapper(bindingCode);

			// The id is needed before events are set up, since Subscribe and every polling fetch
			// pass it to the server. If this call throws, the wrappers already created stay
			// assigned and are released by the next Disconnect.
			_sessionId = _sessionProxyWrapper.GetSessionId();
			// A new server session (a restarted host counts its ticks from its own start) starts from all of its events.
			_lastEventTick = -1;

			if (_useCallbackEvents)
			{
				_sessionEventProxyWrapper = new SessionEventProxyWrapper(bindingCode, this);
				_sessionEventProxyWrapper.Subscribe(_sessionId);
			}
			else
			{
				StartEventsPolling();
			}

			// Registered only after the session and its event source exist; Disconnect registers
			// null in its place.
			Versions.RegisterClientSession(this);
		}

		/// <summary>
		/// Starts polling the server for events in the background.
		/// </summary>
		public void StartEventsPolling()
		{
			// Keeps a second call from starting a parallel worker and a second loop.
			if (IsPollingEvents)
				return;

			// Creation code
			_backgroundWorkerEventsPump = new BackgroundWorker();
			// StopEventsPolling cancels a worker that is busy, which one without this setting refuses with an exception.
			_backgroundWorkerEventsPump.WorkerSupportsCancellation = true;
			// DoWork only sleeps; the event fetch runs in the completion handler, which then
			// reruns this same worker, so one worker drives the whole loop.
			_backgroundWorkerEventsPump.DoWork += new DoWorkEventHandler(_backgroundWorkerEventsPump_DoWork);
			_backgroundWorkerEventsPump.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorkerEventsPump_RunWorkerCompleted);
			_backgroundWorkerEventsPump.RunWorkerAsync();
			// Start leaves a running stopwatch's elapsed time in place, so if it kept running
			// since an earlier loop, the first pass can skip its sleep.
			_stopwatchEventsProcessing.Start();
		}

		/// <summary>
		/// Stops polling the server for events.
		/// </summary>
		public void StopEventsPolling()
		{
			// Returns at once when no worker exists, so Disconnect can call it in any state.
			if (_backgroundWorkerEventsPump == null)
				return;

			// Removal code
			_backgroundWorkerEventsPump.DoWork -= new DoWorkEventHandler(_backgroundWorkerEventsPump_DoWork);
			// A new delegate for the same method and target compares equal, so -= removes the
			// handlers added in StartEventsPolling.
			_backgroundWorkerEventsPump.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_backgroundWorkerEventsPump_RunWorkerCompleted);
			// CancelAsync only sets CancellationPending, which DoWork never reads, so a sleeping
			// pass finishes its sleep; with the handlers removed, its completion triggers no
			// fetch.
			if (_backgroundWorkerEventsPump.IsBusy)
				_backgroundWorkerEventsPump.CancelAsync();
			// A handler already inside DoRemoteEvents checks this field afterwards, and seeing it
			// changed is what ends the loop.
			_backgroundWorkerEventsPump = null;
		}

		/// <summary>
		/// Stops the event source first, so no new fetch or callback starts against proxies about
		/// to be disposed. It then disposes the service wrappers and closes the server session
		/// last, since only the session wrapper can close it. Each wrapper is null-checked and
		/// nulled, so a second call skips those already released.
		/// </summary>
		public void Disconnect()
		{
			_bindingCode = BindingCode.None;

			// The subscription is ended with the id it was made with, before _sessionId is reset
			// at the end.
			if (_useCallbackEvents)
			{
				if (_sessionEventProxyWrapper != null)
					_sessionEventProxyWrapper.Unsubscribe(_sessionId);
			}
			else
			{
				StopEventsPolling();
			}

			if (_acquisitionControllerProxyWrapper != null)
			{
				_acquisitionControllerProxyWrapper.Dispose();
				_acquisitionControllerProxyWrapper = null;
			}

			if (_acquisitionDataProxyWrapper != null)
			{
				_acquisitionDataProxyWrapper.Dispose();
				_acquisitionDataProxyWrapper = null;
			}

			if (_diagnosticProxyWrapper != null)
			{
				_diagnosticProxyWrapper.Dispose();
				_diagnosticProxyWrapper = null;
			}

			if (_largeDataProxyWrapper != null)
			{
				_largeDataProxyWrapper.Dispose();
				_largeDataProxyWrapper = null;
			}

			if (_motorProxyWrapper != null)
			{
				_motorProxyWrapper.Dispose();
				_motorProxyWrapper = null;
			}

			if (_imageSettingsProxyWrapper != null)
			{
				_imageSettingsProxyWrapper.Dispose();
				_imageSettingsProxyWrapper = null;
			}

			if (_operationProxyWrapper != null)
			{
				_operationProxyWrapper.Dispose();
				_operationProxyWrapper = null;
			}

			if (_chinrestProxyWrapper != null)
			{
				_chinrestProxyWrapper.Dispose();
				_chinrestProxyWrapper = null;
			}

			if (_fixationDeviceProxyWrapper != null)
			{
				_fixationDeviceProxyWrapper.Dispose();
				_fixationDeviceProxyWrapper = null;
			}

			if (_zTrackingControllerProxyWrapper != null)
			{
				_zTrackingControllerProxyWrapper.Dispose();
				_zTrackingControllerProxyWrapper = null;
			}

			if (_irisIlluminationProxyWrapper != null)
			{
				_irisIlluminationProxyWrapper.Dispose();
				_irisIlluminationProxyWrapper = null;
			}

			if (_sldProxyWrapper != null)
			{
				_sldProxyWrapper.Dispose();
				_sldProxyWrapper = null;
			}

			if (_firmwareControllerProxyWrapper != null)
			{
				_firmwareControllerProxyWrapper.Dispose();
				_firmwareControllerProxyWrapper = null;
			}
			
			if (_octCameraProxyWrapper != null)
			{
				_octCameraProxyWrapper.Dispose();
				_octCameraProxyWrapper = null;
			}
			
			if (_octPatternDataProxyWrapper != null)
			{
				_octPatternDataProxyWrapper.Dispose();
				_octPatternDataProxyWrapper = null;
			}
			
			if (_scanDataProxyWrapper != null)
			{
				_scanDataProxyWrapper.Dispose();
				_scanDataProxyWrapper = null;
			}
			
			// Disposed here in both modes; in polling mode it stays null and is skipped.
			if (_sessionEventProxyWrapper != null)
			{
				_sessionEventProxyWrapper.Dispose();
				_sessionEventProxyWrapper = null;
			}

			if (_octEngineParametersProxyWrapper != null)
			{
				_octEngineParametersProxyWrapper.Dispose();
				_octEngineParametersProxyWrapper = null;
			}
			
			if (_sessionProxyWrapper != null)
			{
				// Only a session id the server actually handed out is closed.
				if (_sessionId >= 0)
				{
					try
					{
						// A communication failure is swallowed so the wrapper is still disposed
						// and the fields reset; any other exception propagates and leaves the
						// remaining cleanup undone.
						_sessionProxyWrapper.CloseSession(_sessionId);
					}
					catch (CommunicationException)
					{ }
				}
				_sessionProxyWrapper.Dispose();
				_sessionProxyWrapper = null;
			}

			Versions.RegisterClientSession(null);
			_sessionId = -1;
		}

		#endregion

		/// <summary>
		/// These accessors return null between Disconnect and the next Connect, and a reference
		/// kept across a reconnect points at a disposed wrapper.
		/// </summary>
		internal AcquisitionControllerProxyWrapper AcquisitionControllerProxyWrapper { get { return _acquisitionControllerProxyWrapper; } }
		internal AcquisitionDataProxyWrapper AcquisitionDataProxyWrapper { get { return _acquisitionDataProxyWrapper; } }
		internal LargeDataProxyWrapper LargeDataProxyWrapper { get { return _largeDataProxyWrapper; } }
		internal DiagnosticProxyWrapper DiagnosticProxyWrapper { get { return _diagnosticProxyWrapper; } }
		internal OperationProxyWrapper OperationProxyWrapper { get { return _operationProxyWrapper; } }
		internal MotorProxyWrapper MotorProxyWrapper { get { return _motorProxyWrapper; } }
		internal ImageSettingsProxyWrapper ImageSettingsProxyWrapper { get { return _imageSettingsProxyWrapper; } }
		internal SessionProxyWrapper SessionProxyWrapper { get { return _sessionProxyWrapper; } }
		internal ChinrestProxyWrapper ChinrestProxyWrapper { get { return _chinrestProxyWrapper; } }
		internal FixationDeviceProxyWrapper FixationDeviceProxyWrapper { get { return _fixationDeviceProxyWrapper; } }
		internal ZTrackingControllerProxyWrapper ZTrackingControllerProxyWrapper { get { return _zTrackingControllerProxyWrapper; } }
		internal IrisIlluminationProxyWrapper IrisIlluminationProxyWrapper { get { return _irisIlluminationProxyWrapper; } }
		internal SldProxyWrapper SldProxyWrapper { get { return _sldProxyWrapper; } }
		internal FirmwareControllerProxyWrapper FirmwareControllerProxyWrapper { get { return _firmwareControllerProxyWrapper; } }
		
		internal OctCameraProxyWrapper OctCameraProxyWrapper { get { return _octCameraProxyWrapper; } }
		internal OctEngineParametersProxyWrapper OctEngineParametersProxyWrapper { get { return _octEngineParametersProxyWrapper; } }
		internal OctPatternDataProxyWrapper OctPatternDataProxyWrapper { get { return _octPatternDataProxyWrapper; } }
		internal ScanDataProxyWrapper ScanDataProxyWrapper { get { return _scanDataProxyWrapper; } }

		/// <summary>
		/// Unlike the proxies, the depot stays the same object from construction until Dispose.
		/// </summary>
		internal LargeDataDeliveryDepot LargeDataDeliveryDepot { get { return _largeDataDeliveryDepot; } }

		/// <summary>
		/// A value indicating the ID assigned to this ClientSession instance by the server.
		/// </summary>
		public int SessionId { get { return _sessionId; } }

		public BindingCode BindingCode { get { return _bindingCode; } }

		/// <summary>
		/// True from StartEventsPolling until StopEventsPolling, whether or not a pass is running
		/// at the moment.
		/// </summary>
		public bool IsPollingEvents { get { return _backgroundWorkerEventsPump != null; } }

		/// <summary>
		/// Registers a client instance that receives the events of this session.
		/// </summary>
		public void RegisterClientInstance(BaseClientInstance clientInstance)
		{
			// Duplicates are kept, so an instance registered twice receives each event twice. The lock is the one the
			// event dispatch takes its snapshot under.
			lock (_clientInstances)
				_clientInstances.Add(clientInstance);
		}

		/// <summary>
		///   Fetches the events raised since the last seen tick and passes them to the client instances.
		/// </summary>
		void DoRemoteEvents()
		{
			// Uses the session proxy directly; after Disconnect it is null and this call throws,
			// which the completion handler's filter swallows once polling has stopped.
			EventRecord[] events = _sessionProxyWrapper.GetEventsSinceTick(_sessionId, _lastEventTick);

			foreach (EventRecord e in events)
			{
				// Frame events bring their pixels from the host's depot, as pushed ones do in ClientSessionEventCallback;
				// a frame whose data is gone is dropped. ReportEvent dispatches to a snapshot of the instances (they may
				// register more while handling).
				if (e.TranserLargeDataBlocks(_largeDataDeliveryDepot, new RemoteLargeDataStreamer(this)))
					ReportEvent(e);
				// Each record is disposed right after dispatch, dropped or not, so a handler that
				// keeps it past its call holds a disposed record.
				e.Dispose();

				// Keeps the largest tick, not the last one, so an out-of-order batch cannot move
				// the start point back: ticks 5, 9, 7 leave _lastEventTick at 9.
				if (e.Ticks > _lastEventTick)
					_lastEventTick = e.Ticks;
			}
		}

		void _backgroundWorkerEventsPump_DoWork(Object sender, DoWorkEventArgs e)
		{
			// With a poll interval of 100 ms and 30 ms measured since the last reset, the pass
			// sleeps 70 ms; after 120 ms the difference is negative and it does not sleep.
			int sleepInterval = Settings.Default.EventPollInterval - (int)_stopwatchEventsProcessing.ElapsedMilliseconds;
			if (sleepInterval > 0)
				Thread.Sleep(sleepInterval);

			// Resetting after the sleep makes the next measurement cover the completion handler's
			// fetch and dispatch plus the gap until DoWork runs again.
			_stopwatchEventsProcessing.Stop();
			_stopwatchEventsProcessing.Reset();
			_stopwatchEventsProcessing.Start();
		}

		/// <summary>
		/// Send an event to all clients within this client session.
		/// Eg, one OCT controller event needs to be broadcasted to any users of the OCT controller UI.
		/// </summary>
		public void ReportEvent(EventRecord eventRecord)
		{
			// Handlers run on the caller's thread outside the lock, so other threads can register
			// while they run. An instance added during dispatch does not receive the current
			// event.
			List<BaseClientInstance> clientInstancesArray = new List<BaseClientInstance>();

			lock (_clientInstances)
			{
				foreach (var i in _clientInstances)
				{
					clientInstancesArray.Add(i);
				}
			}

			foreach (var i in clientInstancesArray)
			{
				// This may result in an updated list of _clientInstances. This is OK due to the fact that
				// we are iterating through a copy of the original _clientInstances list.
				i.ProcessEventLogEntry(eventRecord);
			}
		}

		/// <summary>
		/// Converts the untyped event type id into each service's own enum, and for ImageSettings,
		/// Motor and Operation also the instance id; the other listed types ignore instanceId. The
		/// casts do not check that the value is defined, and any instance type without a case
		/// throws.
		/// </summary>
		internal void SubscribeEvent(InstanceType instanceType, int instanceId, int eventTypeId)
		{
			switch (instanceType)
			{
				case InstanceType.Chinrest:
					_chinrestProxyWrapper.SubscribeEvent(_sessionId, (ChinrestEventType)eventTypeId);
					break;
				case InstanceType.Controller:
					_acquisitionControllerProxyWrapper.SubscribeEvent(_sessionId, (AcquisitionControllerEventType)eventTypeId);
					break;
				case InstanceType.FirmwareController:
					_firmwareControllerProxyWrapper.SubscribeEvent(_sessionId, (FirmwareControllerEventType)eventTypeId);
					break;
				case InstanceType.FixationDevice:
					_fixationDeviceProxyWrapper.SubscribeEvent(_sessionId, (FixationDeviceEventType)eventTypeId);
					break;
				case InstanceType.ZTrackingController:
					_zTrackingControllerProxyWrapper.SubscribeEvent(_sessionId, (SYLELIN.OctEngine.Wcf.Services.Data.EventTypes.ZTrackingControllerEventType)eventTypeId);
					break;
				case InstanceType.ImageSettings:
					_imageSettingsProxyWrapper.SubscribeEvent(_sessionId, (ImageSettingsInstanceId)instanceId, (SYLELIN.OctEngine.Wcf.Services.Data.ImageSettingsEventType)eventTypeId);
					break;
				case InstanceType.Motor:
					_motorProxyWrapper.SubscribeEvent(_sessionId, (MotorInstanceId)instanceId, (MotorEventType)eventTypeId);
					break;
				case InstanceType.OctCamera:
					_octCameraProxyWrapper.SubscribeEvent(_sessionId, (OctCameraEventType)eventTypeId);
					break;
				case InstanceType.Operation:
					_operationProxyWrapper.SubscribeEvent(_sessionId, (OperationInstanceId)instanceId, (OperationEventType)eventTypeId);
					break;
				default:
					throw new Exception("Unknown Instanace Type: " + instanceType);
			}
		}

		/// <summary>
		/// Writes the same casts as SubscribeEvent to the console; ZTrackingController has no case
		/// here and throws like an unknown type.
		/// </summary>
		internal void PrintEvent(InstanceType instanceType, int instanceId, int eventTypeId)
		{
			switch (instanceType)
			{
				case InstanceType.Chinrest:
					Console.WriteLine("Chinrest " + (ChinrestEventType)eventTypeId);
					break;
				case InstanceType.Controller:
					Console.WriteLine("OCT Controller " + (AcquisitionControllerEventType)eventTypeId);
					break;
				case InstanceType.FirmwareController:
					Console.WriteLine("FirmwareController " + (FirmwareControllerEventType)eventTypeId);
					break;
				case InstanceType.FixationDevice:
					Console.WriteLine("FixationDevice " + (FixationDeviceEventType)eventTypeId);
					break;
				case InstanceType.ImageSettings:
					Console.WriteLine("ImageSettings " + (ImageSettingsInstanceId)instanceId + " - " + (SYLELIN.OctEngine.Wcf.Services.Data.ImageSettingsEventType)eventTypeId);
					break;
				case InstanceType.Motor:
					Console.WriteLine("Motor " + (MotorInstanceId)instanceId + " - " + (MotorEventType)eventTypeId);
					break;
				case InstanceType.OctCamera:
					Console.WriteLine("OctCamera " + (OctCameraEventType)eventTypeId);
					break;
				case InstanceType.Operation:
					Console.WriteLine("Operation " + (OperationInstanceId)instanceId + " - " + (OperationEventType)eventTypeId);
					break;
				default:
					throw new Exception("Unknown Instanace Type: " + instanceType);
			}
		}

		/// <summary>
		/// Runs after each DoWork pass, fetching and dispatching events, then reruns the same
		/// worker to continue the loop.
		/// </summary>
		void _backgroundWorkerEventsPump_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
			// A pass that finishes after StopEventsPolling (the field then holds no worker or another one) ends the
			// loop; one that is running when it stops restarts its own worker, which has no handlers any more.
			if (sender != _backgroundWorkerEventsPump)
				return;
			// The filter swallows a failure only when polling stopped during the fetch. Otherwise
			// the exception leaves the handler, the worker is not restarted and IsPollingEvents
			// stays true.
			try
			{
				DoRemoteEvents();
			}
			catch (Exception) when (sender != _backgroundWorkerEventsPump)
			{
				return;
			}
			((BackgroundWorker)sender).RunWorkerAsync();
		}

		/// <summary>
		/// Forwards the record carried in the args to the same dispatch that polled events use.
		/// </summary>
		void _clientSessionEventCallback_EventReported(object sender, ClientSessionEventArgs e)
		{
			ReportEvent(e.EventRecord);
		}

		#region Active Events Tally

		// This is a workaround because CascadingToUserClient was being calculated incorrectly.
		internal int TrackActiveEvents(EventRecord eventRecord, bool deactivate)
		{
			// Packs instance and event type into one key, e.g. instance 3 with event type 12 gives
			// 30012; keys stay distinct only while EventType is between 0 and 9999.
			int instanceEventPair = eventRecord.InstanceId * 10000 + eventRecord.EventType;
			int tally;

			lock (_activeEventTally)
			{
				// An unseen key starts at 0, so a first deactivate returns 0 and stores -1.
				if (!_activeEventTally.ContainsKey(instanceEventPair))
					_activeEventTally.Add(instanceEventPair, 0);

				// Both branches return the count before the change: two activations return 0 then
				// 1, and a deactivate after them returns 2 and leaves 1.
				if (deactivate)
				{
					tally = _activeEventTally[instanceEventPair];
					_activeEventTally[instanceEventPair] -= 1;
				}
				else
				{
					tally = _activeEventTally[instanceEventPair];
					_activeEventTally[instanceEventPair] += 1;
				}
			}
			return tally;
		}

		#endregion

		/// <summary>
		/// Disconnect runs first so the server session is closed. Dispose is the only place that
		/// releases the depot every Connect reuses.
		/// </summary>
		public void Dispose()
		{
			Disconnect();
			if (_backgroundWorkerEventsPump != null)
			{
				_backgroundWorkerEventsPump.Dispose();
				_backgroundWorkerEventsPump = null;
			}

			if (_largeDataDeliveryDepot != null)
			{
				_largeDataDeliveryDepot.Dispose();
				_largeDataDeliveryDepot = null;
			}
		}
	}
}
