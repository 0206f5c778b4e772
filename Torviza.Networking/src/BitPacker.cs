/*
 * Packs values into a growable list of bits, one bool per bit, for compact network messages.
 * Writers append at WriteIndex and readers consume from ReadIndex, so values must be read back in
 * the same order, with the same bit counts and ranges used to write them. Floats are quantized to
 * an integer over a fixed range. Quaternions are sent as the index of their largest component plus
 * the other three. The ISerializable methods turn the written bits into a ushort bit count
 * followed by bytes, and back again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
	public class BitPacker : ISerializable
	{
		/// <summary>
		/// Bundles a float's bit count and range so the writer and the reader can share one
		/// definition.
		/// </summary>
		public readonly struct CompressionConfig
		{
			public readonly int Bits;
			public readonly float Min;
			public readonly float Max;
			
			public CompressionConfig(int bits, float min, float max)
			{
				Bits = bits;
				Min = min;
				Max = max;
			}
		}
		
		private List<bool> bits = new List<bool>();
		public int WriteIndex;
		public int ReadIndex;

		/// <summary>
		/// Grows the list as needed, then stores the low count bits of u least significant bit
		/// first; e.g. u = 5 with count = 3 stores 1, 0, 1.
		/// </summary>
		public void WriteBits(uint u, int count)
		{
			int index = WriteIndex + count;
			while(bits.Count < index)
				bits.Add(false);
			
			for (int i = 0; i < count && i < 32; i++)
			{
				bits[WriteIndex++] = (u >> i & 1U) != 0U;
			}
		}

		public uint ReadBits(int count)
		{
			if(count > 32)
				throw new Exception($"BitPacker.ReadBits() was called with more than 32 bits! (called with bit-count = {count})");
			uint u = 0U;
			for (int i = 0; i < count; i++)
			{
				// Each read bit enters at the top while earlier bits move down; the final shift
				// brings the first bit read to bit 0, e.g. reading 1, 0, 1 gives 0xA0000000, and
				// shifting by 29 gives 5.
				u = u >> 1 | (bits[ReadIndex++] ? 0x80000000U : 0U);
			}
			u >>= 32 - count;
			return u;
		}

		public void PackFloat(float f, float min, float max, int bitCount)
		{
			if(bitCount > 32)
				throw new Exception($"BitPacker.PackFloat() was called with more than {32} bits! (called with bit-count = {bitCount})");
			
			// Maps f onto 0..1 over [min, max], clamping values outside the range, then scales to
			// the largest value that fits in bitCount bits; e.g. f = 0.5 in [-1, 1] with 8 bits
			// gives 0.75 * 255 = 191.25, written as 191.
			float zero_to_one = Mathf.Clamp01((f - min) / (max - min));
			// A bitCount of 32 takes the -1 branch, which becomes uint.MaxValue when cast to uint.
			uint maxValue = (uint)(bitCount < 32 ? (int)(uint)Math.Pow(2, bitCount) - 1 : -1);
			uint interVal = (uint)Math.Round(zero_to_one * maxValue);
			interVal = Math.Clamp(interVal, (uint)0, maxValue);
			WriteBits(interVal, bitCount);
		}

		public void PackFloat(float f, CompressionConfig c)
		{
			PackFloat(f, c.Min, c.Max, c.Bits);
		}

		public void PackQuaternion(Quaternion q, int bitCount)
		{
			// Finds the component with the largest magnitude, in the x, y, z, w order of
			// Quaternion's indexer; on a tie the earlier index is kept.
			uint loseBit = 0;
			float loseMax = float.MinValue;
			float loseSign = 1f;
			for (int i = 0; i < 4; i++)
			{
				float val = q[i];
				float val_abs = Mathf.Abs(q[i]);
				if (val_abs > loseMax)
				{
					loseSign = val < 0f ? -1 : 1;
					loseBit = (byte)i;
					loseMax = val_abs;
				}
			}

			// When one component is near ±1 the others are near zero, so only the index plus 4 is
			// written, in 4 bits; the sign is dropped because q and -q describe the same rotation.
			if (Mathf.Approximately(loseMax, 1f))
			{
				WriteBits(loseBit + 4U, 4);
				return;
			}
			
			float a1, a2, a3;
			switch (loseBit)
			{
				case 0:
					a1 = q.y;
					a2 = q.z;
					a3 = q.w;
					break;
				case 1:
					a1 = q.x;
					a2 = q.z;
					a3 = q.w;
					break;
				case 2:
					a1 = q.x;
					a2 = q.y;
					a3 = q.w;
					break;
				default:
					a1 = q.x;
					a2 = q.y;
					a3 = q.z;
					break;
			}

			// Negating all three by the sign of the largest keeps the rotation and lets the reader
			// rebuild the largest as a positive square root.
			a1 *= loseSign;
			a2 *= loseSign;
			a3 *= loseSign;

			// The full quaternion then takes 4 + 3 * bitCount bits.
			WriteBits(loseBit, 4);
			PackFloat(a1, -1f, 1f, bitCount);
			PackFloat(a2, -1f, 1f, bitCount);
			PackFloat(a3, -1f, 1f, bitCount);
		}

		public float UnpackFloat(float min, float max, int bitCount)
		{
			uint u = this.ReadBits(bitCount);
			// Reverses PackFloat: 191 read with 8 bits gives 191 / 255 ≈ 0.749, so the range [-1,
			// 1] yields -1 + 0.749 * 2 ≈ 0.498.
			float i = Mathf.Pow(2f, (float)bitCount) - 1f;
			float mapKeyVal = (float)u / i;
			float l = max - min;
			return min + mapKeyVal * l;
		}
		
		public float UnpackFloat(CompressionConfig c)
		{
			return UnpackFloat(c.Min, c.Max, c.Bits);
		}

		public Quaternion UnpackQuaternion(int bitCount)
		{
			uint loseBit = ReadBits(4);
			// Values 4 to 7 are the single-axis marker written by PackQuaternion.
			if (loseBit >= 4U && loseBit <= 7U)
			{
				float x = loseBit == 4U ? 1f : 0f;
				float y = loseBit == 5U ? 1f : 0f;
				float z = loseBit == 6U ? 1f : 0f;
				float w = loseBit == 7U ? 1f : 0f;
				return new Quaternion(x, y, z, w);
			}
			
			float a1 = this.UnpackFloat(-1f, 1f, bitCount);
			float a2 = this.UnpackFloat(-1f, 1f, bitCount);
			float a3 = this.UnpackFloat(-1f, 1f, bitCount);
			
			// Rebuilds the dropped component on the assumption that the written quaternion had
			// unit length.
			float a4 = Mathf.Sqrt(1 - (a1 * a1 + a2 * a2 + a3 * a3));

			switch(loseBit)
			{
				case 0: return new Quaternion(a4, a1, a2, a3);
				case 1: return new Quaternion(a1, a4, a2, a3);
				case 2: return new Quaternion(a1, a2, a4, a3);
				default: return new Quaternion(a1, a2, a3, a4);
			}
		}

		void ISerializable.Serialize(ISerializer ser)
		{
			int writeIdx = WriteIndex;
			// The count has to fit the ushort header, which allows at most 65535 bits.
			if(writeIdx > ushort.MaxValue)
				throw new Exception($"BitPacker.Serialize(): max bit-count exceeded ({writeIdx})!");
			ser.Write((ushort)writeIdx);
			// Bits are grouped eight per byte, with bit j of each byte holding bits[i + j]; the
			// last byte is zero-padded, so 13 bits make 2 bytes.
			for (int i = 0; i < writeIdx; i += 8)
			{
				byte b = 0;
				for (int j = 0; j < 8; j++)
				{
					int current_i = i + j;
					if (current_i >=  writeIdx)
						break;
					b |= (byte)(((bits[current_i] ? 1 : 0) << j));
				}
				ser.Write(b);
			}
		}

		void ISerializable.Deserialize(IDeserializer deser)
		{
			// Reading restarts from the beginning. The list only ever grows, so WriteIndex is what
			// marks where the received bits end.
			ReadIndex = 0;
			int count = (int)deser.Read<ushort>();
			while (bits.Count < count)
				bits.Add(false);

			for (int i = 0; i < count; i += 8)
			{
				byte b = deser.Read<byte>();
				for (int j = 0; j < 8 && i + j < count; j++)
				{
					bits[i + j] = ((b >> j & 1) != 0);
				}
			}

			WriteIndex = count;
		}
	}
}
