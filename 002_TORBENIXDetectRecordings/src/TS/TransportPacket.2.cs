/*
 * Shared constants, enums and small record types for the transport stream code: MPEG-2 TS and PES
 * header field values, AC-3 and AAC codes, frame kinds, a frame-checker contract and PMT entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Xml.Schema;

namespace TORBENIX.DetectRecordings.TS
{
	public enum FrameType { NoFrame, B_Frame, P_Frame, I_Frame, IDR_Frame }

	/// <summary>
	/// Values of the 2-bit adaptation_field_control in a TS packet header; 0 is reserved.
	/// </summary>
	public struct AdaptationField
	{
		public const int Reserved = 0;
		public const int payload_only = 1;
		public const int Adaptation_field_only = 2;
		public const int Adaptation_field_payload = 3;
	}
	public enum CheckNalTypes { AllNal, OnlyNal5, OnlyNal7, OnlyNal9, CheckSimple }
	/// <summary>
	/// Values of the 2-bit PTS_DTS_flags in a PES header; 2 means a PTS alone, and 1 is not
	/// allowed.
	/// </summary>
	public struct PTS_DTS_flag
	{
		public const int no_PTS_or_DTS = 0;
		public const int PTS = 2;
		public const int PTS_and_DTS = 3;
		public const int PTS_DTS_flag_forbidden = 1;
	}
	/// <summary>
	/// PES stream_id values, with their decimal forms in the trailing comments.
	/// </summary>
	public struct StreamType
	{
		public const byte program_stream_map = 0xBC;//(188)
		public const byte private_stream_1 = 0xBD;//(189)
		public const byte padding_stream = 0xBE;//(190)
		public const byte private_stream_2 = 0xBF;//(191)

		public const byte ECM_stream = 0xF0;//(240)
		public const byte EMM_stream = 0xF1;//(241)
		public const byte DSMCC_stream = 0xF2;//(242)
		public const byte ITU_T_Rec_H_222_1_type_E = 0xF8;//(248)
		public const byte program_stream_directory = 0xFF;//(255)

		public const byte blu_ray_audio_stream = 0xFD;//(253)
	}

	public struct LF_Mode { public const short unkown = -1, _0 = 0, _1 = 1; }
	/// <summary>
	/// Values of the 3-bit AC-3 acmod channel mode, with -1 for a mode not yet known.
	/// </summary>
	public struct AC3_Mode { public const short unkown = -1, _1_1 = 0, _1_0 = 1, _2_0 = 2, _3_0 = 3, _2_1 = 4, _3_1 = 5, _2_2 = 6, _3_2 = 7; }
	public struct AC3_Samplerate { public const short _48kHz = 0, _44_1kHz = 1, _32_kHz = 2, reserved = 3; }
	/// <summary>
	/// Like the AC-3 codes, but in E-AC-3 a value of 3 means the rate comes from the separate
	/// fscod2 field.
	/// </summary>
	public struct EAC3_Samplerate { public const short _48kHz = 0, _44_1kHz = 1, _32_kHz = 2, fscod2 = 3, nothing = 4; }
	public enum AacTypes { MPEG4_AAC, MPEG2_AAC, _None = 99 }
	public enum AacProfiles { Main, Low, SSR, LTP, _None = 99 }

	/// <summary>
	/// Packet bytes collected in a growing list.
	/// </summary>
	public class BinaryList : List<byte> { }
	public interface IFrameChecker
	{
		void CheckTransportPacket(TransportPacket tp);
		void CheckTransportPacket(BinaryList blist);
		void CheckTransportPacket(byte[] array);
		FrameType Frame();
		int GetFrameCount();
	}
	/// <summary>
	/// A class, so a reader holds null until it has found the PMT.
	/// </summary>
	public class PMT
	{
		public long PID;
		public long Program_Number;
		public long PCR_PID;
	}
	public struct PMT_Stream
	{
		public int stream_type;
		public int elementary_PID;
		public int ES_info_length;
		public LanguageDescriptor descriptor;
		public int DvbSub_composition_page_id;
	}
}
