using System;

/// <summary>
/// Helper class for computing MD5 content hashes.
/// </summary>
public sealed class Md5Digest : BlockHasher
{
	/// <summary>
	/// The four chaining words hold the running hash between blocks. wordCount is how many 32-bit
	/// words of the current 16-word block are buffered, 0 to 15 between calls.
	/// </summary>
	private uint stateA, stateB, stateC, stateD;
	private int wordCount;

	/// <summary>
	/// Initializes a new instance of the <see cref="Md5Digest"/> class.
	/// </summary>
	public Md5Digest() {
		block = new uint[16];
		Reset();
	}

	private uint[] block = new uint[16];

	/// <summary>
	/// Initializes a new instance of the <see cref="Md5Digest"/> class, copying the state from an existing instance.
	/// </summary>
	public Md5Digest(Md5Digest other) : base(other) {
		CopyState(other);
	}

	/// <summary>
	/// Per-step rotation amounts: round r uses Sr1 to Sr4 in turn, repeating every four steps.
	/// </summary>
	static readonly int S11 = 7, S12 = 12, S13 = 17, S14 = 22;
	static readonly int S21 = 5, S22 = 9, S23 = 14, S24 = 20;
	static readonly int S31 = 4, S32 = 11, S33 = 16, S34 = 23;
	static readonly int S41 = 6, S42 = 10, S43 = 15, S44 = 21;

	void CopyState(Md5Digest other) {
		CopyStateFrom(other);

		stateA = other.stateA;
		stateB = other.stateB;
		stateC = other.stateC;
		stateD = other.stateD;

		// The block is copied element by element, so the copy and the source keep separate buffers
		// and can go on hashing independently.
		Array.Copy(other.block, 0, block, 0, other.block.Length);
		wordCount = other.wordCount;
	}

	/// <summary>Gets the name of the hash algorithm.</summary>
	public override string AlgorithmName => "MD5";

	/// <summary>Gets the hash length, 128 bits = 16 bytes.</summary>
	public override int GetDigestSize() {
		return 16;
	}

	/// <summary>
	/// Adds one 32-bit message word to the hash object.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="offset"></param>
	internal override void ProcessWord(byte[] data, int offset) {
		// Each call reads four bytes at offset as one word. The sixteenth word completes the
		// block, which is compressed at once, and the count goes back to 0.
		block[wordCount] = ByteConverter.ToUInt32(data, offset);
		if (++wordCount == 16) {
			CompressBlock();
		}
	}

	/// <summary>
	/// Adds the message length to the hash object.
	/// </summary>
	/// <param name="bitLength"></param>
	internal override void ProcessLength(long bitLength) {
		// Words 14 and 15 are reserved for the length. With 15 words buffered there is no room, so
		// word 15 is zeroed and the block compressed first. The length then goes into a fresh
		// zeroed block.
		if (wordCount > 14) {
			if (wordCount == 15) block[15] = 0;
			CompressBlock();
		}

		for (int i = wordCount; i < 14; i++) {
			block[i] = 0;
		}
		// The low half goes in word 14 and the high half in word 15: bitLength = 0x100000200 gives 0x200
		// and 1.
		block[14] = (uint)bitLength;
		block[15] = (uint)((ulong)bitLength >> 32);
	}

	/// <summary>
	/// Gets the computed hash.
	/// </summary>
	public override int Read(byte[] re, int offs) {
		// Padding is finished first, then A, B, C and D are written as 16 bytes from offs, so re
		// needs 16 bytes free there. The instance is then reset for a new message.
		PadAndFinish();
		ByteConverter.WriteUInt32(stateA, re, offs);
		ByteConverter.WriteUInt32(stateB, re, offs + 4);
		ByteConverter.WriteUInt32(stateC, re, offs + 8);
		ByteConverter.WriteUInt32(stateD, re, offs + 12);
		Reset();
		return 16;
	}

	/// <summary>Initializes (resets) this instance (starts new computation).</summary>
	public override void Reset() {
		base.Reset();
		stateA = 0x67452301;
		stateB = 0xefcdab89;
		stateC = 0x98badcfe;
		stateD = 0x10325476;
		wordCount = 0;
		for (int i = 0; i != block.Length; i++) {
			block[i] = 0;
		}
	}

	/// <summary>
	/// bits is always one of the S constants, 4 to 23, so neither shift reaches 32.
	/// </summary>
	static uint RotateLeft(uint X, int bits) {
		return (X << bits) | (X >> (32 - bits));
	}

	/// <summary>
	/// Bitwise select: takes y where x has a 1 bit and z elsewhere. G selects between x and y by z
	/// in the same way.
	/// </summary>
	static uint F(uint x, uint y, uint z) {
		return (x & y) | (~x & z);
	}

	static uint G(uint x, uint y, uint z) {
		return (x & z) | (y & ~z);
	}

	static uint H(uint x, uint y, uint z) {
		return x ^ y ^ z;
	}

