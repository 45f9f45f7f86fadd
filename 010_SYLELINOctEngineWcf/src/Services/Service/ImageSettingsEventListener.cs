/*
 * Relays one image-setting change event of an ImageSettings object to a session's event agent. The
 * constructor attaches a handler for the chosen event. Each handler wraps the changed double
 * value's event arguments in DataChangedEventData and reports them, and OnDispose detaches the
 * handler and drops the object. Unlike the device listeners, it reports a real instance id, so
 * listeners for the same event on different ImageSettings objects are told apart.
 */
using System;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
	class ImageSettingsEventListener : BaseEventListener
	{
		private ImageSettingsEventType _eventType;
		private ImageSettings _instance;
		/// <summary>
		/// Returned as InstanceId; the caller supplies it and it is not derived from the instance.
		/// </summary>
		private ImageSettingsInstanceId _instanceId;

		internal ImageSettingsEventListener(SessionEventAgent sessionEventAgent, ImageSettings instance, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType)
			: base(sessionEventAgent, InstanceType.ImageSettings)
		{
			_eventType = eventType;
			_instance = instance;
			_instanceId = instanceId;

			// Five change events are supported: mono and color brightness, mono and color
			// contrast, and gamma. Any other type throws before anything is attached.
			switch (_eventType)
			{
				case ImageSettingsEventType.BrightnessColorChanged:
					_instance.BrightnessColorChanged += new EventHandler<DataChangedEventArgs<double>>(BrightnessColorChanged);
					break;
				case ImageSettingsEventType.BrightnessMonoChanged:
					_instance.BrightnessMonoChanged += new EventHandler<DataChangedEventArgs<double>>(BrightnessMonoChanged);
					break;
				case ImageSettingsEventType.ContrastMonoChanged:
					_instance.ContrastMonoChanged += new EventHandler<DataChangedEventArgs<double>>(ContrastMonoChanged);
					break;
				case ImageSettingsEventType.ContrastColorChanged:
					_instance.ContrastColorChanged += new EventHandler<DataChangedEventArgs<double>>(ContrastColorChanged);
					break;
				case ImageSettingsEventType.GammaChanged:
					_instance.GammaChanged += new EventHandler<DataChangedEventArgs<double>>(GammaChanged);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		private void Unsubscribe()
		{
			if ( _instance == null )
				return;

			// Mirrors the constructor's switch so that the handler removed is the one that was
			// added. Its default throws, but a listener with an unknown type never finishes
			// construction.
			switch (_eventType)
			{
				case ImageSettingsEventType.BrightnessColorChanged:
					_instance.BrightnessColorChanged -= BrightnessColorChanged;
					break;
				case ImageSettingsEventType.BrightnessMonoChanged:
					_instance.BrightnessMonoChanged -= BrightnessMonoChanged;
					break;
				case ImageSettingsEventType.ContrastMonoChanged:
					_instance.ContrastMonoChanged -= ContrastMonoChanged;
					break;
				case ImageSettingsEventType.ContrastColorChanged:
					_instance.ContrastColorChanged -= ContrastColorChanged;
					break;
				case ImageSettingsEventType.GammaChanged:
					_instance.GammaChanged -= GammaChanged;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Every handler does the same wrap-and-report, so only EventTypeId distinguishes which
		/// setting the reported data belongs to.
		/// </summary>
		private void BrightnessMonoChanged(object sender, DataChangedEventArgs<double> args)
		{
			DataChangedEventData<double> eData = new DataChangedEventData<double>(args);

			ReportEvent(eData);
		}
		
		private void ContrastMonoChanged(object sender, DataChangedEventArgs<double> args)
		{
			DataChangedEventData<double> eData = new DataChangedEventData<double>(args);

			ReportEvent(eData);
		}
		
		private void BrightnessColorChanged(object sender, DataChangedEventArgs<double> args)
		{
			DataChangedEventData<double> eData = new DataChangedEventData<double>(args);

			ReportEvent(eData);
		}
		
		private void ContrastColorChanged(object sender, DataChangedEventArgs<double> args)
		{
			DataChangedEventData<double> eData = new DataChangedEventData<double>(args);

			ReportEvent(eData);
		}
		
		private void GammaChanged(object sender, DataChangedEventArgs<double> args)
		{
			DataChangedEventData<double> eData = new DataChangedEventData<double>(args);

			ReportEvent(eData);
		}

		#region BaseEventListener Members

		internal override int EventTypeId
		{
			get { return (int)_eventType; }
		}

		internal override int InstanceId
		{
			get { return (int)_instanceId; }
		}

		/// <summary>
		/// Detaching comes before clearing the field because Unsubscribe needs the instance; once
		/// the field is cleared, a later call returns early.
		/// </summary>
		protected override void OnDispose()
		{
			Unsubscribe();
			_instance = null;
		}

		#endregion
	}
}
