/*
 * Enumerations that describe a track: packet size in bytes, kind of stream, aspect ratio and frame
 * rate.
 */
namespace TORBENIX.DetectRecordings.Projects
{
	public enum PacketSize { TS = 188, M2TS = 192 }
	public enum TrackType
	{ Unknown, H264Video, MpegVideo, MpegAudio = 4, Ac3Audio, PAT, PMT, PCR, Teletext, DvbSubtitle, Radio, AacAudio, DtsAudio, EAc3Audio, Mp3Audio, OggAudio, PcmAudio, FlacAudio, WmaAudio, Encrypted = 40, BluRaySubtitle = 99, UnkownInProduct = 100, H265Video, WmvVideo, MPEG4Video, VP8Video, VP9Video }

	public enum AspectRatio
	{ AR_NA = 0, AR_Square = 1, AR_4_3 = 2, AR_16_9 = 3, AR_221_1 = 4 }

	public enum FramesPerSecond
	{
		FPS_NA = -100,
		/// <summary>
		/// Each rate is its whole frames per second times 100, so 29.97 is stored as 2900.
		/// </summary>
		FPS_23_97 = 2300, FPS_25 = 2500, FPS_24 = 2400, FPS_29_97 = 2900, FPS_30 = 3000, FPS_50 = 5000, FPS_59_94 = 5900, FPS_60 = 6000
	}
}
