using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

namespace CountlyAnalytics
{
	/// <summary>
	/// Scans the native call stack of the current thread for return addresses that belong to
	/// loaded modules and directly follow a call instruction, so the native frames can be
	/// attached to a crash report.
	/// </summary>
	internal static class NativeStackScan
	{
		/// <summary>Maximum number of values the native stack is split into.</summary>
		internal const int MaxValues = 4;
		internal const string Separator = " | ";
		internal const string ModuleListUnavailable = "(module list unavailable)";

		/// <summary>
		/// Upper bound on the number of slots scanned (16 MiB of stack).
		/// </summary>
		internal const int MaxSlots = 262144;
		/// <summary>
		/// One x64 pointer per slot. It is also the alignment step of the scan.
		/// </summary>
		internal const int SlotSize = 8;

		// --- CONTEXT layout (winnt.h, architecture AMD64), little endian -------------------
		private const int ContextSize = 1232;
		private const int ContextAlignment = 16;
		private const int RspOffset = 152;

		/// <summary>Number of bytes read before a candidate return address; a near call is at most 7 bytes long.</summary>
		internal const int CallSiteBytes = 8;

		/// <summary>PAGE_EXECUTE | PAGE_EXECUTE_READ | PAGE_EXECUTE_READWRITE | PAGE_EXECUTE_WRITECOPY.</summary>
		private const uint ExecutableProtection = 0xF0;

		[DllImport("kernel32.dll")]
		private static extern void RtlCaptureContext(IntPtr context);

		[DllImport("kernel32.dll")]
		private static extern IntPtr VirtualQuery(IntPtr address, out MemoryBasicInformation buffer, IntPtr length);

		[DllImport("kernel32.dll")]
		private static extern void GetCurrentThreadStackLimits(out IntPtr lowLimit, out IntPtr highLimit);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool ReadProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr bytesRead);

		private static readonly IntPtr MemoryBasicInformationSize = new IntPtr(Marshal.SizeOf(typeof(MemoryBasicInformation)));
		private static readonly ConditionalWeakTable<Exception, Result> Pending = new ConditionalWeakTable<Exception, Result>();

		/// <returns>The scan result, or null if the scan is not available (unsupported platform, stack pointer outside the stack, or a failure).</returns>
		public static Result Capture()
		{
			// Only Windows x64, since the CONTEXT offsets and the call encodings are AMD64
			// specific.
			if (!IsSupported(RuntimeInformation.ProcessArchitecture, RuntimeInformation.IsOSPlatform(OSPlatform.Windows))) return null;
			try
			{
				var modules = LoadedModules();
				// A Result with ModulesAvailable false makes AddTo report ModuleListUnavailable
				// and zero frames.
				if (modules == null)
				{
					// Without the module list no frame can be attributed; report that explicitly.
					return new Result(new List<Frame>(), false);
				}
				var sp = CurrentStackPointer();
				IntPtr low, high;
				GetCurrentThreadStackLimits(out low, out high);
				if (!IsOnStack(sp, low.ToInt64(), high.ToInt64())) return null;

				// CallSiteBytes bytes that end exactly at the candidate, reused for every candidate.
				var code = new byte[CallSiteBytes];

				// One buffer per Capture, overwritten for each candidate. IsCallSite only sees it
				// after a full 8 byte read.
				var frames = Scan(sp, high.ToInt64(), modules, ReadStackSlot, address => IsCallSiteAt(address, code));
				return new Result(frames, true);
			}
			catch
			{
				return null;
			}
		}

		internal static bool IsSupported(Architecture architecture, bool isWindows)
		{
			return isWindows && architecture == Architecture.X64;
		}

		internal static bool IsOnStack(long stackPointer, long stackLimit, long stackBase)
		{
			// Limit inclusive, base exclusive: the stack grows down from the base, which is one
			// past its highest byte.
			return stackPointer >= stackLimit && stackPointer < stackBase;
		}

		/// <summary>
		/// Attaches a scan result to an exception, replacing any result attached earlier.
		/// </summary>
		internal static void Attach(Exception e, Result result)
		{
			// ConditionalWeakTable.Add throws if the key is already present, hence the Remove
			// first. The table holds the exception weakly, so an entry never keeps it alive.
			Pending.Remove(e);
			Pending.Add(e, result);
		}

