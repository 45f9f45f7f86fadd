using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Windows;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
	/// <summary>
	///  Represents a class whose methods access the acquisition data of the OCT hardware.
	/// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class AcquisitionDataService : BaseService, IAcquisitionDataService
	{
		/// <summary>
		/// Constructs the AcquisitionDataService class
		/// </summary>
		public AcquisitionDataService() : base("AcquisitionDataService")
		{
		}

		#region IAcquisitionData Members

		/// <summary>
		/// Method to get instance value for AcquisitionDate 
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the AcquisitionDate  for the class with id equal to acquisitionDataInstanceId.</returns>
		public DateTime GetAcquisitionDate( Int32 acquisitionDataInstanceId )
		{
			// Every accessor ignores the instance id and works on the controller's current
			// acquisition data. The operation runs through ExecuteOperation, which receives the
			// calling method's name.
			ServiceOperation<DateTime> operation = new ServiceOperation<DateTime>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.AcquisitionDate;
			} );

			// The name comes from a StackFrame of this method, which relies on the method not
			// being inlined.
			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for AcquisitionDate
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">AcquisitionDate  value to set.</param>
		public void SetAcquisitionDate( Int32 acquisitionDataInstanceId, DateTime value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.AcquisitionDate = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for EnhancedDepth
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the EnhancedDepth for the class with id equal to acquisitionDataInstanceId.</returns>
		public Boolean GetEnhancedDepth( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<Boolean> operation = new ServiceOperation<Boolean>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.EnhancedDepth;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for EnhancedDepth
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">EnhancedDepth value to set.</param>
		public void SetEnhancedDepth( Int32 acquisitionDataInstanceId, Boolean value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.EnhancedDepth = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for Eye
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the Eye for the class with id equal to acquisitionDataInstanceId.</returns>
		public Eye GetEye( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<Eye> operation = new ServiceOperation<Eye>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.Eye;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for Eye
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">Eye value to set.</param>
		public void SetEye( Int32 acquisitionDataInstanceId, Eye value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.Eye = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for FixationPosition
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the FixationPosition for the class with id equal to acquisitionDataInstanceId.</returns>
		public Point GetFixationPosition( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<Point> operation = new ServiceOperation<Point>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.FixationPosition;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for FixationPosition
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">FixationPosition value to set.</param>
		public void SetFixationPosition( Int32 acquisitionDataInstanceId, Point value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.FixationPosition = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for OcularLensPosition
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the OcularLensPosition for the class with id equal to acquisitionDataInstanceId.</returns>
		public Int32 GetOcularLensPosition( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<Int32> operation = new ServiceOperation<Int32>( delegate
			{
				// The core property is spelled OcluarLensPosition; the service exposes it as
				// OcularLensPosition.
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.OcluarLensPosition;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for OcularLensPosition
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">OcularLensPosition value to set.</param>
		public void SetOcularLensPosition( Int32 acquisitionDataInstanceId, Int32 value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.OcluarLensPosition = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for PatternType
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the PatternType for the class with id equal to acquisitionDataInstanceId.</returns>
		public PatternType GetPatternType( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<PatternType> operation = new ServiceOperation<PatternType>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.PatternType;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for PatternType
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">PatternType value to set.</param>
		public void SetPatternType( Int32 acquisitionDataInstanceId, PatternType value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.PatternType = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to get instance value for ReferenceArmOffsetForEnhancedDepth
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <returns>Instance value of the ReferenceArmOffsetForEnhancedDepth for the class with id equal to acquisitionDataInstanceId.</returns>
		public Int32 GetReferenceArmOffsetForEnhancedDepth( Int32 acquisitionDataInstanceId )
		{
			ServiceOperation<Int32> operation = new ServiceOperation<Int32>( delegate
			{
				return ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.ReferenceArmOffsetForEnhancedDepth;
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to set instance value for ReferenceArmOffsetForEnhancedDepth
		/// </summary>
		/// <param name="acquisitionDataInstanceId">AcquisitionDataInstanceId Value</param>
		/// <param name="value">ReferenceArmOffsetForEnhancedDepth value to set.</param>
		public void SetReferenceArmOffsetForEnhancedDepth( Int32 acquisitionDataInstanceId, Int32 value )
		{
			ServiceOperation operation = new ServiceOperation( delegate
			{
				( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.ReferenceArmOffsetForEnhancedDepth = value;
			} );

			ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		/// <summary>
		/// Method to save the raw data associated with this acquisition
		/// </summary>
		/// <param name="acquisitionDataInstanceId"></param>
		/// <param name="configFileName"></param>
		/// <returns>String</returns>
		public String SaveRawData( Int32 acquisitionDataInstanceId, String configFileName )
		{
			ServiceOperation<String> operation = new ServiceOperation<String>( delegate
			{
				// The client supplies the file name, so it is resolved and confined to the
				// configured path folder before the data processor gets it.
				String configFilePath = GetConfigFilePath( ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).OctConfiguration.PathConfigurations, configFileName );

				DataProcessorManager dataProcessorManager = new DataProcessorManager( configFilePath );

				// The raw data are saved from the controller's current acquisition data, not from
				// a copy chosen by the instance id.
				return dataProcessorManager.SaveRawData( ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData );
			} );

			return ExecuteOperation( operation, new StackFrame().GetMethod().Name );
		}

		private static String GetConfigFilePath( String configurationFolder, String configFileName )
		{
			// An empty or null folder falls back to the working directory. GetFullPath normalises
			// it, so relative segments in it are resolved first.
			String baseFolder = Path.GetFullPath( String.IsNullOrEmpty( configurationFolder ) ? "." : configurationFolder );
			// Combining and then normalising collapses ".." segments; an absolute configFileName
			// replaces the base entirely, and the check below catches both cases.
			String fullPath = Path.GetFullPath( Path.Combine( baseFolder, configFileName ) );
			// A trailing separator is required, so a sibling such as "ConfigOld" does not pass as
			// a prefix of "Config". For example, base "C:\Cfg" gives the prefix "C:\Cfg\".
			String prefix = baseFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ) ? baseFolder : baseFolder + Path.DirectorySeparatorChar;

			// The comparison ignores case, as Windows paths do.
			if ( !fullPath.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) )
				throw new ArgumentException( "The configuration file must be located in the configuration folder.", "configFileName" );

			return fullPath;
		}

		/// <summary>
		/// Method that returns true if AcquisitionDataInstance is null.
		/// </summary>
		/// <param name="acquisitionDataInstanceId"></param>
		/// <returns></returns>
		public Boolean IsNull( Int32 acquisitionDataInstanceId )
		{
			// Unlike the other members, this does not go through ExecuteOperation.
			return ( ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData == null );
		}

		/// <summary>
		/// Method to get the motor positions used for this acquisition.  
		/// </summary>
		/// <param name="acquisitionDataInstanceId"></param>
		/// <returns></returns>
		public Collection<MotorPositionData> GetMotorPositions( Int32 acquisitionDataInstanceId )
		{
			// This also skips ExecuteOperation, so a null acquisition data surfaces as a raw
			// exception rather than through the service's operation handling.
			Collection<MotorPositionData> motorPositions = new Collection<MotorPositionData>();
			MotorPositionData motorPositionData;

			foreach ( MotorType motorType in ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.MotorPositions.Keys )
			{
				// Copies each motor type and its position into a serialisable list; the order
				// follows the dictionary's key enumeration.
				motorPositionData = new MotorPositionData( motorType, ( (IOctHardwareController)OctEngineHost.Instance.OctEngineController ).AcquisitionData.MotorPositions[ motorType ] );
				motorPositions.Add( motorPositionData );
			}

			return motorPositions;
		}

		#endregion IAcquisitionData Members
	}
}
