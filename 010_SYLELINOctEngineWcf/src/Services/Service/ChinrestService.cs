/*
 * Exposes the chinrest device over WCF. Each operation wraps one call on
 * OctManager.FirmwareController.Chinrest in a ServiceOperation delegate and runs it through the
 * base ExecuteOperation, passing the current method's name taken from a StackFrame. The service is
 * created per call with concurrent access allowed, so it keeps no state of its own. All state
 * lives in the shared chinrest object and in the session index used by the event methods.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Windows;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.EventListeners;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
	/// <summary>
	///  Represents a class whose methods access the chinrest device.
	/// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class ChinrestService : BaseService, IChinrestService
	{
		public ChinrestService()
			: base("ChinrestService")
		{
		}

		#region Methods

		public void FindHome()
		{
			ServiceOperation operation = delegate
			{
				OctManager.FirmwareController.Chinrest.FindHome();
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		public void Jog( ChinrestDirection direction )
		{
			ServiceOperation operation = delegate
			{
				OctManager.FirmwareController.Chinrest.Jog( direction );
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		public void MoveIncremental( ChinrestDirection direction, Int32 counts )
		{
			ServiceOperation operation = delegate
			{
				OctManager.FirmwareController.Chinrest.MoveIncremental( direction, counts );
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// The wait flag is handed to the chinrest unchanged; this method adds no waiting of its
		/// own.
		/// </summary>
		public void MoveTo( Single x, Single y, Single z, Boolean wait )
		{
			ServiceOperation operation = delegate
			{
				OctManager.FirmwareController.Chinrest.MoveTo( x, y, z, wait );
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Named StopRemote on the contract but calls the chinrest's Stop.
		/// </summary>
		public void StopRemote()
		{
			ServiceOperation operation = delegate
			{
				OctManager.FirmwareController.Chinrest.Stop();
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Chinrest properties are exposed as Get methods, each reading the current value inside an
		/// operation.
		/// </summary>
		public EyeSensor GetEyeSensorStatus()
		{
			ServiceOperation<EyeSensor> operation = delegate
			{
				return OctManager.FirmwareController.Chinrest.EyeSensorStatus;
			};

			return this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		public Boolean GetIsHoming()
		{
			ServiceOperation<Boolean> operation = delegate
			{
				return OctManager.FirmwareController.Chinrest.IsHoming;
			};

			return this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		public Boolean GetIsMoving()
		{
			ServiceOperation<Boolean> operation = delegate
			{
				return OctManager.FirmwareController.Chinrest.IsMoving;
			};

			return this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		#endregion

		#region Events

		public void SubscribeEvent( Int32 sessionId, ChinrestEventType eventType )
		{
			ServiceOperation operation = delegate
			{
				Session session = SessionIndex.Instance.GetSession( sessionId );
				// The new listener is not stored here; it receives the session's event agent, the
				// chinrest and the event type.
				new ChinrestEventListener(
					session.EventListener,
					OctManager.FirmwareController.Chinrest,
					eventType );
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		public void UnsubscribeEvent( Int32 sessionId, ChinrestEventType eventType )
		{
			ServiceOperation operation = delegate
			{
				Session session = SessionIndex.Instance.GetSession( sessionId );
				// Removal is keyed by instance type, instance id and event type id. The id 0
				// matches the fixed InstanceId that the device listeners in this code return.
				session.EventListener.UnsubscribeEvent(
					InstanceType.Chinrest,
					(Int32)0,
					(Int32)eventType
					);
			};

			this.ExecuteOperation( operation, new StackFrame().GetMethod().Name );

		}

		#endregion
	}
}
