/*
 * Holds one piece of transfer data, identified by DataId, inside a byte array obtained from the
 * depot's BufferManager. Two of the constructors copy caller data in and wrap the filled bytes in
 * a MemoryStream. The other two only reserve space. Because of rounding or block reuse, the array
 * can be longer than Length. Dispose releases everything in order: stream, array back to the
 * BufferManager, then the entry in the depot. ToLargeDataManifest and the LargeDataManifest
 * contract give a serializable summary of the block. IsExpired lets the depot age out blocks that
 * are not collected.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer
{
    /// <summary>
    /// This class contains the data to be transfered. It serves as an abstraction so that different types
    /// of containers can be used for the actual data.  In this earlier version of the protocol, there is an option
    /// of using a stream or a buffer (byte array) as the underlying container. 
    /// </summary>
    public sealed class LargeDataBlock : IDisposable
    {
        int _dataId;
        DateTime _creationTime;

        // Properties to handle the underlying buffer toggling between MemoryStream and byte[]
        MemoryStream _memoryStream;

        /// <summary>
        /// Returns the memory stream used to support data transfer
        /// </summary>
        public System.IO.MemoryStream MemoryStream
        {
            get
            {
                return _memoryStream;
            }
        }

        // For better performance, we just use a buffer.
        byte[] _buffer;

        /// <summary>
        /// Returns a byte array used to support data transfer
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return _buffer;
            }
        }

        /// <summary>
        /// The depot is both the source of the block's array (through its BufferManager) and the
        /// registry the block removes itself from on Dispose.
        /// </summary>
        LargeDataDeliveryDepot _depot;

        // Dispose closes the stream, returns the buffer and removes the block from the depot
        public void Dispose()
        {
            // The stream is disposed before the array goes back to the BufferManager, because in
            // the copying constructors the stream wraps that same array. Each field is nulled
            // after use, so a second Dispose does nothing and never returns the same array twice.
            if (_memoryStream != null)
            {
                _memoryStream.Dispose();
                _memoryStream = null;
            }
            if (_buffer != null)
            {
                if (_depot != null && _depot.BufferManager != null)
                {
                    // With no depot or no BufferManager, the array is simply dropped rather than
                    // pooled.
                    _depot.BufferManager.ReturnBuffer(_buffer);
                }
                _buffer = null;
            }
            if (_depot != null)
            {
                // The array has already been returned by this point, and the depot entry is
                // removed last by DataId.
                _depot.RemoveData(DataId);
                _depot = null;
            }
        }

        /// <summary>
        /// Primary Key for the object in the LargeDataDeliveryDepot
        /// </summary>
        public int DataId
        {
            get
            {
                return _dataId;
            }
        }

        /// <summary>
        /// Creation time helps the storage depot decide when to remove data when it is not being picked up.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return _creationTime;
            }
        }

        /// <summary>
        /// -1 means expiration is off until the depot assigns a positive value. All constructors
        /// overwrite _length.
        /// </summary>
        int _expiresAfterMilliseconds = -1;
        int _length = -1;

        /// <summary>
        /// Length of the data stored in the block
        /// </summary>
        public int Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// If greater than zero, defines the amount of time an item will remain in the depot before being removed
        /// </summary>
        internal int ExpieresAfterMilliseconds
        {
            get
            {
                return _expiresAfterMilliseconds;
            }
            set
            {
                _expiresAfterMilliseconds = value;
            }
        }

        /// <summary>
        /// Constructs a DataBlock object of the given length
        /// </summary>
        /// <param name="length">length of the data to store. Due to block allocation (if enabled), this number may be smaller than the buffer size.</param>
        /// <param name="depot">Reference to the depot in which this block is stored</param>
        /// <param name="dataId">Identifier to use for this block</param>
        internal LargeDataBlock(int length, LargeDataDeliveryDepot depot, int dataId)
        {
            // Only space is reserved here; no stream is created, so MemoryStream stays null. The
            // single-argument TakeBuffer neither rounds nor searches, so for large lengths the
            // array matches Length exactly.
            _length = length;
            _depot = depot;
            _creationTime = DateTime.Now;
            _dataId = dataId;
            _buffer = _depot.BufferManager.TakeBuffer(_length);
        }

        /// <summary>
        /// Constructs a DataBlock object from a pre-allocated byte array
        /// </summary>
        /// <param name="dataToStore">Preloaded array that will be preserved in the block</param>
        /// <param name="length">length of the data to store. Due to block allocation (if enabled), this number may be smaller than the buffer size.</param>
        /// <param name="depot">Reference to the depot in which this block is stored</param>
        /// <param name="dataId">Identifier to use for this block</param>
        internal LargeDataBlock(byte[] dataToStore, int length, LargeDataDeliveryDepot depot, int dataId)
        {
            _length = length;
            _depot = depot;
            _creationTime = DateTime.Now;
            _dataId = dataId;
            // The array is sized from the source array's full length, but only the first length
            // bytes are copied, and the stream exposes just those bytes. For example, a
            // 200000-byte source with length 150000 gives a 200000-byte array and a 150000-byte
            // stream. The source must hold at least length bytes.
            _buffer = _depot.BufferManager.TakeBuffer(dataToStore.Length);
            Array.Copy(dataToStore, _buffer, _length);
            // A MemoryStream built over an existing array range cannot grow beyond length bytes,
            // and it starts at position 0.
            _memoryStream = new MemoryStream(_buffer, 0, _length);
        }

        /// <summary>
        /// Constructs a DataBlock object of the given length
        /// </summary>
        /// <param name="length">length of the data to store. Due to block allocation (if enabled), this number may be smaller than the buffer size.</param>
        /// <param name="depot">Reference to the depot in which this block is stored</param>
        /// <param name="dataId">Identifier to use for this block</param>
        /// <param name="roundUpByIncrement">If zero, the length is not changed. If some other number (eg 1024), then the length is wasteful but much better for performance.</param>
        /// <param name="useAnyAvailableBlock">If true, the depot will look for the next available block that fits the requested length and use it</param>
        /// <remarks>if this number is zero, the block size is set to length, otherwise the length is round ed up to the next available increment</remarks>
        internal LargeDataBlock(int length, LargeDataDeliveryDepot depot, int dataId, int roundUpByIncrement, bool useAnyAvailableBlock)
        {
            _length = length;
            _depot = depot;
            _creationTime = DateTime.Now;
            _dataId = dataId;
            // Rounding or the fallback search can return an array longer than Length. For example,
            // 100000 with an increment of 1024 yields 100352 bytes, while Length stays 100000.
            _buffer = _depot.BufferManager.TakeBuffer(_length, roundUpByIncrement, useAnyAvailableBlock);
        }

        /// <summary>
        /// Constructs a DataBlock object from a pre-allocated byte array
        /// </summary>
        /// <param name="dataToStore">Preloaded array that will be preserved in the block</param>
        /// <param name="length">length of the data to store. Due to block allocation (if enabled), this number may be smaller than the buffer size.</param>
        /// <param name="depot">Reference to the depot in which this block is stored</param>
        /// <param name="dataId">Identifier to use for this block</param>
        /// <param name="roundUpByIncrement">If zero, the length is not changed. If some other number (eg 1024), then the length is wasteful but much better for performance.</param>
        /// <param name="useAnyAvailableBlock">If true, the depot will look for the next available block that fits the requested length and use it</param>
        /// <remarks>if this number is zero, the block size is set to length, otherwise the length is round ed up to the next available increment</remarks>
        internal LargeDataBlock(byte[] dataToStore, int length, LargeDataDeliveryDepot depot, int dataId, int roundUpByIncrement, bool useAnyAvailableBlock)
        {
            _length = length;
            _depot = depot;
            _creationTime = DateTime.Now;
            _dataId = dataId;
            _buffer = _depot.BufferManager.TakeBuffer(_length, roundUpByIncrement, useAnyAvailableBlock);
            // TakeBuffer never returns fewer than the requested bytes here: rounding only grows
            // the length, and the fallback requires a key of at least length. So the copy fits,
            // provided dataToStore holds at least length bytes.
            Array.Copy(dataToStore, _buffer, _length);
            _memoryStream = new MemoryStream(_buffer, 0, _length);
        }

        /// <summary>
        /// Translates the block to a metadata object
        /// </summary>
        /// <returns>Metadata object for easier communication and checking</returns>
        public LargeDataManifest ToLargeDataManifest(){
            LargeDataManifest manifest = new LargeDataManifest();
            manifest.CreationTime = this.CreationTime;
            if (_buffer != null)
            {
                // DataBytes reports the array's length, not Length. A rounded 100000-byte block
                // reports 100352. After Dispose the array is null and DataBytes keeps its default
                // of 0.
                manifest.DataBytes = _buffer.Length;
            }
            manifest.DataId = this.DataId;
            return manifest;
        }

        /// <summary>
        /// Returns a boolean value of whether this data object is expired or not.
        /// </summary>
        /// <returns>If true, the item has expired. A ExpireAfterMilliseconds value of zero means that the item never expires (or rather will not be removed by default timeout settings).</returns>
        public bool IsExpired()
        {
            // A value of zero or below, including the default -1, means the block never expires.
            if (_expiresAfterMilliseconds <= 0)
            {
                return false;
            }
            // For example, with a limit of 5000 and a block created 6 seconds ago, delta is about
            // 6000 and the block is expired. DateTime.Now is local wall-clock time, so clock
            // adjustments shift the result.
            double delta = DateTime.Now.Subtract(_creationTime).TotalMilliseconds;
            return (delta >= _expiresAfterMilliseconds);
        }
    }

    /// <summary>
    /// This object provides "properties" of LargeDataBlock items in the depot
    /// It helps the FIFO queue see what is available and also for another application
    /// to browse the available data, especially in the use pattern where a producer and consumer share an object model
    /// 
    /// When used as arguments, it allows information about the metadata of a LargeDataBlock to be requested
    /// and delivered in a lightweight, streamable form.
    /// </summary>
    [DataContract]
    public class LargeDataManifest
    {
        /// <summary>
        /// Only these three members are written by the DataContractSerializer.
        /// </summary>
        [DataMember]
        public int DataId { get; set; }
        [DataMember]
        public int DataBytes { get; set; }
        [DataMember]
        public DateTime CreationTime { get; set; }
    }
}
