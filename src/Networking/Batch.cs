/*
 * Converts between a byte buffer and packets grouped first by USGID and then by payload size. One
 * constructor parses a buffer into Packets. The other builds the same layout from a packet list
 * into Data, with a BaseData prefix before the UID. After the 4-byte UID, each group holds its
 * USGID bytes and a byte count of size groups. Each size group then holds an Int32 size, a byte
 * count, and that many payloads of that size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVLETEC.Wonderland.Networking
{
    public class Batch
    {
        /// <summary>
        /// Shared by every batch built without a forced UID. It is pre-incremented, so the first
        /// generated UID is 1.
        /// </summary>
        static uint _uidCounter = 0;
        /// <summary>
        /// Only the building constructor sets this. It is a lazy Concat chain, so each enumeration
        /// walks the whole chain again.
        /// </summary>
        public IEnumerable<byte> Data;
        public Dictionary<USGID, List<Packet>> Packets;
        public int BytesNumber = 0;
        public int PacketsNumber = 0;
        public uint UID = 0;

        /// <summary>
        /// seek is where the UID starts, and a length of -1 means the whole array.
        /// </summary>
        public Batch(byte[] data, int seek = 0, int length = -1)
        {
            Packets = new Dictionary<USGID, List<Packet>>();
            var l = data.ToList();

            if(length == -1)
                length = data.Length;

            // Counts the whole array, regardless of seek or length.
            BytesNumber = l.Count;
            UID = UnityBitConverter.ToUInt32(data, seek);
            seek += 4;

            var tempUsgid = new USGID();

            // A new group is only started while more than 7 bytes remain before length. For
            // example, length 20 gives a limit of 13, so a group starting at seek 13 is not read.
            length -= 7;
            while (seek < length)
            {
                tempUsgid = new USGID();
                // FromBytes returns how many bytes the USGID took, which moves seek past it.
                seek += tempUsgid.FromBytes(data, seek);

                // A USGID that appears again replaces its earlier list.
                Packets[tempUsgid] = new List<Packet>();

                int groups = UnityBitConverter.ToByte(data, seek);
                seek += 1;

                for (int i = 0; i < groups; i++)
                {
                    int packetsSize = UnityBitConverter.ToInt32(data, seek);
                    seek += 4;
                    int packetsNumber = UnityBitConverter.ToByte(data, seek);
                    seek += 1;
                    for (int j = 0; j < packetsNumber; j++)
                    {
                        // On out-of-range data, parsing stops and keeps the packets already read,
                        // which are still counted.
                        if (seek < 0 || packetsSize < 0 || l.Count < seek + packetsSize)
                        {
                            TcpServer.DebugLogErr("[Batch] Open batch error. -> Binary error\n - data size = " + l.Count + "\n - seek = " + seek + "\n - packets size = " + packetsSize);
                            PacketsNumber = Packets.Values.Sum(p => p.Count);
                            return;
                        }

                        Packets[tempUsgid].Add(new Packet(tempUsgid, l.GetRange(seek, packetsSize).ToArray(), 0));
                        seek += packetsSize;
                    }
                }
            }

            PacketsNumber = Packets.Values.Sum(p => p.Count);
        }
        public Batch(List<Packet> packets, uint forceUID = 0)
        {
            // A forcedUID of 0 means none was given, so a UID of 0 can never be forced.
            if (forceUID == 0)
                UID = ++_uidCounter;
            else
                UID = forceUID;

            Packets = new Dictionary<USGID, List<Packet>>();
            PacketsNumber = packets.Count;

            // Unlike the parsing constructor, the output starts with the BaseData prefix before
            // the UID.
            Data = UnityBitConverter.BaseData();
            Data = Data.Concat(UnityBitConverter.GetBytes(UID));

            // GroupBy keeps the first-seen order of networks, and of sizes below, so packets come
            // out grouped rather than in list order.
            var groupsDat = packets.GroupBy(p => p.Network);
                foreach (var g in groupsDat)
                {
                    Packets[g.Key] = g.ToList();

                    Data = Data.Concat(g.Key.GetBytes());

                    var groupsSize = g.GroupBy(p => p.Size);

                    // Counts are cast to byte, so 256 size groups or packets would be written as
                    // 0.
                    Data = Data.Concat(UnityBitConverter.GetBytes((byte)groupsSize.Count()));
                    foreach(var u in groupsSize)
                    {
                        Data = Data.Concat(UnityBitConverter.GetBytes(u.Key));
                        Data = Data.Concat(UnityBitConverter.GetBytes((byte)u.Count()));
                        
                        foreach (var p in u)
                        {
                            Data = Data.Concat(p.Data);
                        }
                    }
                }

            // Count() enumerates the whole chain to measure it.
            BytesNumber = Data.Count();
        }
    }
}
