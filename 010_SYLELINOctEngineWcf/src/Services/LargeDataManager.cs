using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Services
{
	/// <summary>
	/// Represents the class used to manage the delivery of large pieces of data.
	/// </summary>
	class LargeDataManager
	{
		private readonly static object _syncRoot = new object();
		/// <summary>
		/// Volatile, so a thread in the unlocked first check sees a fully constructed instance once
		/// it is published.
		/// </summary>
		private static volatile LargeDataManager _singletonInstance;
		LargeDataDeliveryDepot _largeDataDeliveryDepot;

		/// <summary>
		/// Will Constructs the <see cref="LargeDataManager"/> class.
		/// </summary>
		private LargeDataManager()
		{
			_largeDataDeliveryDepot = new LargeDataDeliveryDepot();
			// Live frames are dropped while the shared depot holds two that no client has taken yet.
			_largeDataDeliveryDepot.MaxDataCount = 2;
		}

		/// <summary>
		/// Will get the Singleton instance of the <see cref="LargeDataManager" />.
		/// </summary>
		public static LargeDataManager Instance
		{
			get
			{
				if (_singletonInstance == null)
				{
					// Double checked lock: the second check stops two threads that both passed the
					// first check from each creating an instance.
					lock (_syncRoot)
					{
						if (_singletonInstance == null)
						{
							_singletonInstance = new LargeDataManager();
						}
					}
				}

				return _singletonInstance;
			}
		}

		/// <summary>
		/// Will get a reference to the <see cref="LargeDataDeliveryDepot"/> utility 
		/// managed by the <see cref="LargeDataManager"/> class.
		/// </summary>
		public LargeDataDeliveryDepot LargeDataDeliveryDepot
		{
			get
			{
				return _largeDataDeliveryDepot;
			}
		}
	}
}
