/*
 * Forwards each IOctCameraService operation to a remote service channel, so callers can use this
 * wrapper anywhere the camera contract is expected. Every method follows the same three steps. It
 * takes the channel returned by CheckConnection and wraps the matching channel operation in a
 * closure. It then hands the channel, the closure and its own method name to CallService from
 * BaseProxyWrapper. Operations without a result use the non-generic RemoteServiceCallDelegate, and
 * operations with a result use RemoteServiceCallDelegate<T> and return what CallService returns.
 */
using System.Diagnostics;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.OctEngine.ConnectionManager
{
	//----- OctCameraProxyWrapper  -------------------------
	internal class OctCameraProxyWrapper : BaseProxyWrapper<IOctCameraService>, IOctCameraService
	{
		//----- constructor  -------------------------
		internal OctCameraProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IOctCameraService") {}

		//----- IOctCameraService Implementation  -------------------------
		public void ActivateTable(GalvoTableIndex galvoTable) 
		{
			// The channel is read once into a local, so the closure and the first CallService
			// argument refer to the same channel object.
			var channel = CheckConnection();
			// The lambda captures galvoTable as well as channel. Creating it makes no remote call,
			// because the channel operation runs only when the delegate is invoked.
			RemoteServiceCallDelegate doServiceCall = 
				() => { channel.ActivateTable( galvoTable ); };
			// new StackFrame() with no arguments describes the current frame, so GetMethod().Name
			// yields "ActivateTable", the same text as the wrapped channel operation. Every method
			// in this class passes its own name this way.
			CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public void ClearLastLoFReFo() 
		{
			// The wrapper and the channel operation share the spelling ClearLastLoFReFo, so the
			// name sent to CallService still matches the operation it wraps.
			var channel = CheckConnection();
			RemoteServiceCallDelegate doServiceCall = 
				() => { channel.ClearLastLoFReFo(); };
			CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public void CancelHDAveraging() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate doServiceCall = 
				() => { channel.CancelHDAveraging(); };
			CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public TupleDoubleData GetPatternOffsetMM() 
		{
			var channel = CheckConnection();
			// The generic delegate carries the TupleDoubleData result back through CallService.
			// This method does nothing further with that value.
			RemoteServiceCallDelegate<TupleDoubleData> doServiceCall = 
				() => { return channel.GetPatternOffsetMM(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public GalvoTableIndex GetCurrentGalvoTableIndex()
		{
			var channel = CheckConnection();
			// The GalvoTableIndex returned here is the same enum type that ActivateTable accepts.
			RemoteServiceCallDelegate<GalvoTableIndex> doServiceCall =
				() => { return channel.GetCurrentGalvoTableIndex(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public string GetCurrentGalvoTableName()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<string> doServiceCall = 
				() => {return channel.GetCurrentGalvoTableName();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public double GetDispersionCoefficient1()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<double> doServiceCall = 
				() => {return channel.GetDispersionCoefficient1();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public double GetDispersionCoefficient1EnhancedDepth()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<double> doServiceCall = 
				() =>	{ return channel.GetDispersionCoefficient1EnhancedDepth();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		
		//---------------------------------
		public FrameDataData GetLastLoReFoImage() 
		{
			var channel = CheckConnection();
			// The FrameDataData result is passed back as CallService hands it over, and this
			// wrapper adds no checks on the image.
			RemoteServiceCallDelegate<FrameDataData> doServiceCall = 
				() => { return channel.GetLastLoReFoImage(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public double GetLoReFoHeightMM() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<double> doServiceCall = 
				() => { return channel.GetLoReFoHeightMM(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public double GetLoReFoWidthMM() 
		{
			var channel = CheckConnection();
			// The extra space before doServiceCall has no effect. The height and width getters
			// differ only in which channel operation the closure calls.
			RemoteServiceCallDelegate<double>  doServiceCall = 
				() => { return channel.GetLoReFoWidthMM(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public bool GetMirrorScanX() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<bool> doServiceCall = 
				() => { return channel.GetMirrorScanX(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public void SetMirrorScanX(bool mirrorScanX)
		{
			var channel = CheckConnection();
			// Pairs with GetMirrorScanX. The bool argument is captured by the closure and
			// forwarded unchanged.
			RemoteServiceCallDelegate	doServiceCall = () => {channel.SetMirrorScanX(mirrorScanX);}; 
			CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public bool GetMirrorScanY() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<bool> doServiceCall = 
				() => { return channel.GetMirrorScanY(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public void SetMirrorScanY(bool mirrorScanY)
		{
			var channel = CheckConnection();
			// Same pattern as SetMirrorScanX, applied to the Y axis.
			RemoteServiceCallDelegate	doServiceCall = () => {channel.SetMirrorScanY(mirrorScanY);}; 
			CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public bool GetSldReady() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<bool> doServiceCall = 
				() => { return channel.GetSldReady(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public bool GetSwapXY() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<bool> doServiceCall = 
				() => { return channel.GetSwapXY(); };
			return CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public void SetSwapXY(bool swapXY)
		{
			var channel = CheckConnection();
			// The setter for the value read by GetSwapXY, forwarded unchanged.
			RemoteServiceCallDelegate	doServiceCall = () => {channel.SetSwapXY(swapXY);}; 
			CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public string GetCameraDriverVersion() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<string> doServiceCall =
				() => { return channel.GetCameraDriverVersion(); };
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public bool GetIsAcquiring() 
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<bool> doServiceCall = 
				() => { return channel.GetIsAcquiring(); };
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public void SubscribeEvent(int sessionId, OctCameraEventType eventType)
		{
			var channel = CheckConnection();
			// sessionId and eventType are forwarded unchanged. This wrapper keeps no record of
			// which session subscribed to which event type, so any pairing with UnsubscribeEvent
			// is left to the caller and the service.
			RemoteServiceCallDelegate	doServiceCall = () => {channel.SubscribeEvent( sessionId, eventType );}; 
			CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public void UnsubscribeEvent(int sessionId, OctCameraEventType eventType)
		{
			var channel = CheckConnection();
			// Takes the same argument pair as SubscribeEvent and keeps no local state either.
			RemoteServiceCallDelegate	doServiceCall = () => {channel.UnsubscribeEvent( sessionId, eventType );}; 
			CallService( channel, doServiceCall, new StackFrame().GetMethod().Name );
		}
		//---------------------------------
		public string CameraApiVersion()
		{
			var channel = CheckConnection();
			// The version and serial-number getters all return a string as CallService yields it,
			// with no parsing or formatting here.
			RemoteServiceCallDelegate<string> doServiceCall = 
				() => {return channel.CameraApiVersion();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		
		//-------------------------------------
		public string CameraFpgaVersion()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<string> doServiceCall = 
				() => {return channel.CameraFpgaVersion();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		
		//---------------------------------
		public string CameraSerialNumber()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<string> doServiceCall = 
				() => {return channel.CameraSerialNumber();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		
		//---------------------------------
		public int DisplayEveryNthFrame()
		{
			var channel = CheckConnection();
			// The int result is returned as is, and no range check happens in this wrapper.
			RemoteServiceCallDelegate<int> doServiceCall = 
				() => {return channel.DisplayEveryNthFrame();};
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
		//---------------------------------
		public string SaperaVersion()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<string> doServiceCall = 
				() => {return channel.SaperaVersion();};
			// The last operation follows the same pattern, so adding a new contract member means
			// repeating these three steps with that member's name and return type.
			return CallService(channel, doServiceCall, new StackFrame().GetMethod().Name);
		}
	}
}
