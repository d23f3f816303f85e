/*
 * Plays music through BASS on one shared stream handle. BASS needs Bass_Init to succeed before any
 * stream can be opened. Bass_PlayMusicUrl then frees the previous stream, opens the URL, reapplies
 * the stored volume and starts playback. play, pause, the state and time getters, SetPosition and
 * the Volume setter all act on that same handle. Times pass as whole seconds, truncated by the int
 * casts, and ToTime shows a negative value as an empty string.
 */
using System;
using Un4seen.Bass;

namespace MusicTools
{
    /// <summary>
    /// BASS 播放，时间都以秒计
    /// </summary>
    public class BassPlay
    {
        /// <summary>
        /// 播放状态，与 BASSActive 的顺序相同
        /// </summary>
        public enum Playstate { Stop, Playing, Stalled, Pause }

        /// <summary>
        /// Handle of the current stream. It is 0 before the first Bass_PlayMusicUrl, and 0 again
        /// when a URL cannot be opened; calls on a 0 handle just fail.
        /// </summary>
        private static int stream;
        /// <summary>
        /// Kept apart from the stream so it survives track changes; Bass_PlayMusicUrl pushes it
        /// onto each new stream.
        /// </summary>
        private static int volume = 100;

        public static bool Bass_Init()
        {
            return Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
        }

        /// <summary>
        /// 播放网络歌曲
        /// </summary>
        public static void Bass_PlayMusicUrl(string url)
        {
            Bass.BASS_StreamFree(stream);
            stream = Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
            // A new BASS stream starts at full volume, so the stored value must be applied before
            // playback begins.
            Volume = volume;
            Bass.BASS_ChannelPlay(stream, false);
        }

        public static void play()
        {
            Bass.BASS_ChannelPlay(stream, false);
        }

        public static void pause()
        {
            Bass.BASS_ChannelPause(stream);
        }

        public static Playstate playState()
        {
            return (Playstate)Bass.BASS_ChannelIsActive(stream);
        }

        public static int GetDuration()
        {
            // The byte length is converted to seconds and truncated, so 100000 bytes at 8000 bytes
            // a second gives 12. With no valid stream BASS gives -1, which ToTime shows as an
            // empty string.
            return (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream));
        }

        public static int GetPosition()
        {
            return (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetPosition(stream));
        }

        public static string GetDurationString()
        {
            return ToTime(GetDuration());
        }

        public static string GetPositionString()
        {
            return ToTime(GetPosition());
        }

        private static string ToTime(int seconds)
        {
            // mm\:ss shows only the minutes part, 0 to 59, so 3725 seconds (1:02:05) prints as
            // 02:05.
            return seconds < 0 ? "" : TimeSpan.FromSeconds(seconds).ToString(@"mm\:ss");
        }

        public static void SetPosition(int seconds)
        {
            // The seconds become a byte offset of this particular stream before seeking, so the
            // same number maps to different offsets for different formats.
            Bass.BASS_ChannelSetPosition(stream, Bass.BASS_ChannelSeconds2Bytes(stream, seconds));
        }

        /// <summary>
        /// 音量 0-100
        /// </summary>
        public static int Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                // BASS volume runs 0 to 1, so 75 becomes 0.75. The value is stored even when no
                // stream exists yet.
                Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, value / 100f);
            }
        }
    }
}
