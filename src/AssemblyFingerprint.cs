/*
 * Builds a 64-bit key from the executing assembly's public key token and name, the metadata tokens
 * of its own nested types and the module version id, then caches it in the shared KeyState.
 * ComputeAssemblyKey returns 0 unless the caller is in this assembly, which it checks twice: once
 * with GetCallingAssembly and once by walking the stack in CheckStackFrame. The key is computed
 * once, under a lock on the singleton. RuntimeInfo, TokenHash, TokenMixer and ModuleInfo together
 * produce the 32-bit hash that gets interleaved with the type token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyFingerprint
{
	/// <summary>
	/// Holds the cached key and also serves as the lock object, so every caller shares one
	/// computation.
	/// </summary>
	static KeyState singleton = new KeyState();

	/// <summary>
	/// NoInlining keeps this method as its own stack frame, and the fixed frame index in
	/// CheckStackFrame depends on that.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static long ComputeAssemblyKey()
	{
		// A rejected caller gets 0, the same value the cache uses to mean "not yet computed".
		if (Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly || !CheckRecoveryHealth())
		{
			return 0;
		}

		lock (singleton)
		{
			// 返回已知的密钥
			long key = singleton.GetKey();
			// A key of 0 is treated as an empty cache and triggers computation.
			if (key == 0)
			{
				// 计算密钥用到的字节
				List<byte> buffers = new List<byte>();
				// 获得程序集数字
				Assembly assembly = Assembly.GetExecutingAssembly();
				AssemblyName assemblyName;
				// GetName can throw in some loading situations, so the fallback parses the name
				// from FullName.
				try
				{
					assemblyName = assembly.GetName();
				}
				catch
				{
					// 针对某些特殊情况
					assemblyName = new AssemblyName(assembly.FullName);
				}
				byte[] pubkey = assemblyName.GetPublicKeyToken();
				// An empty token, as on an unsigned assembly, is treated as absent so that no
				// bytes are appended.
				if (pubkey != null && pubkey.Length == 0)
				{
					pubkey = null;
				}
				if (pubkey != null)
				{
					buffers.AddRange(pubkey);
				}

				// 计算程序集名称
				buffers.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
				// 获得自身类型的元数据标记
				int currentToken = GetTypeToken(typeof(AssemblyFingerprint));

				// This hash includes the module version id, so the key differs between builds even
				// when the name and token are unchanged.
				int hashCode = RuntimeInfo.GetRuntimeHash();
				// Token and hash bytes are interleaved in a fixed order: token byte 0, hash byte
				// 3, token byte 2, hash byte 1, token byte 3, hash byte 2, token byte 1, hash byte
				// 0. Any reordering changes the key.
				buffers.Add((byte)currentToken);
				buffers.Add((byte)(hashCode >> 24));
				buffers.Add((byte)(currentToken >> 16));
				buffers.Add((byte)(hashCode >> 8));

				buffers.Add((byte)(currentToken >> 24));
				buffers.Add((byte)(hashCode >> 16));
				buffers.Add((byte)(currentToken >> 8));
				buffers.Add((byte)hashCode);

				// 计算密钥
				int count = buffers.Count;
				ulong raw = 0;
				// Each byte is added in, then mixed by a shift-add and an xor-shift with 64-bit
				// wraparound, and its slot in the list is then zeroed.
				for (int index = 0; index != count; ++index)
				{
					unchecked
					{
						// 计算密钥
						raw += buffers[index];
						raw += raw << 20;
						raw ^= raw >> 12;

						// 清除计算后的值
						buffers[index] = 0;
					}
				}
				// Final avalanche steps, followed by an XOR with a fixed constant.
				unchecked
				{
					raw += raw << 6;
					raw ^= raw >> 22;
					raw += raw << 30;
					// 最终获得的密钥
					key = (long)raw;

					key ^= -6012583999223206787L;
				}

				// 保存密钥
				singleton.SetKey(key);
			}
			return key;
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static bool CheckRecoveryHealth()
	{
		// 检查调用堆栈
		if (!CheckStackFrame())
		{
			return false;
		}
		// 没有破坏
		return true;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static bool CheckStackFrame()
	{
		// 得到堆栈
		StackTrace stack = new StackTrace();
		// Frame 0 is CheckStackFrame, 1 is CheckRecoveryHealth, 2 is ComputeAssemblyKey and 3 is
		// its caller, which holds only because all three are NoInlining.
		StackFrame currentFrame = stack.GetFrame(3);
		MethodBase currentMethod = (currentFrame == null) ? null : currentFrame.GetMethod();
		Type invoker = (currentMethod == null) ? null : currentMethod.DeclaringType;

		// 尝试通过RUNTIME HANDLE 进行调用
		if (invoker == typeof(RuntimeMethodHandle))
		{
			// A call made through a reflection method handle is refused.
			return false;
		}

		if (invoker == null)
		{
			// A stack with fewer than four frames, or a frame with no declaring type, is refused.
			return false;
		}

		// 检查是否位于同一个ASSEMBLY
		if (invoker.Assembly != typeof(AssemblyFingerprint).Assembly)
		{
			return false;
		}
		// 返回结果
		return true;
	}

	private static int GetTypeToken(Type type)
	{
		return type.MetadataToken;
	}

	private sealed partial class KeyState
	{
		#region members
		/// <summary>
		/// 0 means the key has not been computed yet.
		/// </summary>
		private long key;
		private int test;
		#endregion

		#region constructors
		internal KeyState()
		{
			SetKey(0L);
		}
		#endregion

		internal long GetKey()
		{
			return key;
		}

		internal void SetKey(long value)
		{
			key = value;
		}
	}

	private sealed class TokenHash
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static int ComputeTokenHash()
		{
			// Evaluated inside out: the MarkerType token XOR a constant is scrambled with the
			// module hash; the ModuleInfo and RuntimeInfo tokens are combined and scrambled with
			// that result; finally the TokenHash token is mixed in.
			return TokenMixer.Mix(GetTypeToken(typeof(TokenHash)),
				TokenMixer.Scramble(TokenMixer.Combine(GetTypeToken(typeof(ModuleInfo)), GetTypeToken(typeof(RuntimeInfo))),
				TokenMixer.Scramble(GetTypeToken(typeof(MarkerType)) ^ -2056153148, ModuleInfo.GetModuleHash())));
		}
	}

	/// <summary>
	/// The runtime hash is the token hash of the fingerprint's own helper types.
	/// </summary>
	private static class RuntimeInfo
	{
		internal static int GetRuntimeHash()
		{
			return TokenHash.ComputeTokenHash();
		}
	}

	private static class ModuleInfo
	{
		/// <summary>
		/// The module's version id changes with every build of the assembly.
		/// </summary>
		internal static int GetModuleHash()
		{
			return typeof(ModuleInfo).Module.ModuleVersionId.GetHashCode();
		}
	}

	/// <summary>
	/// Only its metadata token is read.
	/// </summary>
	private sealed class MarkerType
	{
	}

	private static class TokenMixer
	{
		internal static int Combine(int left, int right)
		{
			return HashMixer.MixHash(left, right);
		}

		/// <summary>
		/// Multiplies by the golden-ratio constant 0x9E3779B1 so that close tokens spread apart.
		/// </summary>
		internal static int Scramble(int value, int seed)
		{
			return unchecked((value ^ seed) * (int)0x9E3779B1);
		}

		internal static int Mix(int left, int right)
		{
			// Rotates left by 13 bits, then XORs, so left = 1 gives 0x2000 ^ right.
			return unchecked((left << 13 | (int)((uint)left >> 19)) ^ right);
		}
	}
}
