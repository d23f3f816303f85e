/*
 * Downloads LRC text through CommonHelper.GetHtml and turns it into a map from seconds to lyric
 * line. Every time tag on a line maps its second count to that line's text, with all tags removed.
 * A SortedDictionary orders the entries before they are copied into LrcWord. A failed download
 * yields an empty map.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MusicTools.displayLRC
{
    /// <summary>
    /// LRC 歌词
    /// </summary>
    public class Lrc
    {
        /// <summary>
        /// 歌词：秒 -> 歌词行，按时间排序
        /// </summary>
        public Dictionary<double, string> LrcWord = new Dictionary<double, string>();

        /// <summary>
        /// 下载并解析歌词；一行可有多个时间标签，[ti:] 等标签行不算歌词
        /// </summary>
        public static Lrc InitLrc(string url)
        {
            Lrc lrc = new Lrc();
            SortedDictionary<double, string> words = new SortedDictionary<double, string>();
            // Minutes are whole numbers and seconds may have a fraction, so [01:02.50] gives 62.5.
            string timeTag = @"\[(\d+):(\d+(?:\.\d+)?)\]";
            foreach (string line in CommonHelper.GetHtml(url).Split('\n'))
            {
                string text = Regex.Replace(line, timeTag, "").Trim();
                foreach (Match tag in Regex.Matches(line, timeTag))
                {
                    // A repeated time keeps the last text seen. A line holding only tags stores an
                    // empty string. The invariant culture makes the dot always read as the decimal
                    // point.
                    words[int.Parse(tag.Groups[1].Value) * 60 + double.Parse(tag.Groups[2].Value, CultureInfo.InvariantCulture)] = text;
                }
            }
            foreach (KeyValuePair<double, string> word in words)
            {
                lrc.LrcWord.Add(word.Key, word.Value);
            }
            return lrc;
        }
    }
}
