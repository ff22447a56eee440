using System;


[System.Runtime.InteropServices.ComVisible(false)]
/// <summary>
/// Computes CRC-32 checksums.
/// </summary>
public sealed class Crc32 {
	#region Protected fields
	/// <summary>
	/// Gets whether table has been already filled up.
	/// </summary>
	static bool tableInitialized = false;
	#endregion

	#region Private fields
	static uint[] table = new uint[256];
	#endregion

	#region Public constructors
	/// <summary>
	/// Creates an instance.
	/// </summary>
	public Crc32() : base() {
		// The table is static and shared. It is built only by the first instance, or again while
		// the flag is still false.
		if (!tableInitialized) {
			BuildTable();
		}
	}
	#endregion

	private void BuildTable() {
		uint num;

		for (uint i = 0; i < 256; i++) {
			num = i;
			for (int j = 8; j > 0; j--) {
				if ((num & 1) != 0) {
					// This uses the reflected standard CRC-32 polynomial, shifting one bit at a
					// time for each of the 8 bits.
					num = (uint)((num >> 1) ^ 0xEDB88320);
				} else {
					num >>= 1;
				}
			}
			table[i] = num;
		}

		tableInitialized = true;
	}

	/// <summary>
	/// For non-strings.
	/// </summary>
	public uint ComputeHash(byte[] data) {
		uint num = 0xFFFFFFFF;
		for (int i = 0; i < data.Length; i++) {
			num = ((num >> 8) & 0x00FFFFFF) ^ table[(num ^ data[i]) & 0xFF];
		}

		// Returned without the final inversion, so the value is the bitwise complement of the
		// usual CRC-32.
		return num;
	}

	/// <summary>
	/// For strings.
	/// </summary>
	public uint ComputeHashFromString(string text) {
		uint num = 0xFFFFFFFF;

		byte b;
		for (int i = 0; i < text.Length; i++) {
			// Convert.ToByte throws OverflowException for a character above 255, so only Latin-1
			// text can be hashed.
			b = System.Convert.ToByte(text[i]);
			num = ((num >> 8) & 0x00FFFFFF) ^ table[(num ^ b) & 0xFF];
		}

		return num;
	}
}
