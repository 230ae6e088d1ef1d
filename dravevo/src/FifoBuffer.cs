using System;

namespace dravevo
{
	/// <summary>
	/// This class describes fifo buffer with fixed size.
	/// </summary>
	public class FifoBuffer
	{
		/// <summary>
		/// Ring buffer where readPointer == writePointer means empty. One slot is always left free
		/// so that a full buffer never looks empty.
		/// </summary>
		byte[] buffer;                      // Buffer
		int readPointer = 0;                // Read pointer position
		int writePointer = 0;               // Write pointer position
		int bufferSize = 0;                 // Buffer size

		/// <summary>
		/// Create fifo buffer with fixed size (number of data bytes).
		/// </summary>
		/// <param name="bufferSize">Buffer size</param>
		public FifoBuffer(int bufferSize)
		{
			this.bufferSize = bufferSize;
			buffer = new byte[bufferSize];
		}

		/// <summary>
		/// Return number of bytes waiting in the buffer.
		/// </summary>
		/// <returns>Return number of bytes waiting in the buffer</returns>
		public int Count()
		{
			// Example with bufferSize 8: read 6 and write 2 give 8 - (6 - 2) = 4 bytes waiting.
			if (writePointer >= readPointer)            // Not finished a circle
			{
				return (writePointer - readPointer);
			}
			else                                        // WritePointer is in next circle
			{
				return (bufferSize - (readPointer - writePointer));
			}
		}

		/// <summary>
		/// Clear buffer.
		/// </summary>
		public void Clear()
		{
			readPointer = 0;
			writePointer = 0;
			// Allocating a new array also zeroes the old contents.
			buffer = new byte[bufferSize];
		}

		/// <summary>
		/// Return byte in buffer without moving read pointer
		/// </summary>
		public byte showByte(int offset)
		{
			int rp = 0;
			// The offset wraps once around the end, e.g. read 6 plus offset 3 in size 8 reads
			// index 1.
			if (readPointer + offset < bufferSize)
			{
				rp = readPointer + offset;
			}
			else
			{
				rp = readPointer + offset - bufferSize;
			}
			return buffer[rp];
		}

		/// <summary>
		/// Read byte from buffer.
		/// </summary>
		/// <returns>Return buffer</returns>
		public byte ReadByte()
		{
			if (Count() > 0)
			{
				byte bt = buffer[readPointer];
				IncrementReadPointer();
				return bt;
			}
			else
			{
				throw new NotImplementedException("Buffer is empty.");
			}
		}

		/// <summary>
		/// Read bytes from buffer.
		/// </summary>
		/// <returns>Returns buffer</returns>
		public byte[] ReadBytes(int count)
		{
			byte[] readBytes = new byte[count];
			for (int i = 0; i < count; i++)
			{
				if (Count() > 0)
				{
					byte bt = buffer[readPointer];
					IncrementReadPointer();
					readBytes[i] = bt;
				}
				else
				{
					throw new NotImplementedException("Buffer is empty.");
				}
			}
			return readBytes;
		}

		/// <summary>
		/// Write byte into buffer.
		/// </summary>
		/// <param name="bt">Byte which will be written</param>
		public void WriteByte(byte bt)
		{
			// Refuses once bufferSize - 1 bytes are waiting, so usable capacity is one less than
			// the size passed in.
			if (Count() < bufferSize - 1)
			{
				buffer[writePointer] = bt;
				IncrementWritePointer();
			}
			else
			{
				throw new NotImplementedException("Buffer is full.");
			}
		}

		/// <summary>
		/// Increment read pointer position.
		/// </summary>
		void IncrementReadPointer()
		{
			if (readPointer < (bufferSize - 1))
			{
				readPointer++;
			}
			else
			{
				readPointer = 0;
			}
		}

		/// <summary>
		/// Increment write pointer position.
		/// </summary>
		void IncrementWritePointer()
		{
			if (writePointer < (bufferSize - 1))
			{
				writePointer++;
			}
			else
			{
				writePointer = 0;
			}
		}
	}
}
