/*
 * Runs init and shutdown of a ManagedLib.CManaged instance on one dedicated thread, while Execute
 * calls use that instance directly on the caller's thread. A caller hands work to the thread by
 * setting m_funcSelect, signalling m_eventNewWork and blocking on m_eventReadyWork. A counter gate
 * keeps init and a waiting shutdown from overlapping any running Execute. Exit stops the thread
 * and releases the instance.
 */
using System;
using System.Threading;

namespace LUCSharp
{
	class NIMLUWorkThread
	{
		enum FunctSelect
		{
			DoNothing = 0,
			Init,
			Shuttdown,
			ShuttdownWaitExecute,
			ExecuteJagged,
			ExecuteNotJagged
		}
		private Thread m_myThread;
		private AutoResetEvent m_eventNewWork = new AutoResetEvent(false);
		private AutoResetEvent m_eventReadyWork = new AutoResetEvent(false);
		/// <summary>
		/// Defaults to DoNothing, so the worker's first pass only signals readiness.
		/// </summary>
		FunctSelect m_funcSelect;
		private Object m_SyncFunctions = new Object();
		private Object m_SyncExecute = new Object();
		private volatile bool m_run = true;
		private ManagedLib.CManaged m_managed;
		volatile int m_iExecuteIsRunning = 0;
		volatile int m_iInitIsrunning = 0;
		volatile bool m_bInitException;
		System.Exception m_InitException;
		string m_luConfigUrl = "";

