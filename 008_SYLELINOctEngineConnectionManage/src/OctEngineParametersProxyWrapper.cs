/*
 * Forwards each IOctEngineParametersService read to a remote channel, following the same pattern
 * as the camera wrapper built on BaseProxyWrapper. CheckConnection supplies the channel, a closure
 * wraps one channel operation, and CallService receives the channel, the closure and the calling
 * method's name. Every operation here is a parameterless getter, so every closure uses
 * RemoteServiceCallDelegate<T>. System.Windows is imported for the Point that GetFixationPosition
 * returns.
 */
using System.Windows;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
	/// <summary>
	/// Implements the contract directly as well as proxying it. It passes the string
	/// "IOctEngineParametersService" to the base constructor, which matches the interface name.
	/// </summary>
	internal class OctEngineParametersProxyWrapper : BaseProxyWrapper<IOctEngineParametersService>, IOctEngineParametersService
	{
		//----- constructor  -------------------------
		internal OctEngineParametersProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IOctEngineParametersService") { }
		//--------------------------------------------
		public ScanPatternSettingsData GetAnteriorScanPatternSettings()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<ScanPatternSettingsData> doServiceCall = () => { return channel.GetAnteriorScanPatternSettings(); };
			// MethodInfo.GetCurrentMethod() resolves to MethodBase.GetCurrentMethod, which returns
			// the running method. The name passed is therefore "GetAnteriorScanPatternSettings",
			// the same as the channel operation.
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public Point GetFixationPosition()
		{
			var channel = CheckConnection();
			// Point is the WPF System.Windows.Point struct, a value type holding double X and Y
			// coordinates.
			RemoteServiceCallDelegate<Point> doServiceCall = () => { return channel.GetFixationPosition(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public ImageSettingsData GetFundusImageSettings()
		{
			var channel = CheckConnection();
			// The fundus, LoReFo and OCT image-settings getters share the ImageSettingsData type,
			// but each closure calls its own channel operation.
			RemoteServiceCallDelegate<ImageSettingsData> doServiceCall = () => { return channel.GetFundusImageSettings(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public ImageSettingsData GetLoReFoImageSettings()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<ImageSettingsData> doServiceCall = () => { return channel.GetLoReFoImageSettings(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public ImageSettingsData GetOctImageSettings()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<ImageSettingsData> doServiceCall = () => { return channel.GetOctImageSettings(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public ScanPatternSettingsData GetPosteriorScanPatternSettings()
		{
			var channel = CheckConnection();
			// Mirrors the anterior getter above and returns the same ScanPatternSettingsData type.
			RemoteServiceCallDelegate<ScanPatternSettingsData> doServiceCall = () => { return channel.GetPosteriorScanPatternSettings(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public int GetColorToMonoBlackLevelOffset()
		{
			var channel = CheckConnection();
			// The black-level and white-level offsets are returned as int exactly as CallService
			// yields them, with no range check here.
			RemoteServiceCallDelegate<int> doServiceCall = () => { return channel.GetColorToMonoBlackLevelOffset(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public int GetColorToMonoWhiteLevelOffset()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<int> doServiceCall = () => { return channel.GetColorToMonoWhiteLevelOffset(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		public double GetDefaultBrightness()
		{
			var channel = CheckConnection();
			RemoteServiceCallDelegate<double> doServiceCall = () => { return channel.GetDefaultBrightness(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------
		
		public double GetDefaultContrast()
		{
			// Same pattern as GetDefaultBrightness, returning a double.
			var channel = CheckConnection();
			RemoteServiceCallDelegate<double> doServiceCall = () => { return channel.GetDefaultContrast(); };
			return CallService(channel, doServiceCall, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		//--------------------------------------------

	}
}
