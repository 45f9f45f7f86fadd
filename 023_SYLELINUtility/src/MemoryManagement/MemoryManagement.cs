/*
 * Forces full garbage collections on demand and reports managed memory use as readable text.
 * FlushMemoryAndDefragmentLargeObjectHeap requests a one-time large object heap compaction and
 * measures memory. It then times a call to FlushMemory, measures again and returns a report.
 * FlushMemory collects all generations, records the remaining figure and waits for finalizers.
 */
using System;
using System.Diagnostics;
using System.Runtime;



namespace SYLELIN.Utility.MemoryManagement
{
    /// <summary>
    /// Public  class  which  encapsulates  memory  management  functions
    /// </summary>
    public static class MemoryManagement
    {
        #region Properties

        /// <summary>
        /// Number of bytes in one megabyte
        /// </summary>
        private const int MegaByte = 1048576;

        #endregion Properties

        #region Public Methods


        /// <summary>
        /// Collects all generations of memory and performs the LOH compaction
        /// </summary>
        public static string FlushMemoryAndDefragmentLargeObjectHeap()
        {
            string outputString = "The large object heap (LOH) will be compacted. \r\n";

            // CompactOnce applies to the next blocking full collection, after which the runtime
            // resets the setting to Default, so it has to be set again on every call.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

            // Calculate the number of  megabytes  used in managed  memory  now
            int mbAllocated = System.Convert.ToInt32((System.GC.GetTotalMemory(true)/MegaByte));
            // The figure above comes from integer division and is truncated, e.g. 5,500,000 bytes
            // / 1,048,576 gives 5, not 5.25. Passing true to GetTotalMemory lets a collection
            // finish before the count is read.
            outputString = outputString + string.Format("Number of Megabytes currently allocated in managed memory (before LOH compact): {0} MB \r\n", mbAllocated);

            // Start a stopwatch to measure how long it takes to GC
            Stopwatch stopWatch = new Stopwatch();
            // The stopwatch brackets only FlushMemory. The elapsed time is printed as hours,
            // minutes and whole seconds, so a run of 0.8 seconds shows as 00:00:00.
            stopWatch.Restart();

            MemoryManagement.FlushMemory();

            // Stop the stopwatch
            stopWatch.Stop();

            // Calculate the number of megabytes freed 
            mbAllocated = System.Convert.ToInt32((System.GC.GetTotalMemory(true)/MegaByte));


            // Show how much time it took to do the above garabge collection and large object heap compaction
            outputString = outputString + string.Format("GC and LOH compact operation time elapsed {0:hh\\:mm\\:ss} \r\n", stopWatch.Elapsed);

            outputString = outputString + string.Format("Number of Megabytes currently allocated in managed memory (after LOH compact): {0} MB \r\n", mbAllocated);
            return outputString;
        }

        /// <summary>
        /// Collects all generations of memory
        /// </summary>
        public static string FlushMemory()
        {
            // Forced mode makes the collection run immediately across generations 0 through
            // GC.MaxGeneration instead of leaving the timing to the runtime.
            string outputString = "Calling Garbage Collector with option GC.MaxGeneration and  GCCollectionMode.Forced \r\n";

            // This overload of Collect is used to  specify a maximum generation and a mode in which the garbage collection  should  take place  
            // This  function  manually  collects all generations of memory
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            // Calculate the number of megabytes freed 
            int mbAllocated = System.Convert.ToInt32((System.GC.GetTotalMemory(true)/MegaByte));
            outputString = outputString + string.Format("Number of Megabytes currently allocated in managed memory: {0} MB  \r\n", mbAllocated);

            //Ensures that the current  thread  waits  to return  control  until  the  finalizers  
            //have  been  executed  for  all  finalizable  objects  in  the  program
            GC.WaitForPendingFinalizers();
            return outputString;
        }
        #endregion Public Methods
    }
}
