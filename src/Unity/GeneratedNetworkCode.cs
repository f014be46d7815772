/*
 * Serializes int arrays for UNET messages as a UInt16 count followed by each element packed as a
 * UInt32; the reader expects exactly this layout, so both methods must change together.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
	public class GeneratedNetworkCode 
	{
		public static int[] _ReadArrayInt32_None(NetworkReader reader)
		{
			ushort arraySize = reader.ReadUInt16();
			if (arraySize == 0)
				return new int[0];
			int[] result = new int[arraySize];
			for (ushort i = 0; i < arraySize; i++)
			{
				// Casting back to int restores negative values that the writer sent through the
				// uint cast.
				result[i] = (int)reader.ReadPackedUInt32();
			}
			return result;
		}

		public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
		{
			// Null is written as count zero, so the reader returns an empty array rather than
			// null.
			if (value == null)
			{
				writer.Write((UInt16)0);
				return;
			}
			UInt16 num = (ushort)value.Length;
			writer.Write(num);
			for (UInt16 i = 0; i < value.Length; i++)
			{
				writer.WritePackedUInt32((UInt32)value[i]);
			}
		}
	}
}