	static uint I(uint x, uint y, uint z) {
		return y ^ (x | ~z);
	}

	/// <summary>
	/// Compresses the 16 buffered words into the state, and runs for every full block, not only the
	/// last. Step i of round 1 reads word i. Rounds 2, 3 and 4 read words (1 + 5i), (5 + 3i) and 7i
	/// mod 16. uint additions wrap modulo 2^32.
	/// </summary>
	internal override void CompressBlock() {
		uint AA = stateA;
		uint BB = stateB;
		uint CC = stateC;
		uint DD = stateD;


		// Round 1.
		AA += (F(BB, CC, DD) + block[0] + 0xd76aa478); AA = RotateLeft(AA, S11) + BB;
		DD += (F(AA, BB, CC) + block[1] + 0xe8c7b756); DD = RotateLeft(DD, S12) + AA;
		CC += (F(DD, AA, BB) + block[2] + 0x242070db); CC = RotateLeft(CC, S13) + DD;
		BB += (F(CC, DD, AA) + block[3] + 0xc1bdceee); BB = RotateLeft(BB, S14) + CC;

		AA += (F(BB, CC, DD) + block[4] + 0xf57c0faf); AA = RotateLeft(AA, S11) + BB;
		DD += (F(AA, BB, CC) + block[5] + 0x4787c62a); DD = RotateLeft(DD, S12) + AA;
		CC += (F(DD, AA, BB) + block[6] + 0xa8304613); CC = RotateLeft(CC, S13) + DD;
		BB += (F(CC, DD, AA) + block[7] + 0xfd469501); BB = RotateLeft(BB, S14) + CC;

		AA += (F(BB, CC, DD) + block[8] + 0x698098d8); AA = RotateLeft(AA, S11) + BB;
		DD += (F(AA, BB, CC) + block[9] + 0x8b44f7af); DD = RotateLeft(DD, S12) + AA;
		CC += (F(DD, AA, BB) + block[10] + 0xffff5bb1); CC = RotateLeft(CC, S13) + DD;
		BB += (F(CC, DD, AA) + block[11] + 0x895cd7be); BB = RotateLeft(BB, S14) + CC;

		AA += (F(BB, CC, DD) + block[12] + 0x6b901122); AA = RotateLeft(AA, S11) + BB;
		DD += (F(AA, BB, CC) + block[13] + 0xfd987193); DD = RotateLeft(DD, S12) + AA;
		CC += (F(DD, AA, BB) + block[14] + 0xa679438e); CC = RotateLeft(CC, S13) + DD;
		BB += (F(CC, DD, AA) + block[15] + 0x49b40821); BB = RotateLeft(BB, S14) + CC;

		// Round 2.
		AA += (G(BB, CC, DD) + block[1] + 0xf61e2562); AA = RotateLeft(AA, S21) + BB;
		DD += (G(AA, BB, CC) + block[6] + 0xc040b340); DD = RotateLeft(DD, S22) + AA;
		CC += (G(DD, AA, BB) + block[11] + 0x265e5a51); CC = RotateLeft(CC, S23) + DD;
		BB += (G(CC, DD, AA) + block[0] + 0xe9b6c7aa); BB = RotateLeft(BB, S24) + CC;

		AA += (G(BB, CC, DD) + block[5] + 0xd62f105d); AA = RotateLeft(AA, S21) + BB;
		DD += (G(AA, BB, CC) + block[10] + 0x2441453); DD = RotateLeft(DD, S22) + AA;
		CC += (G(DD, AA, BB) + block[15] + 0xd8a1e681); CC = RotateLeft(CC, S23) + DD;
		BB += (G(CC, DD, AA) + block[4] + 0xe7d3fbc8); BB = RotateLeft(BB, S24) + CC;

		AA += (G(BB, CC, DD) + block[9] + 0x21e1cde6); AA = RotateLeft(AA, S21) + BB;
		DD += (G(AA, BB, CC) + block[14] + 0xc33707d6); DD = RotateLeft(DD, S22) + AA;
		CC += (G(DD, AA, BB) + block[3] + 0xf4d50d87); CC = RotateLeft(CC, S23) + DD;
		BB += (G(CC, DD, AA) + block[8] + 0x455a14ed); BB = RotateLeft(BB, S24) + CC;

		AA += (G(BB, CC, DD) + block[13] + 0xa9e3e905); AA = RotateLeft(AA, S21) + BB;
		DD += (G(AA, BB, CC) + block[2] + 0xfcefa3f8); DD = RotateLeft(DD, S22) + AA;
		CC += (G(DD, AA, BB) + block[7] + 0x676f02d9); CC = RotateLeft(CC, S23) + DD;
		BB += (G(CC, DD, AA) + block[12] + 0x8d2a4c8a); BB = RotateLeft(BB, S24) + CC;

		// Round 3.
		AA += (H(BB, CC, DD) + block[5] + 0xfffa3942); AA = RotateLeft(AA, S31) + BB;
		DD += (H(AA, BB, CC) + block[8] + 0x8771f681); DD = RotateLeft(DD, S32) + AA;
		CC += (H(DD, AA, BB) + block[11] + 0x6d9d6122); CC = RotateLeft(CC, S33) + DD;
		BB += (H(CC, DD, AA) + block[14] + 0xfde5380c); BB = RotateLeft(BB, S34) + CC;

		AA += (H(BB, CC, DD) + block[1] + 0xa4beea44); AA = RotateLeft(AA, S31) + BB;
		DD += (H(AA, BB, CC) + block[4] + 0x4bdecfa9); DD = RotateLeft(DD, S32) + AA;
		CC += (H(DD, AA, BB) + block[7] + 0xf6bb4b60); CC = RotateLeft(CC, S33) + DD;
		BB += (H(CC, DD, AA) + block[10] + 0xbebfbc70); BB = RotateLeft(BB, S34) + CC;

		AA += (H(BB, CC, DD) + block[13] + 0x289b7ec6); AA = RotateLeft(AA, S31) + BB;
		DD += (H(AA, BB, CC) + block[0] + 0xeaa127fa); DD = RotateLeft(DD, S32) + AA;
		CC += (H(DD, AA, BB) + block[3] + 0xd4ef3085); CC = RotateLeft(CC, S33) + DD;
		BB += (H(CC, DD, AA) + block[6] + 0x4881d05); BB = RotateLeft(BB, S34) + CC;

		AA += (H(BB, CC, DD) + block[9] + 0xd9d4d039); AA = RotateLeft(AA, S31) + BB;
		DD += (H(AA, BB, CC) + block[12] + 0xe6db99e5); DD = RotateLeft(DD, S32) + AA;
		CC += (H(DD, AA, BB) + block[15] + 0x1fa27cf8); CC = RotateLeft(CC, S33) + DD;
		BB += (H(CC, DD, AA) + block[2] + 0xc4ac5665); BB = RotateLeft(BB, S34) + CC;

		// Round 4.
		AA += (I(BB, CC, DD) + block[0] + 0xf4292244); AA = RotateLeft(AA, S41) + BB;
		DD += (I(AA, BB, CC) + block[7] + 0x432aff97); DD = RotateLeft(DD, S42) + AA;
		CC += (I(DD, AA, BB) + block[14] + 0xab9423a7); CC = RotateLeft(CC, S43) + DD;
		BB += (I(CC, DD, AA) + block[5] + 0xfc93a039); BB = RotateLeft(BB, S44) + CC;

		AA += (I(BB, CC, DD) + block[12] + 0x655b59c3); AA = RotateLeft(AA, S41) + BB;
		DD += (I(AA, BB, CC) + block[3] + 0x8f0ccc92); DD = RotateLeft(DD, S42) + AA;
		CC += (I(DD, AA, BB) + block[10] + 0xffeff47d); CC = RotateLeft(CC, S43) + DD;
		BB += (I(CC, DD, AA) + block[1] + 0x85845dd1); BB = RotateLeft(BB, S44) + CC;

		AA += (I(BB, CC, DD) + block[8] + 0x6fa87e4f); AA = RotateLeft(AA, S41) + BB;
		DD += (I(AA, BB, CC) + block[15] + 0xfe2ce6e0); DD = RotateLeft(DD, S42) + AA;
		CC += (I(DD, AA, BB) + block[6] + 0xa3014314); CC = RotateLeft(CC, S43) + DD;
		BB += (I(CC, DD, AA) + block[13] + 0x4e0811a1); BB = RotateLeft(BB, S44) + CC;

		AA += (I(BB, CC, DD) + block[4] + 0xf7537e82); AA = RotateLeft(AA, S41) + BB;
		DD += (I(AA, BB, CC) + block[11] + 0xbd3af235); DD = RotateLeft(DD, S42) + AA;
		CC += (I(DD, AA, BB) + block[2] + 0x2ad7d2bb); CC = RotateLeft(CC, S43) + DD;
		BB += (I(CC, DD, AA) + block[9] + 0xeb86d391); BB = RotateLeft(BB, S44) + CC;

		// The working values are added back rather than replacing the state, so each block's
		// result depends on all earlier blocks.
		stateA += AA;
		stateB += BB;
		stateC += CC;
		stateD += DD;

		// The next ProcessWord starts filling at word 0.
		wordCount = 0;
	}

	/// <summary>
	///   Creates a new instance of the <see cref="Md5Digest" /> class, which
	///   is a copy of this instance.
	/// </summary>
	public override ILinkable Copy() {
		// The copy can be finished with Read while this instance keeps accumulating.
		return new Md5Digest(this);
	}

	/// <summary>
	/// Copies state (status) from another Md5Digest instance to self.
	/// </summary>
	public override void Restore(ILinkable other) {
		// Throws InvalidCastException when other is not an Md5Digest.
		CopyState((Md5Digest)other);
	}
}