		public NIMLUWorkThread(string _luConfigUrl)
		{
			m_luConfigUrl = _luConfigUrl;
			m_myThread = new Thread(new ThreadStart(DoWork));
			m_myThread.Start();
			// Returns only after the worker has finished its first pass and waits on
			// m_eventNewWork.
			m_eventReadyWork.WaitOne();
		}
		~NIMLUWorkThread() 
		{
			try
			{
				Exit();
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}
		public void Init()
		{
			// Serializes Init, Shutdown and Exit, so only one request uses m_funcSelect and the
			// two events at a time.
			lock(m_SyncFunctions)
			{
				m_funcSelect = FunctSelect.Init;
				// Cleared before signalling; if InitWork throws, the worker sets it and stores the
				// exception, which is rethrown here on the caller's thread.
				m_bInitException = false;
				m_eventNewWork.Set();
				m_eventReadyWork.WaitOne();
				if (m_bInitException)
				{
					throw m_InitException;
				}
			}
		}
		public NIMResponse Execute(string _sylelinXmlRequest, byte[][] _binaryData)
		{
			NIMResponse response = null;
			// Waits in 200 ms steps while an init or waiting shutdown holds the gate; the finally
			// block releases the count even if the call throws.
			EnterExecute();
			try
			{
				response = new NIMResponse();
				ManagedLib.CNIMLUResponseJagged res = m_managed.Execute(_sylelinXmlRequest, _binaryData);
				response.BinaryData = res.m_BinaryData;
				response.SylelinXmlData = res.m_sylelinXmlData;
				response.ErrorCode = res.m_errorCode;
				response.ErrorMessage = res.m_errorMessage;
				response.BinaryDataSubdirectory = res.m_binaryDataSubdirectory;
			}
			finally
			{
				ExitExecute();
			}
			return response;
		}
		public NIMResponseNotJagged Execute(string _sylelinXmlRequest, byte[,] _binaryData,
			uint _sizeY, uint _sizeX)
		{
			NIMResponseNotJagged response = null;
			EnterExecute();
			try
			{
				response = new NIMResponseNotJagged();
				ManagedLib.CNIMLUResponse res = m_managed.Execute(_sylelinXmlRequest, _binaryData,
					_sizeY, _sizeX);
				response.BinaryData = res.m_BinaryData;
				response.SylelinXmlData = res.m_sylelinXmlData;
				response.ErrorCode = res.m_errorCode;
				response.ErrorMessage = res.m_errorMessage;
				response.BinaryDataSubdirectory = res.m_binaryDataSubdirectory;
			}
			finally
			{
				ExitExecute();
			}
			return response;
		}
		public void Shutdown(bool _bWaitExecute)
		{
			lock (m_SyncFunctions)
			{
				// With waiting, the worker enters the gate first, so shutdown starts only after
				// running Execute calls finish.
				m_funcSelect = _bWaitExecute ? FunctSelect.ShuttdownWaitExecute :
					FunctSelect.Shuttdown;
				m_eventNewWork.Set();
				m_eventReadyWork.WaitOne();
			}
		}

		public void Exit()
		{
			lock (m_SyncFunctions)
			{
				// Prevents a second Exit, such as one from the finalizer, from waiting on a
				// stopped worker.
				if (m_run)
				{
					m_run = false;
					m_funcSelect = FunctSelect.DoNothing;
					m_eventNewWork.Set();
					// The worker wakes, sees m_run false, leaves its loop and signals
					// m_eventReadyWork once more.
					m_eventReadyWork.WaitOne();
				}
				if (m_managed != null)
				{
					m_managed.Exit();
					m_managed = null;
				}
			}
		}

		#region Help methods
		/// <summary>
		/// Check and increment happen under m_SyncExecute, so they cannot interleave with
		/// EnterInit's check of the Execute count.
		/// </summary>
		private void EnterExecute()
		{
			bool dowait = true;
			while (dowait)
			{
				Monitor.Enter(m_SyncExecute);
				dowait = m_iInitIsrunning > 0;
				if (!dowait)
				{
					m_iExecuteIsRunning++;
				}
				Monitor.Exit(m_SyncExecute);
				if (dowait)
				{
					Thread.Sleep(200);
				}
			}
		}
		private void ExitExecute()
		{
			Monitor.Enter(m_SyncExecute);
			m_iExecuteIsRunning--;
			Monitor.Exit(m_SyncExecute);
		}
		private void EnterInit()
		{
			bool dowait = true;
			while (dowait)
			{
				Monitor.Enter(m_SyncExecute);
				dowait = m_iExecuteIsRunning > 0;
				if (!dowait)
				{
					m_iInitIsrunning++;
				}
				Monitor.Exit(m_SyncExecute);
				if (dowait)
				{
					Thread.Sleep(200);
				}
			}
		}
		private void ExitInit()
		{
			Monitor.Enter(m_SyncExecute);
			m_iInitIsrunning--;
			Monitor.Exit(m_SyncExecute);
		}
		private void InitWork()
		{
			EnterInit();
			try
			{
				// The first init creates the instance from the config file; later inits reuse it
				// and call its Init.
				if (m_managed == null)
				{
					NIMLUConfigReader luConfReader = new NIMLUConfigReader();
					NIMLUConfig luConfig = luConfReader.Read(m_luConfigUrl);
					m_managed = new ManagedLib.CManaged(luConfig.JavaHome, luConfig.ArgsArray);
				}
				else
				{
					m_managed.Init();
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				ExitInit();
			}
		}
		private void ShutdownWork(bool _bWaitExecute)
		{
			if (_bWaitExecute)
			{
				EnterInit();
			}

			try
			{
				m_managed.Shutdown();
			}
			finally
			{
				if (_bWaitExecute)
				{
					ExitInit();
				}
			}
		}
		private void DoWork()
		{
			while (m_run)
			{
				if (m_run)
				{
					try
					{
						switch (m_funcSelect)
						{
							case FunctSelect.Init:
								InitWork();
								break;
							case FunctSelect.ShuttdownWaitExecute:
								ShutdownWork(true);
								break;
							case FunctSelect.Shuttdown:
								ShutdownWork(false);
								break;
						}
					}
					catch (System.Exception ex)
					{
						// Only an Init failure is passed back; a shutdown failure ends here and
						// Shutdown returns normally.
						switch (m_funcSelect)
						{
							case FunctSelect.Init:
								m_bInitException = true;
								m_InitException = ex;
								break;
						}
					}
					// Reset so a later wake-up without a new selection does nothing.
					m_funcSelect = FunctSelect.DoNothing;
				}
				m_eventReadyWork.Set();
				m_eventNewWork.WaitOne();
			}
			m_eventReadyWork.Set();
		}
		#endregion
	}
}
