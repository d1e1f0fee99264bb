/*
 * Computes SHA-256 on top of BlockHasher, which hands it the message as 32-bit big-endian words
 * through ProcessWord and the final bit length through ProcessLength. Sixteen buffered words make
 * a block. CompressBlock expands them into the 64-entry schedule, runs the rounds and adds the
 * result into the chaining values h1 to h8. Read calls PadAndFinish, writes the chaining values
 * out as 32 big-endian bytes and then resets, so each Read ends the message. Copy and Restore
 * duplicate every instance field, including the partly filled word buffer and its offset.
 */
using System;

/// <summary>
/// Incremental SHA-256 digest. Copy can clone it mid-message, and the clone continues hashing
/// independently.
/// </summary>
public sealed class Sha256Digest : BlockHasher
{
    /// <summary>
    /// Chaining values h1 to h8: the running hash state, updated after each block and emitted by
    /// Read.
    /// </summary>
    private uint h1;
    private uint h2;
    private uint h3;
    private uint h4;
    private uint h5;
    private uint h6;
    private uint h7;
    private uint h8;
    /// <summary>
    /// Number of words buffered in the current block, 0 to 15 between calls; reaching 16 triggers
    /// CompressBlock, which sets it back to 0.
    /// </summary>
    private int wordOffset;
    /// <summary>
    /// The first 32 bits of the fractional parts of the cube roots of the first 64 primes.
    /// </summary>
    private static readonly uint[] RoundConstants =
    {
        0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
        0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
        0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
        0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
        0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
        0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
        0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
        0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
    };
    private uint[] words = new uint[64];

    public Sha256Digest()
    {
        InitializeHashValues();
    }

    public Sha256Digest(Sha256Digest other) : base(other)
    {
        CopyFrom(other);
    }

    private void CopyFrom(Sha256Digest other)
    {
        CopyStateFrom(other);
        h1 = other.h1;
        h2 = other.h2;
        h3 = other.h3;
        h4 = other.h4;
        h5 = other.h5;
        h6 = other.h6;
        h7 = other.h7;
        h8 = other.h8;
        Array.Copy(other.words, 0, words, 0, other.words.Length);
        wordOffset = other.wordOffset;
    }

    public override string AlgorithmName => StringResolver.ResolveString(-852702878);

    public override int GetDigestSize()
    {
        return 32;
    }

    internal override void ProcessWord(byte[] input, int offset)
    {
        words[wordOffset] = ByteConverter.BigEndianToUInt32(input, offset);
        if (++wordOffset == 16)
        {
            CompressBlock();
        }
    }

    /// <summary>
    /// The length takes the last two slots of a block, 14 and 15. If 15 words are already buffered
    /// there is no room, so the current block is compressed first and the length goes into a fresh,
    /// zeroed block. For a 24-bit message, slot 14 gets 0 and slot 15 gets 24.
    /// </summary>
    internal override void ProcessLength(long bitLength)
    {
        if (wordOffset > 14)
        {
            CompressBlock();
        }
        words[14] = (uint)((ulong)bitLength >> 32);
        words[15] = (uint)bitLength;
    }

    /// <summary>
    /// The output needs 32 bytes from offset. Reset runs after the write, so the instance can start
    /// a new message at once, but the finished one cannot be continued.
    /// </summary>
    public override int Read(byte[] output, int offset)
    {
        PadAndFinish();
        ByteConverter.UInt32ToBigEndian(h1, output, offset);
        ByteConverter.UInt32ToBigEndian(h2, output, offset + 4);
        ByteConverter.UInt32ToBigEndian(h3, output, offset + 8);
        ByteConverter.UInt32ToBigEndian(h4, output, offset + 12);
        ByteConverter.UInt32ToBigEndian(h5, output, offset + 16);
        ByteConverter.UInt32ToBigEndian(h6, output, offset + 20);
        ByteConverter.UInt32ToBigEndian(h7, output, offset + 24);
        ByteConverter.UInt32ToBigEndian(h8, output, offset + 28);
        Reset();
        return 32;
    }

    public override void Reset()
    {
        base.Reset();
        InitializeHashValues();
        wordOffset = 0;
        Array.Clear(words, 0, words.Length);
    }

