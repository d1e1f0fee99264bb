/*
 * Holds a 96-bit magnitude in three words, plus a control word that keeps the sign in its top bit
 * and a scale in bits 16–23.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal struct Wide128
{
	public uint controlWord;

	public uint wordHigh;

	public uint wordLow;

	public uint wordMid;

	public bool IsNegative()
	{
		return (this.controlWord & 2147483648U) > 0U;
	}

	public void SetNegative(bool value)
	{
		this.controlWord = ((this.controlWord & 2147483647U) | (value ? 2147483648U : 0U));
	}

	public int GetScale()
	{
		return (int)(this.controlWord >> 16 & byte.MaxValue);
	}

	public void SetScale(int value)
	{
		// Value should be 0–255 so it stays inside the cleared bits 16–23.
		this.controlWord = ((this.controlWord & 4278255615U) | ((uint)value << 16));
	}
}