		/// <summary>Returns the latest result attached with <see cref="Attach"/>, then detaches it.</summary>
		internal static Result Detach(Exception e)
		{
			Result result;
			// The null check comes first because ConditionalWeakTable rejects a null key.
			if (e == null || !Pending.TryGetValue(e, out result)) return null;
			Pending.Remove(e);
			return result;
		}

		public static void AddTo(Dictionary<string, string> customInfo, Result result)
		{
			if (customInfo == null || result == null) return;
			try
			{
				var tokens = new List<string>(result.Frames.Count);
				var used = new List<Module>();
				foreach (var frame in result.Frames)
				{
					tokens.Add(frame.Text);
					// Each module is listed once, in first-seen order, including modules of frames
					// Pack drops. Contains compares references, and frames share the instances
					// from the scanned module list.
					if (!used.Contains(frame.Module)) used.Add(frame.Module);
				}

				var values = Pack(tokens, 1024, MaxValues);
				// The count covers every frame found, including those Pack replaced by the marker.
				customInfo[Keys.NativeStackFrames] = result.Frames.Count.ToString(CultureInfo.InvariantCulture);
				// Keys are NativeStack, NativeStack2, NativeStack3 and NativeStack4. With fewer
				// values the higher keys are not written.
				for (var i = 0; i < values.Count; i++) customInfo[i == 0 ? Keys.NativeStack : Keys.NativeStack + (i + 1).ToString()] = values[i];
				customInfo[Keys.NativeModules] = Truncate(DescribeModules(used, result.ModulesAvailable), 1024);
			}
			catch { }
		}

		/// <summary>
		/// Walks the stack slots from the stack pointer up to the stack base (at most MaxSlots slots)
		/// and keeps every value that lies inside a module and passes the call site check.
		/// </summary>
		internal static List<Frame> Scan(long from, long to, IList<Module> modules, Func<long, long> readSlot, Func<long, bool> isCallSite)
		{
			// Find's binary search needs ascending base addresses and non-overlapping ranges.
			// Sorting a copy leaves the caller's list in its order.
			var sorted = new List<Module>(modules);
			sorted.Sort((a, b) => a.BaseAddress.CompareTo(b.BaseAddress));

			var frames = new List<Frame>();
			// Starts at the stack pointer rounded down to an 8 byte boundary, but never more than
			// MaxSlots slots below the stack base, so on a deeper stack only the 16 MiB nearest
			// the base are read. A slot is read only if all 8 bytes lie below the base. Example:
			// from 0x1003 starts at 0x1000.
			for (var a = Math.Max(from & ~(long)(SlotSize - 1), to - (long)MaxSlots * SlotSize); a + SlotSize <= to; a += SlotSize)
			{
				var value = readSlot(a);
				var hit = Find(sorted, value);
				if (hit != null && isCallSite(value)) frames.Add(new Frame(hit, value - hit.BaseAddress));
			}
			return frames;
		}

		/// <summary>
		/// Decides whether the eight bytes ending exactly at a scanned candidate end with a near call -
		/// direct (E8 rel32) or indirect (FF /2).
		/// </summary>
		/// <param name="tail">The eight bytes ending exactly at the candidate, in memory order.</param>
		internal static bool IsCallSite(byte[] tail)
		{
			// Direct near call, E8 rel32: five bytes - E8 and a four byte displacement.
			if (tail[CallSiteBytes - 5] == 0xE8) return true;
			// Indirect near call, FF /2, whose encoded length ends exactly at the candidate.
			for (var length = 2; length <= 7; length++)
			{
				// The smallest opcodeIndex is 1, for a 7 byte call made of FF, modrm, SIB and a 4
				// byte displacement. The decoded length must end exactly at the candidate. A REX
				// prefix before the FF is not needed, since the match starts at the FF.
				var opcodeIndex = CallSiteBytes - length;
				if (tail[opcodeIndex] == 0xFF && NearCallLength(tail, opcodeIndex + 1) == length) return true;
			}
			return false;
		}

