/*
 * A grid cell that lists the qualities a song offers. Setting Value with the song's JSON checks
 * the four Url fields in order and joins the labels of the non-empty ones with two spaces, so a
 * song with only Url128 and Url320 shows "128K  320K".
 */
using DSkin.Controls;
using System;
using System.Linq;

namespace MusicTools
{
    /// <summary>
    /// 音质单元格：显示歌曲有的音质，值为歌曲 Json
    /// </summary>
    public class ComBitRate : DSkinGridListCell
    {
        private static readonly string[] keys = { "Url128", "Url192", "Url320", "Urlflac" };
        private static readonly string[] names = { "128K", "192K", "320K", "无损" };

        public override object Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                string Json = Convert.ToString(value);
                this.Text = string.Join("  ", names.Where((name, i) => CommonHelper.GetSongResult(Json, keys[i]) != ""));
            }
        }
    }
}
