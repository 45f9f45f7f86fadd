/*
 * Keeps a pool of large byte arrays, keyed by exact length, so that repeated transfers can reuse
 * arrays instead of allocating new large-object-heap blocks. TakeBuffer hands out an array and
 * removes it from the pool. ReturnBuffer puts an array back under its length. Arrays under
 * MIN_LOH_SIZE never enter the pool. PreallocateMemoryBlocks fills the pool ahead of time through
 * ReturnBuffer. The pool dictionary and the optional log file share one lock, so calls from
 * several threads are serialized. Report summarizes what is currently held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer
{
    /// <summary>
    /// This class implements a simple recycling technique for large buffers.
    /// 
    /// The issue it is supposed to handle is that large managed arrays end up 
    /// in the large object heap of the managed memory and can cause OutOfMemory
    /// exceptions if there are too many such blocks created and the CLR cannot 
    /// find room for another one.
    /// 
    /// This class returns an array of the requested length. If buffers are
    /// not returned, it behaves like a simple new allocation.
    /// If the buffer is returned, it is put in a dictionary for access with 
    /// the length as a key. Then future requests for that size will be satisfied
    /// by arrays in the dictionary.
    /// 
    /// The net effect is to have arrays most frequently used remain pinned 
    /// in the memory space without creating new pinning.
    /// 
    /// </summary>
    public class LargeArrayRecycler
    {
        /// <summary>
        /// Requests and returns below this many bytes bypass the cache completely: TakeBuffer
        /// allocates them fresh without rounding, and ReturnBuffer drops them.
        /// </summary>
        private const int MIN_LOH_SIZE = 85000;

        string _logPath = "";
        /// <summary>
        /// The first time a non-empty path is assigned while no path is set, any existing file at
        /// that path is deleted so the log starts empty. Later reassignments keep whatever file
        /// they point to. Assigning an empty string turns logging off.
        /// </summary>
        public string LogPath
        {
            get
            {
                return _logPath;
            }
            set
            {
                if (value.Length > 0 && _logPath.Length == 0)
                {
                    if (File.Exists(value))
                    {
                        File.Delete(value);
                    }
                }
                _logPath = value;
            }
        }

        /// <summary>
        /// Each block is allocated and passed straight to ReturnBuffer, so it lands in the cache
        /// under its length for later TakeBuffer calls. For example, (100352, 3) leaves three
        /// 100352-byte arrays under one key. Lengths below MIN_LOH_SIZE are allocated and then
        /// discarded.
        /// </summary>
        public void PreallocateMemoryBlocks(long length, int blockCount)
        {
            for (int i = 0; i < blockCount; i++)
            {
                WriteToLog("Preallocate " + length.ToString(CultureInfo.InvariantCulture));
                ReturnBuffer(new byte[length]);
            }
        }

        /// <summary>
        /// Lock for the cache and the log file
        /// </summary>
        private object _syncRoot = new object();

        // a cache that is a collection of collections of byte arrays
        // the byte[].Length is the key to the list
        // if you request a new array of a certain length, it is drawn from collection if possible
        private Dictionary<long, List<byte[]>> _cache = new Dictionary<long, List<byte[]>>();

        // Default case is just allocate the length
        public byte[] TakeBuffer(long length)
        {
            // No rounding and no fallback search, so a cached array is reused only when its length
            // equals the request exactly.
            return TakeBuffer(length, 0, false);
        }

        /// <summary>
        /// Returns a buffer of at least the requested length, reusing a cached one if possible.
        /// </summary>
        /// <param name="length"></param>
        /// <param name="roundToIncrement">
        /// Length of pinned memory block will be rounded up by this number.  If zero, no rounding.
        /// For example, if a length of 1000 is requested but roundToIncrement is 1024, the actual length
        /// of the assigned array will be 1024.
        /// </param>
        /// <param name="useAnyAvailableBlock">
        /// If true and roundToIncrement discovery fails due to an unrounded block being in the cache, then
        /// the smallest fitting block in the cache will be chosen even if its length is smaller than the requested
        /// numbers (providing at least the requested length is available)
        /// </param>
        public byte[] TakeBuffer(long length, int roundToIncrement, bool useAnyAvailableBlock)
        {
            //if you need an array of size smaller than the LOH, just allocate it
            // and don't cache.
            if (length < MIN_LOH_SIZE)
            {
                // Small requests get exactly the requested length; the rounding increment is
                // ignored for them.
                return new byte[length];
            }
            byte[] buffer;
            long newLength = length;
            // adjust to make round number if requested
            if (roundToIncrement > 0)
            {
                // Round up to the next multiple. For example, 100000 with an increment of 1024
                // leaves 672 over (97 × 1024 = 99328), so newLength becomes 98 × 1024 = 100352.
                // Lengths already on a multiple are kept.
                if (newLength % roundToIncrement != 0)
                {
                    newLength = (length / roundToIncrement + 1) * roundToIncrement;
                }
            }
            
            lock (_syncRoot)
            {
                // First check for use of any available block
                if (useAnyAvailableBlock)
                {
                    // The fallback runs only when no key equals the rounded length. It compares
                    // keys against the unrounded request, so a cached array between the two
                    // lengths can be chosen. For example, a request for 100000 rounded to 100352,
                    // with keys 120000 and 150000 cached, settles on 120000.
                    if (!_cache.ContainsKey(newLength))
                    {
                        // the block was not found so search those currently allocated for one that can be made available
                        int smallestLength = int.MaxValue;
                        int tmpLength;
                        // Every key is considered, including keys whose list is currently empty.
                        // When such a key wins, the lookup below finds no buffer, and a new array
                        // of that key's length is allocated.
                        foreach (long block in _cache.Keys)
                        {
                            tmpLength = Convert.ToInt32(block);
                            if (tmpLength >= length && tmpLength < smallestLength)
                            {
                                smallestLength = tmpLength;
                            }
                        }
                        // and if found, reset the newLength to that number
                        if (smallestLength < int.MaxValue)
                        {
                            newLength = smallestLength;
                        }
                    }
                }
                // and now look for the block ..
                if (_cache.ContainsKey(newLength))
                {
                    // take the first buffer from the list if there is one
                    List<byte[]> list = _cache[newLength];
                    // A key stays in the dictionary after all of its arrays are taken, so its list
                    // can be empty. An empty list falls through to a fresh allocation.
                    if (list.Count > 0)
                    {
                        buffer = list.First();
                        // Taking the array out of the list keeps two callers from holding the same
                        // array at once. Arrays compare by reference, so exactly this instance is
                        // removed.
                        list.Remove(buffer);
                        ApplicationStatus.ReportDebugData(Report(), "Large Array Recycler", "Reuse Buffer", "TakeBuffer", 0, buffer.Length);
                        WriteToLog("Takebuffer Reuse " + buffer.Length.ToString(CultureInfo.InvariantCulture));
                        return buffer;
                    }
                }
                // create if not found, and don't cache
                buffer = new byte[newLength];
                ApplicationStatus.ReportDebugData("Large Array Recycler", "Allocate New Buffer", "TakeBuffer", 0, Convert.ToInt32(buffer.Length));
                WriteToLog("Takebuffer New " + buffer.Length.ToString(CultureInfo.InvariantCulture));
                WriteToLog(Environment.StackTrace);
                return buffer;
            }
           
        }

        /// <summary>
        /// Puts a buffer back in the cache. Buffers below MIN_LOH_SIZE are not cached.
        /// </summary>
        /// <param name="buffer"></param>
        public void ReturnBuffer(byte[] buffer)
        {
            if (buffer.Length < MIN_LOH_SIZE)
            {
                return;
            }
            List<byte[]> list;
            lock (_syncRoot)
            {
                // Return.Length is an int and is widened to the long key, so an array always files
                // under its exact length.
                if (_cache.ContainsKey(buffer.Length))
                {
                    list = _cache[buffer.Length];
                } else
                {
                    list = new List<byte[]>();
                    _cache.Add(buffer.Length, list);
                }
                // List.Contains compares arrays by reference. Returning the same array twice
                // therefore keeps a single entry, and that array cannot later be handed to two
                // callers.
                if (!list.Contains(buffer))
                {
                    list.Add(buffer);
                }
                // WriteToLog takes _syncRoot again. Monitor locks are re-entrant, so this nested
                // call from inside the lock does not block.
                WriteToLog("Return buffer " + buffer.Length);
                ApplicationStatus.ReportDebugData(Report(), "Large Array Recycler", "Return Buffer", "ReturnBuffer", 0, buffer.Length);
            }
        }

        /// <summary>
        /// Lists each length that still has cached arrays as {length:count}, followed by the total
        /// bytes held. For example, two 100352-byte arrays give "{100352:2}  Total: 200704". Keys
        /// with empty lists are left out.
        /// </summary>
        public string Report()
        {
            StringBuilder sb = new StringBuilder();
            long sum = 0;
            int count;
            lock (_syncRoot)
            {
                foreach (long key in _cache.Keys)
                {
                    count = _cache[key].Count;
                    if (count > 0)
                    {
                        sum += key * count;
                        sb.Append("{" + key.ToString(CultureInfo.InvariantCulture) + ":" + count.ToString(CultureInfo.InvariantCulture) + "} ");
                    }
                }
            }
            sb.Append(" Total: " + sum.ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// The file is opened in append mode, written and closed on every call. Holding the cache
        /// lock keeps concurrent lines from interleaving or colliding on the open file. An empty
        /// LogPath makes the call a no-op.
        /// </summary>
        public void WriteToLog(string value)
        {
            if (_logPath.Length == 0)
            {
                return;
            }
            lock (_syncRoot)
            {
                StreamWriter writer = new StreamWriter(LogPath, true);
                writer.WriteLine(value);
                writer.Close();
            }
        }
    }
}
