// Stand-in for the bit writer of the author's PPMAEncoder library, which can't be had. It holds
// only the members that JPEGEnhancer calls.
using System;
using System.IO;

namespace PPMAEncoder
{
    /// <summary>
    /// Packs single bits into bytes, most significant bit first, and writes each byte to the
    /// stream as soon as it is full.
    /// </summary>
    public class ByteStreamWriter : IDisposable
    {
        private readonly Stream _stream;
        private int _currentByte;
        private int _bitsInCurrentByte;

        public ByteStreamWriter(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Bits taken by Write, not counting the padding of FillZeroForByteEnding.
        /// </summary>
        public int TotalPayloadBits { get; private set; }

        public void Write(int bit)
        {
            _currentByte = (_currentByte << 1) | (bit & 1);
            _bitsInCurrentByte++;
            TotalPayloadBits++;
            if (_bitsInCurrentByte == 8)
            {
                WriteCurrentByte();
            }
        }

        /// <summary>
        /// Pads a partial byte with zero bits and writes it; does nothing when no bit is pending.
        /// </summary>
        public void FillZeroForByteEnding()
        {
            if (_bitsInCurrentByte > 0)
            {
                _currentByte <<= 8 - _bitsInCurrentByte;
                WriteCurrentByte();
            }
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Releases the stream without writing to it, so it is safe after the stream is disposed.
        /// </summary>
        public void Dispose()
        {
            _stream.Dispose();
        }

        private void WriteCurrentByte()
        {
            _stream.WriteByte((byte) _currentByte);
            _currentByte = 0;
            _bitsInCurrentByte = 0;
        }
    }
}
