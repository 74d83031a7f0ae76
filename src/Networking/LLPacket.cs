/*
 * Frames messages over a TCP NetworkStream with a 4-byte length prefix and puts them back together
 * on the receiving side. The reader joins bytes left over from the previous call with whatever the
 * stream holds now and drops leading ping markers. It returns at most one complete message in
 * Data, and any partial or following bytes go back in More for the caller to pass into the next
 * call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace EVLETEC.Wonderland.Networking
{
    public class LLPacket
    {
        /// <summary>
        /// Result of one read: a complete message body or an empty array, a ping flag, and leftover
        /// bytes for the next read.
        /// </summary>
        public class DataAndMore
        {
            public bool IsPing = false;
            public byte[] Data = new byte[0];
            public byte[] More = new byte[0];
        }

        /// <summary>
        /// Prepends the body length so the reader knows where the message ends; a 10-byte body goes
        /// out as 14 bytes.
        /// </summary>
        public LLPacket(byte[] data)
        {
            var dataSize = UnityBitConverter.GetBytes(data.Length);
            _data = UnityBitConverter.Concat(dataSize, data).ToArray();
        }

        private byte[] _data;
        public byte[] Data { get { return _data; } }

        public static DataAndMore ReadStreamMsg(byte[] moreData, NetworkStream stream)
        {
            return ReadStreamMsg(moreData, stream, false, 0);
        }
        private static DataAndMore ReadStreamMsg(byte[] moreData, NetworkStream stream, bool msgPart, int leftToRead)
        {
            var res = new DataAndMore();

            if (stream.DataAvailable || moreData.Length != 0)
            {
                // Reads at most 65535 bytes per call; anything beyond that waits in the stream.
                var data = new byte[65535];
                int size = 0;

                if (stream.DataAvailable)
                {
                    size = stream.Read(data, 0, 65535);
                    // A read of exactly four bytes holding Int32.MaxValue is a ping, and the
                    // earlier leftovers pass through unchanged.
                    if (size == 4 && UnityBitConverter.ToInt32(data, 0) == Int32.MaxValue)
                        return new DataAndMore() { IsPing = true, More = moreData };
                }

                if (data.Length > size)
                    data = data.Take(size).ToArray();

                if (moreData.Length != 0)
                {
                    data = UnityBitConverter.Concat(moreData, data).ToArray();
                    size = data.Length;
                }

                // Ping markers at the front of the combined buffer are stripped too, one after
                // another while more follow.
                if (size >= 4 && UnityBitConverter.ToInt32(data, 0) == Int32.MaxValue)
                {
                    res.IsPing = true;
                    do
                    {
                        size -= 4;
                        data = data.ToList().GetRange(4, size).ToArray();
                    } while (size >= 4 && UnityBitConverter.ToInt32(data, 0) == Int32.MaxValue);
                }

                if (size > 0)
                {
                    
                    if (!msgPart)
                    {
                        if (size < 4) // the length is not whole yet: kept for the next read
                        {
                            res.More = data;
                            return res;
                        }
                        // Comparing the length prefix with the bytes present picks the case. Equal
                        // yields the message, more present than needed means a second message
                        // follows, and fewer means more reads are needed. With a prefix of 12 and
                        // 20 body bytes, Data gets 12 and More the other 8.
                        var datasize = UnityBitConverter.ToInt32(data, 0);
                        byte[] result = new byte[data.Length - 4];
                        Array.Copy(data, 4, result, 0, result.Length); // copy = ipacket + data
                        
                        if (datasize == result.Length)
                        {
                            res.Data = result;
                        }
                        else if (datasize > result.Length)
                        {
                            // When the stream has nothing more, the recursive call returns an
                            // empty Data, so the message stays short and is repackaged below.
                            res = ReadStreamMsg(new byte[0], stream, true, datasize - result.Length);
                            res.Data = UnityBitConverter.Concat(result, res.Data).ToArray();
                            if (res.Data.Length < datasize) // the rest has not arrived yet: kept for the next read
                            {
                                res.More = UnityBitConverter.Concat(data.Take(4).ToArray(), res.Data).ToArray();
                                res.Data = new byte[0];
                            }
                        }
                        else
                        {
                            if (datasize == 0)
                                return res;

                            res.Data = result.Take(datasize).ToArray();
                            res.More = new byte[result.Length - datasize];
                            try
                            {
                                Array.Copy(result, datasize, res.More, 0, res.More.Length);
                            }
                            catch (Exception ex)
                            {
                                TcpServer.DebugLogErr("[LLPacket] Multiple packets parsing error\n" + ex);
                            }
                        }
                    }
                    else
                    {
                        // Continuation reads follow the same three cases, counted against
                        // leftToRead instead of a prefix.
                        if (leftToRead == size)
                        {
                            res.Data = data.ToArray();
                        }
                        else if (leftToRead - size > 0)
                        {
                            res = ReadStreamMsg(new byte[0], stream, true, leftToRead - size);
                            res.Data = UnityBitConverter.Concat(data, res.Data).ToArray();
                        }
                        else
                        {
                            res.Data = data.Take(leftToRead).ToArray();
                            res.More = new byte[size - leftToRead];
                            Array.Copy(data, leftToRead, res.More, 0, res.More.Length);
                        }
                    }
                }
            }
            return res;
        }
    }
}
