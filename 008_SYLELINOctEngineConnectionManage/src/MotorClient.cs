/*
 * Stands in locally for a motor hosted in the OctEngine service. Each IMotor member forwards to
 * the session's motor proxy wrapper with the stored instance ID. Events flow the other way. The
 * first local handler subscribes the session to that event type, and the last removal unsubscribes
 * it. Event records arrive through OnInstanceEvent, which converts them and raises the matching
 * local event. Dispose and unknown event types throw NotImplementedException.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
  /// <summary>
  /// Remote version of MotorInstance.
  /// </summary>
  internal class MotorClient : BaseClientInstance, IMotor
  {
    #region Data Members
    // This variable name MUST be "_instanceId" so that BaseClientInstance.InstanceId 
    // can access it via reflection
    protected MotorInstanceId _instanceId;    

    /// <summary>
    /// Backing delegates for the public events. Null means no local handler, and the accessors use
    /// that to decide when to subscribe or unsubscribe remotely.
    /// </summary>
    private event EventHandler<MotorMoveCompleteEventArgs> _moveCompleteEvent;
    private event EventHandler<MotorPositionEventArgs> _positionChangedEvent;
    #endregion

    /// <summary>
    /// Constructs a client proxy on the local machine to access 
    /// a remote MotorInstance hosted by the OctEngine service.
    /// </summary>
    /// <param name="_clientSession">The WCF client session being established (in OctManager).</param>
    /// <param name="instanceId">The ID of the embedded remote instance (also used in OctManager).</param>
    public MotorClient(ClientSession _clientSession, MotorInstanceId instanceId)
      : base(_clientSession, InstanceType.Motor)
    {
      this._instanceId = instanceId;
    }

    /// <summary>
    /// Return the instance ID for the remote MotorInstance.
    /// </summary>
    internal override int InstanceId
    {
      get { return (int)this._instanceId; }
    }

    /// <summary>
    /// Callback that the service instance invokes to pass motor event data.
    /// </summary>
    /// <param name="eventRecord">Event data.</param>
    protected override void OnInstanceEvent(EventRecord eventRecord)
    {
      // The record's generic EventType is read as a MotorEventType, so only motor event codes are
      // expected here.
      var eventType = (MotorEventType)eventRecord.EventType;
      switch (eventType)
      {
        case MotorEventType.MoveComplete:
          // Move-complete data arrives in ExceptionStatusEventDataArgs and is converted before the
          // handler check, so the conversion runs even when nobody is listening.
          MotorMoveCompleteEventArgs moveCompleteArgs =
            eventRecord.ExceptionStatusEventDataArgs.ToMotorMoveCompleteEventArgs();
          // Invoking a null delegate would throw, so the event is raised only when a handler
          // exists.
          if (_moveCompleteEvent != null)
          {
            _moveCompleteEvent(this, moveCompleteArgs);
          }
          break;

        case MotorEventType.PositionChanged:
          // Position updates come in NumericEventArgs and are wrapped in MotorPositionEventArgs
          // for handlers.
          var positionWrapper = eventRecord.NumericEventArgs;
          var positionArgs = new MotorPositionEventArgs(positionWrapper);
          if (_positionChangedEvent != null)
          {
            _positionChangedEvent(this, positionArgs);
          }
          break;

        default:
          // Any other event type is logged through Helpers.NotImplemented and then throws to
          // whoever delivered the callback.
          Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
          throw new NotImplementedException();
      }
    }

    public void Dispose()
    {
      // Always logs and throws, so wrapping this client in a using block ends in
      // NotImplementedException.
      Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
      throw new NotImplementedException();
    }

    public void FindHome()
    {
      this.ClientSession.MotorProxyWrapper.FindHome(this._instanceId);
    }

    public int GetDefault()
    {
      return this.ClientSession.MotorProxyWrapper.GetDefault(this._instanceId);
    }

    public int GetMaximum()
    {
      return this.ClientSession.MotorProxyWrapper.GetMaximum(this._instanceId);
    }

    public int GetMinimum()
    {
      return this.ClientSession.MotorProxyWrapper.GetMinimum(this._instanceId);
    }

    public int GetPosition()
    {
      return this.ClientSession.MotorProxyWrapper.GetPosition(this._instanceId);
    }

    public int GetPositionSetpoint()
    {
      return this.ClientSession.MotorProxyWrapper.GetPositionSetpoint(this._instanceId);
    }

    /// <summary>
    /// The step goes to the service unchanged, with no check here against GetMinimum or GetMaximum.
    /// </summary>
    public void IncrementMinus(int step)
    {
      this.ClientSession.MotorProxyWrapper.IncrementMinus(this._instanceId, step);
    }

    public void IncrementPlus(int step)
    {
      this.ClientSession.MotorProxyWrapper.IncrementPlus(this._instanceId, step);
    }

    public bool IsHome
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetIsHome(this._instanceId);
      }
    }

    public bool IsMoveComplete
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetIsMoveComplete(this._instanceId);
      }
    }

    public bool IsMoving
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetIsMoving(this._instanceId);
      }
    }

    public void JogMinus()
    {
      this.ClientSession.MotorProxyWrapper.JogMinus(this._instanceId);
    }

    public void JogPlus()
    {
      this.ClientSession.MotorProxyWrapper.JogPlus(this._instanceId);
    }

    public MotorType MotorType
    {
      get 
      { 
        return this.ClientSession.MotorProxyWrapper.GetMotorType(this._instanceId); 
      }
    }

    /// <summary>
    /// Event to signal that a move has completed.
    /// </summary>
    public event EventHandler<MotorMoveCompleteEventArgs> MoveComplete
    {
      add
      {
        // Only the first handler triggers SubscribeEvent, so later handlers do not register the
        // session again. The remote subscription is made before the handler is stored locally.
        if (this._moveCompleteEvent == null)
        {
          this.ClientSession.MotorProxyWrapper.SubscribeEvent(this.ClientSession.SessionId,
            this._instanceId, MotorEventType.MoveComplete);
        }
        this._moveCompleteEvent += value;
      }
      remove
      {
        // currentlySubscribed records whether any handler existed before removal. For example,
        // removing the only handler empties the delegate and sends UnsubscribeEvent. Removing from
        // an already empty event, or removing one of two handlers, sends nothing.
        bool currentlySubscribed = true;
        if (this._moveCompleteEvent == null)
        {
          currentlySubscribed = false;
        }
        this._moveCompleteEvent -= value;
        if (this._moveCompleteEvent == null)
        {
          if (currentlySubscribed)
          {
            this.ClientSession.MotorProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId,
              this._instanceId, MotorEventType.MoveComplete);
          }
        }
      }
    }

    /// <summary>
    /// Event signaling that the motor changed its position.
    /// </summary>
    public event EventHandler<MotorPositionEventArgs> PositionChanged
    {
      add
      {
        // Same first-handler rule as MoveComplete, applied to PositionChanged.
        if (this._positionChangedEvent == null)
        {
          this.ClientSession.MotorProxyWrapper.SubscribeEvent(this.ClientSession.SessionId,
            this._instanceId, MotorEventType.PositionChanged);
        }
        this._positionChangedEvent += value;
      }
      remove
      {
        // Same last-handler rule as MoveComplete: UnsubscribeEvent is sent only when this removal
        // empties a previously non-empty delegate.
        bool currentlySubscribed = true;
        if (this._positionChangedEvent == null)
        {
          currentlySubscribed = false;
        }
        this._positionChangedEvent -= value;
        if (this._positionChangedEvent == null)
        {
          if (currentlySubscribed)
          {
            this.ClientSession.MotorProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId,
              this._instanceId, MotorEventType.PositionChanged);
          }
        }
      }
    }

    public void SetPosition(int pos)
    {
      this.ClientSession.MotorProxyWrapper.SetPosition(this._instanceId, pos);
    }

    public void Stop()
    {
      this.ClientSession.MotorProxyWrapper.StopRemote(this._instanceId);
    }

    /// <summary>
    /// Blocks for as long as the proxy call takes, passing timeoutms through unchanged and
    /// returning the proxy's result.
    /// </summary>
    public bool WaitForMoveComplete(int timeoutms)
    {
      return this.ClientSession.MotorProxyWrapper.WaitForMoveComplete(this._instanceId, timeoutms);
    }
  }
}
