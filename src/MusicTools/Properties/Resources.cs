/*
 * Each read of PNG builds a new 60 by 60 bitmap, so every caller gets its own instance.
 */
using System.Drawing;

namespace MusicTools.Properties
{
    internal class Resources
    {
        /// <summary>
        /// 默认封面：空白的占位图片
        /// </summary>
        internal static Bitmap PNG
        {
            get { return new Bitmap(60, 60); }
        }
    }
}
