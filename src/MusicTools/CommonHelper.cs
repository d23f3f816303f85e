/*
 * Shared helpers for web access, JSON fields, URLs and logging. GetHtml, GetSongResult and Getimg
 * catch every exception, log it through AddLog to log.txt beside the program, and return "" or
 * null instead. Callers therefore test for those values rather than catching. BrowserStartUrl only
 * logs its failures. GetAnyUrl resolves server paths against ApiUrl, read from the appSettings key
 * ApiUrl.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace MusicTools
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public class CommonHelper
    {
        /// <summary>
        /// 服务器地址
        /// </summary>
        public static string ApiUrl = ConfigurationManager.AppSettings["ApiUrl"];

        /// <summary>
        /// 获取网页文本，失败时为空
        /// </summary>
        public static string GetHtml(string url)
        {
            try
            {
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                // DownloadString throws on HTTP error statuses such as 404 as well as on network
                // failures; both end as an empty result.
                return wc.DownloadString(url);
            }
            catch (Exception err)
            {
                AddLog(err.ToString());
                return "";
            }
        }

        /// <summary>
        /// True for any JSON value, including arrays, strings and numbers, not only objects.
        /// GetSongResult still fails on anything but an object.
        /// </summary>
        public static bool CheckJson(string json)
        {
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 用浏览器打开网址
        /// </summary>
        public static void BrowserStartUrl(string url)
        {
            try
            {
                // Failures are only logged, so the caller gets no sign that nothing opened.
                Process.Start(url);
            }
            catch (Exception err)
            {
                AddLog(err.ToString());
            }
        }

        /// <summary>
        /// 写日志（程序目录下的 log.txt）
        /// </summary>
        public static void AddLog(string text)
        {
            try
            {
                // Each line is the local time, a space and the text. Any write failure is
                // swallowed, so logging itself never throws.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), DateTime.Now + " " + text + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 取歌曲 Json 的字段，没有时为空
        /// </summary>
        public static string GetSongResult(string Json, string key)
        {
            try
            {
                // A missing key gives null from the indexer, which Convert.ToString turns into "".
                // Non-object JSON or invalid text throws and is logged.
                return Convert.ToString(JObject.Parse(Json)[key]);
            }
            catch (Exception err)
            {
                AddLog(err.ToString());
                return "";
            }
        }

        /// <summary>
        /// 服务器给的路径转为完整网址
        /// </summary>
        public static string GetAnyUrl(string url)
        {
            // Only a leading "http" counts as absolute, which also covers https. Null and empty
            // values pass through unchanged.
            if (string.IsNullOrEmpty(url) || url.StartsWith("http"))
            {
                return url;
            }
            // A path without a leading slash replaces the part of ApiUrl after its last slash, so
            // ApiUrl must end with a slash to keep its last segment. A path with a leading slash
            // replaces ApiUrl's whole path.
            return new Uri(new Uri(ApiUrl), url).ToString();
        }

        public static Image Getimg(string url)
        {
            try
            {
                // The image is copied into a new Bitmap, because an image from Image.FromStream
                // depends on its stream staying open.
                return new Bitmap(Image.FromStream(new MemoryStream(new WebClient().DownloadData(url))));
            }
            catch (Exception err)
            {
                AddLog(err.ToString());
                return null;
            }
        }
    }
}
