// Stand-in for the BASS audio library (Un4seen.Bass), written for this project: the calls that BassPlay
// makes. There is no sound device here: a stream is fetched, its length is read from its WAV header, and its
// position is kept by a clock while it plays; it stops by itself at its end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace Un4seen.Bass
{
    public enum BASSActive { BASS_ACTIVE_STOPPED, BASS_ACTIVE_PLAYING, BASS_ACTIVE_STALLED, BASS_ACTIVE_PAUSED }

    [Flags]
    public enum BASSFlag { BASS_DEFAULT = 0 }

    [Flags]
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }

    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class Bass
    {
        private class Channel
        {
            public long Length, Start;
            public int BytesPerSecond;
            public float Volume = 1;
            public BASSActive State;
            public readonly Stopwatch Clock = new Stopwatch();

            public long Position => Math.Min(Length, Start + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond));
        }

        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private static int lastHandle;

        private static Channel Get(int handle)
        {
            Channel c;
            channels.TryGetValue(handle, out c);
            if (c != null && c.State == BASSActive.BASS_ACTIVE_PLAYING && c.Position >= c.Length)
            {
                c.Start = c.Length;
                c.Clock.Reset();
                c.State = BASSActive.BASS_ACTIVE_STOPPED;
            }
            return c;
        }

        /// <summary>
        /// Always true here. BASS itself returns false when it cannot open the output device or is
        /// already initialized.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win) => true;

        /// <summary>Fetches a WAV stream; 0 when it can't be had.</summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            try
            {
                // The whole body is downloaded before a handle is returned, only a WAV header is
                // read, and offset, flags, proc and user are ignored. BASS starts playing while
                // data still arrives and decodes MP3, OGG and other formats too.
                byte[] data = new WebClient().DownloadData(url);
                var c = new Channel { BytesPerSecond = BitConverter.ToInt32(data, 28) };
                for (int i = 12; i + 8 <= data.Length; i += 8 + BitConverter.ToInt32(data, i + 4))
                {
                    if (Encoding.ASCII.GetString(data, i, 4) == "data") { c.Length = BitConverter.ToInt32(data, i + 4); break; }
                }
                channels[++lastHandle] = c;
                return lastHandle;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool BASS_StreamFree(int handle) => channels.Remove(handle);

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            Channel c = Get(handle);
            if (c == null) return false;
            if (restart || c.State == BASSActive.BASS_ACTIVE_STOPPED) { c.Start = 0; c.Clock.Reset(); }
            c.Clock.Start();
            c.State = BASSActive.BASS_ACTIVE_PLAYING;
            return true;
        }

        public static bool BASS_ChannelPause(int handle)
        {
            Channel c = Get(handle);
            if (c == null || c.State != BASSActive.BASS_ACTIVE_PLAYING) return false;
            c.Start = c.Position;
            c.Clock.Reset();
            c.State = BASSActive.BASS_ACTIVE_PAUSED;
            return true;
        }

        public static BASSActive BASS_ChannelIsActive(int handle) => Get(handle)?.State ?? BASSActive.BASS_ACTIVE_STOPPED;

        public static long BASS_ChannelGetLength(int handle) => Get(handle)?.Length ?? -1;

        public static long BASS_ChannelGetPosition(int handle) => Get(handle)?.Position ?? -1;

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            Channel c = Get(handle);
            if (c == null || pos < 0 || pos > c.Length) return false;
            c.Start = pos;
            if (c.Clock.IsRunning) c.Clock.Restart(); else c.Clock.Reset();
            return true;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            Channel c = Get(handle);
            return c == null || pos < 0 ? -1 : (double)pos / c.BytesPerSecond;
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double seconds)
        {
            Channel c = Get(handle);
            return c == null ? -1 : (long)(seconds * c.BytesPerSecond);
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            Channel c = Get(handle);
            if (c == null) return false;
            // The volume is only stored and changes nothing heard, whereas BASS applies it to
            // playback.
            c.Volume = value;
            return true;
        }
    }
}