    /// <summary>
    /// Sets the fixed starting chaining values; the constructor and Reset both call it, so every
    /// message begins from the same state.
    /// </summary>
    private void InitializeHashValues()
    {
        h1 = 1779033703u;
        h2 = 3144134277u;
        h3 = 1013904242u;
        h4 = 2773480762u;
        h5 = 1359893119u;
        h6 = 2600822924u;
        h7 = 528734635u;
        h8 = 1541459225u;
    }

    internal override void CompressBlock()
    {
        for (int t = 16; t <= 63; t++)
        {
            // Expands 16 words to 64. Each new word depends on the words 2, 7, 15 and 16 positions
            // back, so they must be filled in increasing order.
            words[t] = Theta1(words[t - 2]) + words[t - 7] + Theta0(words[t - 15]) + words[t - 16];
        }

        uint a = h1;
        uint b = h2;
        uint c = h3;
        uint d = h4;
        uint e = h5;
        uint f = h6;
        uint g = h7;
        uint h = h8;

        int k = 0;
        // Eight passes of eight rounds cover all 64 rounds, with k running from 0 to 63. Instead
        // of shifting the eight working variables after each round, each step rotates their roles,
        // so after a full pass a to h are back in their usual places.
        for (int round = 0; round < 8; round++)
        {
            h += Sum1Ch(e, f, g) + RoundConstants[k] + words[k];
            d += h;
            h += Sum0Maj(a, b, c);
            k++;

            g += Sum1Ch(d, e, f) + RoundConstants[k] + words[k];
            c += g;
            g += Sum0Maj(h, a, b);
            k++;

            f += Sum1Ch(c, d, e) + RoundConstants[k] + words[k];
            b += f;
            f += Sum0Maj(g, h, a);
            k++;

            e += Sum1Ch(b, c, d) + RoundConstants[k] + words[k];
            a += e;
            e += Sum0Maj(f, g, h);
            k++;

            d += Sum1Ch(a, b, c) + RoundConstants[k] + words[k];
            h += d;
            d += Sum0Maj(e, f, g);
            k++;

            c += Sum1Ch(h, a, b) + RoundConstants[k] + words[k];
            g += c;
            c += Sum0Maj(d, e, f);
            k++;

            b += Sum1Ch(g, h, a) + RoundConstants[k] + words[k];
            f += b;
            b += Sum0Maj(c, d, e);
            k++;

            a += Sum1Ch(f, g, h) + RoundConstants[k] + words[k];
            e += a;
            a += Sum0Maj(b, c, d);
            k++;
        }

        h1 += a;
        h2 += b;
        h3 += c;
        h4 += d;
        h5 += e;
        h6 += f;
        h7 += g;
        h8 += h;

        wordOffset = 0;
        // Only slots 0 to 15 are cleared, so the unfilled slots of the next block, such as those
        // before the length in ProcessLength, read as zero; slots 16 to 63 are always rewritten by
        // the expansion.
        Array.Clear(words, 0, 16);
    }

    private static uint Sum1Ch(uint x, uint y, uint z)
    {
        // Rotations right by 6, 11 and 25 (x >> n | x << 32 - n), plus the choose function, which
        // takes y's bit where x is 1 and z's bit where x is 0.
        return ((x >> 6 | x << 26) ^ (x >> 11 | x << 21) ^ (x >> 25 | x << 7)) + (z ^ (x & (y ^ z)));
    }

    private static uint Sum0Maj(uint x, uint y, uint z)
    {
        // Rotations right by 2, 13 and 22, plus the majority of x, y and z at each bit.
        return ((x >> 2 | x << 30) ^ (x >> 13 | x << 19) ^ (x >> 22 | x << 10)) + ((x & y) | (z & (x ^ y)));
    }

    /// <summary>
    /// Theta0 rotates by 7 and 18 and shifts by 3; Theta1 rotates by 17 and 19 and shifts by 10;
    /// the expansion applies them to the words 15 and 2 back.
    /// </summary>
    private static uint Theta0(uint x)
    {
        return (x >> 7 | x << 25) ^ (x >> 18 | x << 14) ^ (x >> 3);
    }

    private static uint Theta1(uint x)
    {
        return (x >> 17 | x << 15) ^ (x >> 19 | x << 13) ^ (x >> 10);
    }

    public override ILinkable Copy()
    {
        return new Sha256Digest(this);
    }

    /// <summary>
    /// The cast throws InvalidCastException if other is not a Sha256Digest.
    /// </summary>
    public override void Restore(ILinkable other)
    {
        CopyFrom((Sha256Digest)other);
    }
}