		/// <summary>
		/// Fits the frame tokens into at most maxValues values of at most maxValueLength characters.
		/// Leading tokens that do not fit the budget are dropped and replaced by a
		/// "[N frames above]" marker at the start of the first value. Returns an empty list if
		/// nothing fits.
		/// </summary>
		internal static List<string> Pack(IList<string> tokens, int maxValueLength, int maxValues)
		{
			// With 1024 and 4 the budget is 4096 characters. Each token is charged at most
			// maxValueLength because TryPack truncates it to that.
			var budget = (long)maxValueLength * maxValues;

			// Count how many trailing tokens fit into the budget; the rest are skipped up front.
			var cost = 0L;
			var skip = tokens.Count;
			while (skip > 0)
			{
				var tokenCost = Math.Min(tokens[skip - 1].Length, maxValueLength);
				if (cost + tokenCost > budget) break;
				cost += tokenCost;
				skip--;
			}
			// The first loop ignores separators and the marker, so its skip is a lower bound. Each
			// further step drops one more leading token until TryPack fits. At skip equal to the
			// count only the marker is left.
			for (; skip <= tokens.Count; skip++)
			{
				var values = TryPack(tokens, skip, maxValueLength, maxValues);
				if (values != null) return values;
			}
			return new List<string>();
		}

		/// <summary>Enumerates the process's loaded modules; null if they cannot be read.</summary>
		internal static List<Module> LoadedModules()
		{
			try
			{
				var modules = new List<Module>();
				using (var process = Process.GetCurrentProcess())
					foreach (ProcessModule module in process.Modules)
						modules.Add(new Module(module.ModuleName, module.BaseAddress.ToInt64(), module.ModuleMemorySize, module.FileName));
				return modules;
			}
			catch { return null; }
		}

