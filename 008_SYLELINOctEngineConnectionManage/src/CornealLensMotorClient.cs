/*
 * Exposes a remote corneal-lens motor through the MotorClient base. Every lens member calls the
 * session's motor proxy wrapper with the stored instance ID. Because of this, lens position and
 * setpoints are read from the service on each access rather than cached locally.
 */
using System;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
  internal class CornealLensMotorClient : MotorClient, ICornealLens
  {
    #region Constructors
    internal CornealLensMotorClient(ClientSession clientSession, MotorInstanceId instanceId)
      : base(clientSession, instanceId)
    {
    }
    #endregion

    public event EventHandler<System.EventArgs> HomeFailStateDetected
    {
      // Subscribing always throws NotSupportedException, while removing a handler silently does
      // nothing, so no handler can ever be attached through this client.
      add { throw new NotSupportedException(); }
      remove { }
    }

    public LensPosition LensPosition
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetLensPosition(this._instanceId);
      }
    }

    public int PositionInSetpoint
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetPositionInSetpoint(this._instanceId);
      }
    }

    public int PositionOutSetpoint
    {
      get
      {
        return this.ClientSession.MotorProxyWrapper.GetPositionOutSetpoint(this._instanceId);
      }
    }

    public void SetPosition(LensPosition pos)
    {
      this.ClientSession.MotorProxyWrapper.SetLensPosition(this._instanceId, pos);
    }
  }
}
