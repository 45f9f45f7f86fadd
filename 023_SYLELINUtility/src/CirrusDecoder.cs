/*
 * Scrambles a byte array in place by swapping blocks and XOR-ing bytes. Each step is its own
 * inverse, so Decode undoes Encode by running the same steps in reverse order.
 */
using System;
using System.Text;

namespace SYLELIN.Utility
{
    public static class CirrusDecoder
    {
        private const int CHUNK_SIZE = 0xFD;

        public static void Encode( byte[] data ) //Encoder
        {
            // The block length is a fifth of the array for up to 0x4F1 bytes, otherwise 0xFD; for
            // example, 500 bytes gives 100, so bytes 0-99 swap with bytes 300-399, at offset
            // 500*3/5.
            int size = ( data.Length <= 0x4F1 ) ? ( data.Length / 5 ) : CHUNK_SIZE;

            byte[] tmp = new byte[size];

            System.Array.Copy( data, tmp, size );

            System.Array.Copy( data, data.Length * 3 / 5, data, 0, size );

            System.Array.Copy( tmp, 0, data, data.Length * 3 / 5, size );

            // A 1265-byte array also gives 253 here, so this second, fixed-offset swap runs for it
            // as well as for every longer array.
            if( size == CHUNK_SIZE )
            {
                System.Array.Copy( data, 0x17, tmp, 0, CHUNK_SIZE );

                System.Array.Copy( data, 0x2FB, data, 0x17, CHUNK_SIZE );

                System.Array.Copy( tmp, 0, data, 0x2FB, CHUNK_SIZE );
            }

            if( data.Length > 0x3E8 )
            {
                // XOR with 0x5A is its own inverse, so applying it again in Decode restores the
                // bytes at indices 0, 7, 14 and so on.
                for( int i = 0; i < data.Length; i += 7 )
                {
                    data[i] ^= 0x5A;
                }
            }
        }

        /// <summary>
        /// Restoring needs the reverse order: XOR first, then the fixed-offset swap, then the swap
        /// of the first fifth.
        /// </summary>
        public static void Decode( byte[] data ) //Decoder
        {
            int size = ( data.Length <= 0x4F1 ) ? ( data.Length / 5 ) : CHUNK_SIZE;
            byte[] tmp = new byte[size];

            if( data.Length > 0x3E8 )
            {
                for( int i = 0; i < data.Length; i += 7 )
                {
                    data[i] ^= 0x5A;
                }
            }

            if( size == CHUNK_SIZE )
            {
                System.Array.Copy( data, 0x17, tmp, 0, CHUNK_SIZE );

                System.Array.Copy( data, 0x2FB, data, 0x17, CHUNK_SIZE );

                System.Array.Copy( tmp, 0, data, 0x2FB, CHUNK_SIZE );
            }

            System.Array.Copy( data, tmp, size );

            System.Array.Copy( data, data.Length * 3 / 5, data, 0, size );

            System.Array.Copy( tmp, 0, data, data.Length * 3 / 5, size );

            tmp = null;
        }
    }
}
