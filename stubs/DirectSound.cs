// Stand-in for Managed DirectX (Windows only, not served): silent, plays as long as samples last.
using System;

namespace Microsoft.DirectX.DirectSound {
	public enum LockFlag { None }
	public enum BufferPlayFlags { Default }
	public class Device { }
	public class BufferStatus { public bool Playing; }

	public struct WaveFormat {
		public short Channels, BitsPerSample, BlockAlign;
		public int SamplesPerSecond, AverageBytesPerSecond;
	}

	public class BufferDescription {
		public WaveFormat Format;
		public int BufferBytes;
		public BufferDescription(WaveFormat Format) { this.Format = Format; }
	}

	public class SecondaryBuffer {
		private readonly BufferDescription Beschreibung;
		private DateTime Ende;

		public SecondaryBuffer(BufferDescription Beschreibung, Device Geraet) { this.Beschreibung = Beschreibung; }
		/// <summary>
		/// Write discards the samples, so nothing is heard; a DirectSound buffer copies them in for
		/// playback.
		/// </summary>
		public void Write(int Offset, Array Daten, LockFlag Flags) { }
		/// <summary>
		/// Play only stores an end time BufferBytes / AverageBytesPerSecond seconds ahead (4410 /
		/// 44100 gives 0.1 s), and Status reports playing until then. A real buffer plays the
		/// written sound and reports the device's state.
		/// </summary>
		public void Play(int Prioritaet, BufferPlayFlags Flags) { Ende = DateTime.Now.AddSeconds((double)Beschreibung.BufferBytes / Beschreibung.Format.AverageBytesPerSecond); }
		public BufferStatus Status => new BufferStatus { Playing = DateTime.Now < Ende };
	}
}