		/// <summary>Live value of RSP, read from a context captured by RtlCaptureContext.</summary>
		private static long CurrentStackPointer()
		{
			var buffer = Marshal.AllocHGlobal(ContextSize + ContextAlignment);
			try
			{
				// RtlCaptureContext needs a 16 byte aligned CONTEXT on x64. The buffer is
				// over-allocated by 16 and rounded up, for example 0x...08 becomes 0x...10.
				var context = new IntPtr((buffer.ToInt64() + ContextAlignment - 1) & ~((long)ContextAlignment - 1));
				RtlCaptureContext(context);
				// The RSP field of the captured context. It is the stack pointer inside this
				// method, below the frame of Capture.
				return Marshal.ReadInt64(context, RspOffset);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		private static long ReadStackSlot(long address)
		{
			return Marshal.ReadInt64(new IntPtr(address));
		}

		private static bool IsCallSiteAt(long returnAddress, byte[] code)
		{
			IntPtr bytesRead;
			// The executable check comes first. ReadProcessMemory then reads the 8 bytes before
			// the candidate, so an unmapped preceding page makes the check return false instead of
			// faulting. A partial read is also rejected.
			return IsExecutableAt(returnAddress)
				&& ReadProcessMemory(GetCurrentProcess(), new IntPtr(returnAddress - CallSiteBytes), code, new IntPtr(CallSiteBytes), out bytesRead)
				&& bytesRead.ToInt64() == CallSiteBytes
				&& IsCallSite(code);
		}

		internal static bool IsExecutableAt(long address)
		{
			MemoryBasicInformation info;
			return VirtualQuery(new IntPtr(address), out info, MemoryBasicInformationSize) != IntPtr.Zero && IsExecutableProtection(info.Protect);
		}

		internal static bool IsExecutableProtection(uint protect)
		{
			return (protect & ExecutableProtection) != 0;
		}

		/// <summary>
		/// The length, in bytes, of the FF /2 instruction whose modrm byte is tail[modRmIndex],
		/// the FF byte included. Zero if that byte is not a /2 modrm byte.
		/// </summary>
		private static int NearCallLength(byte[] tail, int modRmIndex)
		{
			var modRm = tail[modRmIndex];
			// The reg field (bits 3 to 5) must be 2. Other FF forms are rejected.
			if (((modRm >> 3) & 7) != 2) return 0; // not /2

			var mod = modRm >> 6;
			var rm = modRm & 7;

			var length = 2; // modrm + FF
			// Register operand, such as FF D0: no further bytes follow.
			if (mod == 3) return length;

			// Example: FF 15 with a 4 byte displacement has modrm 0x15 (mod 0, reg 2, rm 5) and is
			// 6 bytes long.
			if (mod == 0 && rm == 5) return length + 4; // RIP-relative 32 bit displacement
			if (rm == 4)
			{
				// With FF at the second last position the SIB would lie past the tail. The bounds
				// check below covers that case, and the length then cannot match anyway.
				length++; // SIB

				// With mod 0 and a SIB base of 5 a 32 bit displacement follows.
				if (mod == 0 && modRmIndex + 1 < tail.Length && (tail[modRmIndex + 1] & 7) == 5) length += 4;
			}

			if (mod == 1) return length + 1; // byte, sign extended
			if (mod == 2) return length + 4; // dword

			return length;
		}

		/// <summary>
		/// Packs the tokens following the first skip tokens into values of at most
		/// maxValueLength, joined by Separator. Returns null if the tokens plus the marker
		/// do not fit into maxValues such values.
		/// </summary>
		private static List<string> TryPack(IList<string> tokens, int skip, int maxValueLength, int maxValues)
		{
			var values = new List<string>();
			var sb = new StringBuilder();
			// The marker acts as the first token, so the first real token is joined to it with
			// Separator when it fits.
			if (skip > 0) sb.Append('[').Append(skip.ToString(CultureInfo.InvariantCulture)).Append(" frames above]");
			for (var i = skip; i < tokens.Count; i++)
			{
				// A token too long for a value gets cut down to one.
				var token = Truncate(tokens[i], maxValueLength);
				if (sb.Length == 0)
				{
					sb.Append(token);
				}
				else if (sb.Length + Separator.Length + token.Length <= maxValueLength)
				{
					sb.Append(Separator).Append(token);
				}
				else
				{
					values.Add(sb.ToString());
					sb.Clear().Append(token);
				}
				// Reaching the limit here means another value is still pending in sb, one more
				// than allowed.
				if (values.Count >= maxValues) return null;
			}
			if (sb.Length > 0) values.Add(sb.ToString());
			return values.Count <= maxValues ? values : null;
		}

		/// <summary>Binary search in the module list sorted by base address.</summary>
		private static Module Find(List<Module> sorted, long address)
		{
			var lo = 0;
			var hi = sorted.Count - 1;
			while (lo <= hi)
			{
				var middle = (lo + hi) / 2;
				var module = sorted[middle];
				// A module covers its base inclusive up to base + Size exclusive.
				if (address < module.BaseAddress) hi = middle - 1;
				else if (address >= module.BaseAddress + module.Size) lo = middle + 1;
				else return module;
			}
			return null;
		}

		private static string DescribeModules(List<Module> used, bool modulesAvailable)
		{
			if (!modulesAvailable) return ModuleListUnavailable;
			if (used.Count == 0) return "(no frames in loaded modules)";
			var sb = new StringBuilder();
			foreach (var module in used)
			{
				if (sb.Length > 0) sb.Append("; ");
				sb.Append(module.Name).Append(' ').Append(module.Version ?? "(no version)");
			}
			return sb.ToString();
		}

		private static string Truncate(string text, int maxLength)
		{
			return text.Length <= maxLength ? text : text.Substring(0, maxLength);
		}

		/// <summary>A single validated frame; Text is exactly what gets reported.</summary>
		internal struct Frame
		{
			public Frame(Module module, long offset)
			{
				Module = module;
				Offset = offset;
			}

			/// <summary>The module whose range contains the return address.</summary>
			public Module Module { get; }
			/// <summary>Offset of the return address within that module.</summary>
			public long Offset { get; }

			/// <summary>The module name and the offset in hex.</summary>
			public string Text { get { return Module.Name + "+0x" + Offset.ToString("X"); } }
		}

		/// <summary>
		/// The outcome of a scan. ModulesAvailable distinguishes "no frames found" from
		/// "module list unavailable".
		/// </summary>
		internal sealed class Result
		{
			public Result(List<Frame> frames, bool modulesAvailable)
			{
				Frames = frames;
				ModulesAvailable = modulesAvailable;
			}

			public List<Frame> Frames { get; private set; }
			public bool ModulesAvailable { get; private set; }
		}

		/// <summary>A loaded module with its lazily read file version.</summary>
		internal sealed class Module
		{
			private readonly string _path;
			private string _version;
			private bool _versionRead;

			public Module(string name, long baseAddress, long size, string path = null, string version = null)
			{
				Name = name;
				BaseAddress = baseAddress;
				Size = size;
				_path = path;
				_version = version;
				_versionRead = version != null;
			}

			public string Name { get; private set; }
			public long BaseAddress { get; private set; }
			public long Size { get; private set; }

			/// <summary>
			/// Read at most once. A version passed to the constructor skips the file read. Null is
			/// shown as "(no version)".
			/// </summary>
			public string Version { get { if (!_versionRead) { _versionRead = true; _version = ReadVersion(_path); } return _version; } }

			private static string ReadVersion(string path)
			{
				if (string.IsNullOrEmpty(path)) return null;
				try
				{
					var info = FileVersionInfo.GetVersionInfo(path);
					if (info.FileMajorPart == 0 && info.FileMinorPart == 0 && info.FileBuildPart == 0 && info.FilePrivatePart == 0) return null;
					return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Field order and types follow MEMORY_BASIC_INFORMATION under sequential layout.
		/// VirtualQuery fills it using the size from Marshal.SizeOf.
		/// </summary>
		private struct MemoryBasicInformation
		{
			public IntPtr BaseAddress;
			public IntPtr AllocationBase;
			public uint AllocationProtect;
			public IntPtr RegionSize;
			public uint State;
			public uint Protect;
			public uint Type;
		}
	}

	/// <summary>Keys used to attach custom segmentation to reports.</summary>
	public static class Keys
	{
		public const string AddGroup = "AddGroup";
		public const string BlackBoxData = "BlackBoxData";
		public const string CloseSplash = "CloseSplash";
		public const string ConnectionRejected = "ConnectionRejected";
		public const string DeviceConnected = "DeviceConnected";
		public const string DeviceStatistics = "DeviceStatistics";
		public const string ExceptionTitle = "Title";
		public const string FalloverSpeed = "FalloverSpeed";
		public const string FalloverStyle = "FalloverStyle";
		public const string FirmwareUpdate = "FirmwareUpdate";
		public const string GroupMixer = "GroupMixer";
		public const string GroupView = "GroupView";
		public const string LoadPresetsToMemory = "LoadPresetsToMemory";
		public const string LockedPresetMoveDropped = "LockedPresetMoveDropped";
		public const string LoggedIn = "LoggedIn";
		public const string MultiDeviceFirmwareUpdate = "MultiDeviceFirmwareUpdate";
		public const string NativeModules = "NativeModules";
		public const string NativeStack = "NativeStack";
		public const string NativeStackFrames = "NativeStackFrames";
		public const string OemLibraryInstallDenied = "OemLibraryInstallDenied";
		public const string OemModulePresets = "Oem Module Presets";
		public const string NetworkView = "Network view";
		public const string OldUserModulePresets = "OLD User Module Presets";
		public const string OldUserPresets = "OLD User Presets";
		public const string Sessions = "Sessions";
		public const string PerformView = "Perform View";
		public const string SavedDevicePresetMemory = "Saved Device Preset Memory";
		public const string SavedSnapshot = "Saved Snapshot";
		public const string SetupView = "SetupView";
		public const string ShowSplash = "ShowSplash";
		public const string SnapshotApplied = "Snapshot Applied";
		public const string SplashScreen = "SplashScreen";
		public const string TuneView = "Tune View";
		public const string UserModulePresets = "User Module Presets";
		public const string VirtualDeviceAdded = "VirtualDeviceAdded";
	}

	/// <summary>Which state change of the device connection an event reports.</summary>
	public enum CountlyConnectionEvent
	{
		DeviceConnected,
		DeviceDisconnected,
		DeviceTerminated,
		DeviceUnavailable
	}
}
