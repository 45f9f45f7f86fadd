using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer
{
    /// <summary>
    /// Keeps large data blocks by id until they are picked up. The producer submits data and hands out
    /// the manifest; the consumer retrieves it by id (through a streamer when it lives in another
    /// process) and closes it. Buffers come from, and go back to, a LargeArrayRecycler.
    /// </summary>
    public sealed class LargeDataDeliveryDepot : IDisposable
    {
        private readonly Dictionary<int, LargeDataBlock> _blocks = new Dictionary<int, LargeDataBlock>();
        private readonly LargeArrayRecycler _bufferManager = new LargeArrayRecycler();
        private int _lastDataId;

        /// <summary>
        /// The number of blocks that expire (live data, which may be dropped) at which the depot is full. Zero: never full.
        /// </summary>
        public int MaxDataCount { get; set; }

        /// <summary>
        /// True while MaxDataCount unexpired blocks that expire are held: a producer of live data drops it then, since
        /// its consumer has not yet taken what it was given.
        /// </summary>
        public bool IsFull
        {
            get
            {
                lock (_blocks)
                {
                    return MaxDataCount > 0 && _blocks.Values.Count(block => block.ExpieresAfterMilliseconds > 0 && !block.IsExpired()) >= MaxDataCount;
                }
            }
        }

        public LargeArrayRecycler BufferManager
        {
            get { return _bufferManager; }
        }

        public void PreallocateMemoryBlocks(long length, int blockCount)
        {
            _bufferManager.PreallocateMemoryBlocks(length, blockCount);
        }

        private int NextDataId()
        {
            lock (_blocks)
            {
                return ++_lastDataId;
            }
        }

        private void Add(LargeDataBlock block)
        {
            lock (_blocks)
            {
                _blocks.Add(block.DataId, block);
            }
        }

        /// <summary>
        /// Returns an empty block of at least the given length, kept in the depot until disposed.
        /// </summary>
        public LargeDataBlock ReserveData(int length, int roundUpByIncrement, bool useAnyAvailableBlock)
        {
            var block = new LargeDataBlock(length, this, NextDataId(), roundUpByIncrement, useAnyAvailableBlock);
            Add(block);
            return block;
        }

        public LargeDataManifest SubmitData(byte[] data, int length, int roundUpByIncrement, bool useAnyAvailableBlock)
        {
            return SubmitData(data, length, roundUpByIncrement, useAnyAvailableBlock, 0);
        }

        /// <summary>
        /// Copies the first length bytes of data into a new block and returns its manifest.
        /// </summary>
        public LargeDataManifest SubmitData(byte[] data, int length, int roundUpByIncrement, bool useAnyAvailableBlock, int expiresAfterMilliseconds)
        {
            var block = new LargeDataBlock(data, length, this, NextDataId(), roundUpByIncrement, useAnyAvailableBlock);
            block.ExpieresAfterMilliseconds = expiresAfterMilliseconds;
            Add(block);
            LargeDataManifest manifest = block.ToLargeDataManifest();
            manifest.DataBytes = length;
            return manifest;
        }

        /// <summary>
        /// Returns the block with this id, or null if it is not (or no longer) in the depot.
        /// </summary>
        public LargeDataBlock RetrieveData(int dataId)
        {
            lock (_blocks)
            {
                LargeDataBlock block;
                return _blocks.TryGetValue(dataId, out block) ? block : null;
            }
        }

        /// <summary>
        /// Pulls the data a manifest describes through the streamer into a new local block; null on failure.
        /// </summary>
        public LargeDataBlock RetrieveData(ILargeDataStreamer largeDataStreamer, LargeDataManifest manifest, int roundUpByIncrement, bool useAnyAvailableBlock)
        {
            LargeDataBlock block = ReserveData(manifest.DataBytes, roundUpByIncrement, useAnyAvailableBlock);
            if (!largeDataStreamer.TransferToBuffer(manifest.DataId, block.Buffer, manifest.DataBytes))
            {
                block.Dispose();
                return null;
            }
            return block;
        }

        /// <summary>
        /// Removes the block and gives its buffer back.
        /// </summary>
        public void RemoveData(int dataId)
        {
            LargeDataBlock block;
            lock (_blocks)
            {
                if (!_blocks.TryGetValue(dataId, out block))
                {
                    return;
                }
                _blocks.Remove(dataId);
            }
            block.Dispose();
        }

        public void RemoveExpiredBlocks()
        {
            List<int> expired;
            lock (_blocks)
            {
                expired = _blocks.Values.Where(block => block.IsExpired()).Select(block => block.DataId).ToList();
            }
            foreach (int dataId in expired)
            {
                RemoveData(dataId);
            }
        }

        public void WriteToLog(string value)
        {
            _bufferManager.WriteToLog(value);
        }

        public void WriteInventoryToLog()
        {
            lock (_blocks)
            {
                foreach (LargeDataBlock block in _blocks.Values)
                {
                    WriteToLog("Block " + block.DataId.ToString(CultureInfo.InvariantCulture) + " length " + block.Length.ToString(CultureInfo.InvariantCulture) + " created " + block.CreationTime.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
                }
            }
            WriteToLog("Recycler " + _bufferManager.Report());
        }

        public void Dispose()
        {
            List<int> ids;
            lock (_blocks)
            {
                ids = _blocks.Keys.ToList();
            }
            foreach (int dataId in ids)
            {
                RemoveData(dataId);
            }
        }
    }
}
