/*
 * Builds and parses network message buffers: each buffer begins with the bytes of a USGID code
 * header, followed by values appended in the order they are written. The CreatePacket factories
 * construct a packet from a code and append each argument through Write; the CreateResponse
 * helpers do the same with this packet's code and also copy Network onto the new packet. Reading
 * shares one cursor, _seek, that every Read, Ignore and Back call moves, so values must be read in
 * exactly the order they were written.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    /// <summary>
    /// Packet that sent to the network, includes sender, data, and code
    /// </summary>
    public class Packet
	{
        //====== START PACKET DATA ======//
        private USGID _code;

		/// <summary>
		/// Network is never written into _data; it is set only by the parsing constructor or copied
		/// by CreateResponse.
		/// </summary>
		public USGID Network; // not serialize

        /// <summary>
        /// Holds the code header bytes followed by the payload; each Write replaces this array with
        /// a longer copy.
        /// </summary>
        private byte[] _data;
        /// <summary>
        /// Read cursor into _data; the code-only constructor leaves it just past the header, so the
        /// first read lands on the payload.
        /// </summary>
        protected int _seek = 0;
        //====== END PACKET DATA ======//

        public bool HasResponse;
        public Packet Response;

        //====== START PACKET CREATION ======//
        public static Packet CreatePacket(USGID code, byte[] value)
        {
			// Write(byte[]) appends the raw bytes with no length prefix, so a reader has to know
			// their length or take them from DataRest.
			Packet p = new Packet(code);
			p.Write(value);
			return p;
        }

        public static Packet CreatePacket<T>(USGID code, T value)
        {
            Packet p = new Packet(code);
            p.Write(value);
            return p;
        }

        public Packet CreateResponse(byte[] value)
		{
			// The reply reuses this packet's code, so its header bytes match the request's.
			Packet p = CreatePacket(this._code, value);
			p.Network = this.Network;
			return p;
		}

        public Packet CreateResponse<T>(T value)
        {
            Packet p = CreatePacket<T>(this._code, value);
            p.Network = this.Network;
            return p;
        }

        /// <summary>
        /// The byte[] overloads put the raw bytes last, where no length prefix is needed; generic
        /// arguments go through ClassHeader serialization instead.
        /// </summary>
        public static Packet CreatePacket<A>(USGID code, A a, byte[] b)
		{
			Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			return p;
		}

		public static Packet CreatePacket<A, B>(USGID code, A a, B b)
		{
			Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			return p;
		}

		public Packet CreateResponse<A>(A a, byte[] b)
		{
			Packet p = CreatePacket(this._code, a, b);
            p.Network = this.Network;
            return p;
		}

		public Packet CreateResponse<A, B>(A a, B b)
		{
			Packet p = CreatePacket(this._code, a, b);
            p.Network = this.Network;
            return p;
        }

		public static Packet CreatePacket<A, B>(USGID code, A a, B b, byte[] c)
		{
			Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			p.Write(c);
			return p;
		}

        public static Packet CreatePacket<A, B, C>(USGID code, A a, B b, C c)
        {
            Packet p = new Packet(code);
            p.Write(a);
            p.Write(b);
            p.Write(c);
            return p;
        }

        public Packet CreateResponse<A, B>(A a, B b, byte[] c)
		{
			Packet p = CreatePacket(this._code, a, b, c);
            p.Network = this.Network;
            return p;
		}

		public Packet CreateResponse<A, B, C>(A a, B b, C c)
		{
			Packet p = CreatePacket(this._code, a, b, c);
            p.Network = this.Network;
            return p;
        }

		public static Packet CreatePacket<A, B, C>(USGID code, A a, B b, C c, byte[] d)
		{
			Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			p.Write(c);
			p.Write(d);
			return p;
		}

        public static Packet CreatePacket<A, B, C, D>(USGID code, A a, B b, C c, D d)
        {
            Packet p = new Packet(code);
            p.Write(a);
            p.Write(b);
            p.Write(c);
            p.Write(d);
            return p;
        }

        public Packet CreateResponse<A, B, C>(A a, B b, C c, byte[] d)
		{
			Packet p = CreatePacket(this._code, a, b, c, d);
            p.Network = this.Network;
            return p;
		}

		public Packet CreateResponse<A, B, C, D>(A a, B b, C c, D d)
		{
			Packet p = CreatePacket(this._code, a, b, c, d);
            p.Network = this.Network;
            return p;
        }

		public static Packet CreatePacket<A, B, C, D>(USGID code, A a, B b, C c, D d, byte[] e)
		{
			Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			p.Write(c);
			p.Write(d);
			p.Write(e);
			return p;
		}

        public static Packet CreatePacket<A, B, C, D, E>(USGID code, A a, B b, C c, D d, E e)
        {
            Packet p = new Packet(code);
            p.Write(a);
            p.Write(b);
            p.Write(c);
            p.Write(d);
            p.Write(e);
            return p;
        }

        public Packet CreateResponse<A, B, C, D>(A a, B b, C c, D d, byte[] e)
		{
			Packet p = CreatePacket(this._code, a, b, c, d, e);
            p.Network = this.Network;
            return p;
		}

		public Packet CreateResponse<A, B, C, D, E>(A a, B b, C c, D d, E e)
		{
			Packet p = CreatePacket(this._code, a, b, c, d, e);
            p.Network = this.Network;
            return p;
        }

		public static Packet CreatePacket<A, B, C, D, E>(USGID code, A a, B b, C c, D d, E e, byte[] f)
		{
            Packet p = new Packet(code);
			p.Write(a);
			p.Write(b);
			p.Write(c);
			p.Write(d);
			p.Write(e);
			p.Write(f);
			return p;
		}

        public static Packet CreatePacket<A, B, C, D, E, F>(USGID code, A a, B b, C c, D d, E e, F f)
        {
            Packet p = new Packet(code);
            p.Write(a);
            p.Write(b);
            p.Write(c);
            p.Write(d);
            p.Write(e);
            p.Write(f);
            return p;
        }

        public Packet CreateResponse<A, B, C, D, E>(A a, B b, C c, D d, E e, byte[] f)
		{
			Packet p = CreatePacket(this._code, a, b, c, d, e, f);
            p.Network = this.Network;
            return p;
		}

		public Packet CreateResponse<A, B, C, D, E, F>(A a, B b, C c, D d, E e, F f)
		{
			Packet p = CreatePacket(this._code, a, b, c, d, e, f);
            p.Network = this.Network;
            return p;
        }
        //====== END PACKET CREATION ======//

        //====== START PACKET METHODS ======//
        /// <summary>
        /// Gets used 'Code' of this packet.
        /// </summary>
        public USGID Code
        {
            get => _code;
            set
            {
                // A null value or the same instance leaves _data untouched, and a null value still
                // replaces the field.
                if (value != null && !ReferenceEquals(value, _code))
                {
                    byte[] bytes = value.GetBytes();
                    // Overwrites the first bytes.Length bytes of _data in place, leaving the
                    // payload and _seek where they were.
                    for (int i = 0; i < bytes.Length; i++) _data[i] = bytes[i];
                }
                _code = value;
            }
        }

        /// <summary>
        /// Gets seeker of this packet.
        /// </summary>
        public int Seek => _seek;

        /// <summary>
        /// Gets size of the data.
        /// </summary>
        public int Size => _data.Length;

        /// <summary>
        /// Gets data of the packet.
        /// </summary>
        public byte[] Data => _data;

        /// <summary>
        /// Gets data of the packet, EXCEPT the code header.
        /// </summary>
        public byte[] DataWithoutCode => _data.ToList().GetRange(Code.GetBytes().Length, _data.Length - Code.GetBytes().Length).ToArray();

        /// <summary>
        /// Gets data, that 'Seek' value isn't covered.
        /// </summary>
        public byte[] DataRest => _data.ToList().GetRange(_seek, _data.Length - _seek).ToArray();
		//====== END PACKET METHODS ======//

		//====== START CONSTRUCTOR ======//
		public Packet(USGID code)
		{
            _code = code;
            // The packet starts as only the header bytes; Write appends everything after them.
            _data = _code.GetBytes();
            // If the header serializes to n bytes, _seek becomes n, the index of the first payload
            // byte.
            _seek += _data.Length;
        }

        public Packet(USGID network, byte[] origin, int seek = 0)
		{
			Network = network;
            // seek is the offset in origin where the header begins, not where the payload begins.
            _seek = seek;
            _code = new USGID();
            // Adds the count returned by FromBytes to _seek, so a header found at offset 4 that
            // takes n bytes leaves _seek at 4 + n.
            _seek += _code.FromBytes(origin, _seek);
            // Assigning the array keeps a reference to the caller's buffer rather than a copy, so
            // later changes to origin show up in this packet.
            _data = origin;
        }
		//====== END CONSTRUCTOR ======//

		//====== START WRITE DATA OP ======//
		public Packet Write(byte[] value)
		{
			// Concat followed by ToArray allocates a new array on every call, so a packet built
			// from k writes makes k copies.
			_data = _data.Concat(value).ToArray();
			return this;
		}

		public Packet Write<T>(T value)
		{
			// A null value is only logged; it is still passed on to ClassHeader.GetBytes.
			if (value == null) TcpServer.DebugLogErr($"[Packet] Cannot write a null value(type = {typeof(T)}) in a packet");
			_data = _data.Concat(ClassHeader.GetBytes(value)).ToArray();
			return this;
		}
		//====== END WRITE DATA OP ======//

		//====== START READ DATA OP ======//
		public void Ignore<T>() => _seek += UnityBitConverter.GetSizeOfType(typeof(T));
		/// <summary>
		/// Moves the cursor without reading and without any bounds check, so a shift past the end
		/// only fails on the next read.
		/// </summary>
		public void Ignore(int shift) => _seek += shift;

		public void Back<T>() => _seek -= UnityBitConverter.GetSizeOfType(typeof(T));
		/// <summary>
		/// Undoes an Ignore or a read of known size, for example Back&lt;T&gt;() after
		/// ReadPrimitive&lt;T&gt;() to read the same value again.
		/// </summary>
		public void Back(int shift) => _seek -= shift;

        public T ReadPrimitive<T>()
		{
			try
			{
                // PrimitiveFromBytes moves _seek through the ref parameter.
                return ClassHeader.PrimitiveFromBytes<T>(_data, ref _seek);
            }
			catch
			{
				// Every exception is swallowed, so a returned default value can be either a stored
				// zero or a failed read.
				return default(T);
			}
		}

		public T Read<T>() where T : class, new()
		{
			try
			{
                return ClassHeader.FromBytes<T>(_data, ref _seek);
            }
			catch
			{
                // Because T is constrained to class, a failed read returns null.
                return default(T);
			}
		}

		public Packet Read<T>(ref T value)
		{
			try
			{
				// Deserializes into the caller's variable and returns this, so reads can be
				// chained in the order the values were written.
				ClassHeader.FromBytes<T>(ref value, _data, ref _seek);
			}
			catch
			{
                value = default(T);
            }
			return this;
		}
        //====== END READ DATA OP ======//
    }
}
