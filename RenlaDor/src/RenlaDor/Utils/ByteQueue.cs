/*
 * Fixed-size ring buffer of bytes shared between a writing thread and a reading thread, guarded by
 * its own monitor. read blocks until at least one byte is stored and write blocks while the buffer
 * is full; each side pulses the other only when it leaves the empty or full state. mHead marks the
 * oldest byte and mStoredBytes the count, so the free region starts at (mHead + mStoredBytes)
 * wrapped around the array.
 */
using System;

namespace RenlaDor.Utils
{
    public class ByteQueue
    {
        /// <summary>
        /// Backing array whose length is the queue capacity; mHead is always kept in [0, length).
        /// </summary>
        private byte[] mBuffer;
        private int mHead;
        private int mStoredBytes;

        public ByteQueue(int size)
        {
            mBuffer = new byte[size];
        }

        public int getBytesAvailable()
        {
            lock (this)
            {
                return mStoredBytes;
            }
        }

        /// <summary>
        /// Copies up to length bytes into buffer at offset and returns how many were copied, which
        /// can be fewer than asked for but is never zero for a positive length. A zero length
        /// returns at once without locking or blocking; a negative length or a range past the end
        /// of buffer throws ArgumentException.
        /// </summary>
        public int read(byte[] buffer, int offset, int length)
        {
            if (length + offset > buffer.Length)
            {
                throw new ArgumentException("length + offset > buffer.length");
            }
            else if (length < 0)
            {
                throw new ArgumentException("length < 0");
            }
            else if (length == 0)
            {
                return 0;
            }
            else
            {
                lock (this)
                {
                    while (mStoredBytes == 0)
                    {
                        // Releases the lock while waiting and rechecks after each wake, so the
                        // loop ends only once a writer has stored data.
                        System.Threading.Monitor.Wait(this);
                    }
                    int totalRead = 0;
                    int bufferLength = mBuffer.Length;
                    // Captured before reading so the pulse below fires only on the
                    // full-to-not-full transition, when a writer may be blocked.
                    bool wasFull = bufferLength == mStoredBytes;
                    while (length > 0 && mStoredBytes > 0)
                    {
                        // Reads at most up to the array end per pass, then wraps. With length 8,
                        // mHead 6 and 4 bytes stored, the first pass copies 2, mHead wraps to 0
                        // and the second pass copies the other 2.
                        int lengthToRead = Math.Min(bufferLength - mHead, mStoredBytes);
                        int r = Math.Min(length, lengthToRead);
                        Array.Copy(mBuffer, mHead, buffer, offset, r);
                        mHead += r;
                        if (mHead >= bufferLength)
                        {
                            mHead = 0;
                        }
                        mStoredBytes -= r;
                        length -= r;
                        offset += r;
                        totalRead += r;
                    }
                    if (wasFull)
                    {
                        System.Threading.Monitor.Pulse(this);
                    }
                    return totalRead;
                }
            }
        }

        /// <summary>
        /// Stores bytes from buffer and returns how many were stored, blocking only while the queue
        /// is full. Each call fills a single contiguous free span, so a call can store fewer bytes
        /// than given and callers must loop on the returned count.
        /// </summary>
        public int write(byte[] buffer, int offset, int length)
        {
            if (length + offset > buffer.Length)
            {
                throw new ArgumentException("length + offset > buffer.length");
            }
            else if (length < 0)
            {
                throw new ArgumentException("length < 0");
            }
            else if (length == 0)
            {
                return 0;
            }
            else
            {
                lock (this)
                {
                    int bufferLength = mBuffer.Length;
                    bool wasEmpty = mStoredBytes == 0;
                    while (bufferLength == mStoredBytes)
                    {
                        System.Threading.Monitor.Wait(this);
                    }
                    // Finds the first free slot and the size of the free span that runs without
                    // wrapping. With length 8, mHead 6 and 4 stored, tail is 10, which wraps to 2,
                    // giving 6 - 2 = 4 free bytes; with mHead 1 and 3 stored, tail is 4 and the
                    // span runs to the array end, giving 4 bytes.
                    int tail = mHead + mStoredBytes;
                    int lengthToWrite;
                    if (tail >= bufferLength)
                    {
                        tail = tail - bufferLength;
                        lengthToWrite = mHead - tail;
                    }
                    else
                    {
                        lengthToWrite = bufferLength - tail;
                    }
                    int r = Math.Min(lengthToWrite, length);
                    Array.Copy(buffer, offset, mBuffer, tail, r);
                    offset += r;
                    mStoredBytes += r;
                    // Computed before any waiting, so it is true only when the queue held no bytes
                    // on entry and a reader may be parked in Wait.
                    if (wasEmpty)
                    {
                        System.Threading.Monitor.Pulse(this);
                    }
                    return r;
                }
            }
        }

        /// <summary>
        /// Drops all stored bytes and replaces the backing array with a new 1024-byte one, whatever
        /// size the constructor was given.
        /// </summary>
        public void Reset()
        {
            mBuffer = new byte[1024];
            mHead = 0;
            mStoredBytes = 0;
        }
    }
}
