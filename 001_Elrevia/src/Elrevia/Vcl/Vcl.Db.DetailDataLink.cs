/*
 * Gives a data link a DetailDataSet property that forwards to a virtual getter, which in this
 * class returns null. DetailDataLinkClass creates plain instances, and the class constructors run
 * the Db unit's initialisation first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TDetailDataLink : TDataLink
	{
		#region Protected Members
		
		#region Methods
		protected internal virtual TDataSet GetDetailDataSet()
		{
			// Always null here, so DetailDataSet returns whatever an override supplies.
			TDataSet result = null;
			return result;
		}
		#endregion Methods
		
		#endregion Protected Members
		
		#region Public Members
		
		#region Constructors
		static TDetailDataLink()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
		}
		
		public TDetailDataLink()
		{
		}
		#endregion Constructors
		
		#region Properties
		[Browsable(false)]
		public TDataSet DetailDataSet
		{
			get
			{
				TDataSet result = GetDetailDataSet();
				return result;
			}
		}
		#endregion Properties
		
		#endregion Public Members
		
		#region ClassHelpers
		[CLSCompliant(false)]
		[ComVisible(false)]
		public partial class DetailDataLinkClass : TDataLink.DataLinkClass
		{
			public DetailDataLinkClass()
			{
				FInstanceTypeHandle = typeof(TDetailDataLink).TypeHandle;
				FClassParent = TDataLink.DataLinkClass.Instance;
			}
			
			static DetailDataLinkClass()
			{
				Instance = new TDetailDataLink.DetailDataLinkClass();
				// Runs TDetailDataLink's class constructor, and through it the Db unit's, once
				// Instance exists.
				RuntimeHelpers.RunClassConstructor(typeof(TDetailDataLink).TypeHandle);
			}
			
			public virtual object CreateDataLink()
			{
				object result = new TDetailDataLink();
				return result;
			}
		}
		#endregion ClassHelpers
	}
}
