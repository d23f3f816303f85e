/*
 * xUnit tests that drive Form1 and its helpers end to end against a local Python server, which
 * ServerFixture starts once per test class. Each test first clears Software\MusicTools under
 * HKEY_CURRENT_USER and builds a fresh Form1. Tests reach the form's fields and handlers by
 * reflection through Get and Call. WaitFor pumps the message loop so timers and background
 * callbacks can finish. Parallel runs are off for the assembly because the tests share that
 * registry key, the server and BassPlay's static stream.
 */
using DSkin.Controls;
using Microsoft.Win32;
using MusicTools.displayLRC;
using SyriNor;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicTools.Tests
{
    /// <summary>Runs the stand-in server while the tests run.</summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The script path climbs four folders from the test output directory to reach the
        /// repository's stubs folder.
        /// </summary>
        private readonly Process server = Process.Start(new ProcessStartInfo("python3", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/server/server.py")) { UseShellExecute = false });

        public ServerFixture()
        {
            // Polls the version endpoint up to 50 times, 100 ms apart, so the server gets about
            // five seconds to answer. If it never does, the constructor still returns and the
            // tests fail later.
            for (int i = 0; i < 50 && CommonHelper.GetHtml(CommonHelper.ApiUrl + "version") == ""; i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
        }
    }

    public class MusicToolsTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Includes non-public instance members so the form's private fields and handlers can be
        /// reached.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private Form1 form;

        /// <summary>
        /// Deleting the key before each test, ignoring a missing one, makes each start read
        /// defaults unless the test writes its own values.
        /// </summary>
        public MusicToolsTests() => Registry.CurrentUser.DeleteSubKeyTree("Software\\MusicTools", false);

        public void Dispose() => form?.Dispose();

        private static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);

        private static void Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);

        private static void WaitFor(Func<bool> done)
        {
            // Up to 400 rounds of 20 ms, about eight seconds. DoEvents runs each round so timers
            // and marshalled callbacks get processed. The final Assert turns a timeout into a
            // failure.
            for (int i = 0; i < 400 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(done());
        }

        private DSkinGridList Grid(string name) => Get<DSkinGridList>(form, name);

        private string Text(string control) => Get<Control>(form, control).Text;

        private void Start(string keyword = null)
        {
            form = new Form1();
            form.Show();
            if (keyword == null) return;
            form.Search(keyword);
            // The loding control hides when the search finishes, so waiting on it waits for the
            // grid to fill.
            WaitFor(() => !Get<Control>(form, "loding").Visible);
        }

        private void Play(int row, string expected)
        {
            Grid("dSkinGridList1").Rows[row].IsSelected = true;
            // Selecting the row and calling the double-click handler directly mimics a user
            // double-click; the caption change then shows the song loaded.
            Call(form, "dSkinGridList1_DoubleClick", null, EventArgs.Empty);
            WaitFor(() => Text("playName") == expected);
        }

        [Fact]
        public void StartAppliesTheSettings()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\MusicTools");
            key.SetValue("pingtai", "3");
            key.SetValue("PlayType", "单曲循环");
            key.SetValue("path", "/tmp/songs/");
            Start();
            Assert.Equal("MusicTools v1.0.0 - 完全免费，请勿倒卖", form.Text);
            Assert.Equal(3, Get<ComboBox>(form, "cb_mType").SelectedIndex);
            Assert.True(Get<RadioButton>(form, "xh_danqu").Checked);
            Assert.Equal("/tmp/songs/", Text("DownloadLujing"));
        }

        [Fact]
        public void SearchFillsTheGridAndEmptyKeywordKeepsIt()
        {
            Start("Echo");
            var rows = Grid("dSkinGridList1").Rows;
            // Only columns 0, 2, 3, 7, 10 and 11 are checked. The second row has no quality and no
            // MV, so its last two checked cells are empty.
            Assert.Equal(new[] { "1", "远方", "Echo", "00:15", "128K", "MV" }, new[] { 0, 2, 3, 7, 10, 11 }.Select(i => rows[0].Cells[i].Text));
            Assert.Equal(new[] { "Silent", "", "" }, new[] { 2, 10, 11 }.Select(i => rows[1].Cells[i].Text));
            // An empty keyword leaves the previous two rows in place.
            form.Search("");
            Assert.Equal(2, Grid("dSkinGridList1").RowCount);
            form.Search("nothing");
            WaitFor(() => !Get<Control>(form, "loding").Visible);
            Assert.Equal(0, Grid("dSkinGridList1").RowCount);
        }

        [Fact]
        public void PlayShowsTheSongAndItsLyrics()
        {
            Start("Luna");
            Play(0, "正在播放：晴空 - Luna");
            Assert.Equal(BassPlay.Playstate.Playing, BassPlay.playState());
            Assert.NotNull(Get<PictureBox>(form, "pb_Pic").Image);
            Assert.Equal(4, Get<DSkinListBox>(form, "dSkinListBox1").Items.Count);
            // 00:01 / 00:12 shows playback advanced at least a second on a 12-second track.
            WaitFor(() => Text("lbSum") == "00:01 / 00:12");
        }

        [Fact]
        public void SongWithoutQualityIsNotPlayed()
        {
            Start("Silent");
            Play(0, "未获取到有效歌曲链接哦~");
        }

        [Fact]
        public void PreviousAndNextStopAtTheEnds()
        {
            Start("Luna");
            // Three steps forward from row 0 leave bofangID at 1, so moving past the last row does
            // not wrap; two steps back stop at 0.
            form.QieGe(1);
            form.QieGe(1);
            form.QieGe(1);
            Assert.Equal(1, Get<int>(form, "bofangID"));
            form.QieGe(-1);
            form.QieGe(-1);
            Assert.Equal(0, Get<int>(form, "bofangID"));
        }

        [Theory]
        [InlineData("xh_liebiao", "正在播放：Moonlight - Luna")]
        [InlineData("xh_danqu", "正在播放：晴空 - Luna")]
        public void TrackEndFollowsTheLoopMode(string mode, string next)
        {
            Start("Luna");
            Get<RadioButton>(form, mode).Checked = true;
            Play(0, "正在播放：晴空 - Luna");
            // Seeking to 11 of 12 seconds lets the track end within about a second. The loop mode
            // then decides whether the next row or the same song plays.
            BassPlay.SetPosition(11);
            WaitFor(() => BassPlay.playState() == BassPlay.Playstate.Stop);
            WaitFor(() => Text("playName") == next && BassPlay.playState() == BassPlay.Playstate.Playing);
        }

        [Fact]
        public void InitLrcReadsTimeTagsInOrder()
        {
            var words = Lrc.InitLrc(CommonHelper.ApiUrl + "lrc/1.lrc").LrcWord;
            // Both fractional and whole seconds appear, and the keys are checked in ascending
            // order.
            Assert.Equal(new[] { 0.5, 3, 6.2, 9 }, words.Keys);
            Assert.Equal("风吹过海面", words[9]);
        }

        [Fact]
        public void ImportSavesTheListAndTheNextStartRestoresIt()
        {
            Start();
            var dialog = new FrmCreateSongList(form);
            Get<TextBox>(dialog, "dSkinTextBox1").Text = "https://music.163.com/#/playlist?id=123";
            Get<TextBox>(dialog, "dSkinTextBox4").Text = "我的歌单";
            Call(dialog, "dSkinButton1_Click", null, EventArgs.Empty);
            // Disposing and recreating the form checks that the list comes back from saved
            // settings rather than memory.
            form.Dispose();
            Start();
            Assert.Equal(new[] { "1", "歌单", "我的歌单", "网易音乐" }, form.dSkinGridList2.Rows[0].Cells.Take(4).Select(c => c.Text));
        }

        [Theory]
        [InlineData("https://music.163.com/playlist/456", "wy", "456")]
        [InlineData("http://www.kuwo.cn/album/789", "kw", "789")]
        [InlineData("http://www.kuwo.cn/playlist/cinfo_321", "kw", "321")]
        [InlineData("http://m.kuwo.cn/newh5/album/content?id=55", "kw", "55")]
        [InlineData("https://y.qq.com/n/yqq/playlist/999.html", "qq", "999")]
        [InlineData("https://www.kugou.com/yy/special/single/777.html", "kg", "777")]
        [InlineData("https://example.com/list/1", "", "")]
        public void GetListSourceByPlatform(string url, string source, string id)
        {
            // GetListSource does not need the owner form, so null is passed. An unknown site gives
            // two empty strings.
            Assert.Equal(new[] { source, id }, new FrmCreateSongList(null).GetListSource(url));
        }

        [Fact]
        public void DownloadSavesSongLyricAndCover()
        {
            Start("Echo");
            // A fresh folder under the temp path keeps files from earlier runs out of the listing.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Get<TextBox>(form, "DownloadLujing").Text = dir;
            Get<CheckBox>(form, "DL_Lyric").Checked = true;
            Get<CheckBox>(form, "DL_Pic").Checked = true;
            foreach (DSkinGridListRow row in Grid("dSkinGridList1").Rows) row.IsSelected = true;
            Call(form, "下载歌曲ToolStripMenuItem_Click", null, EventArgs.Empty);
            var tasks = Grid("dSkinGridList3").Rows;
            // Cell 8 holds the task status. The second song, having no link, fails without
            // downloading.
            WaitFor(() => tasks[0].Cells[8].Text == "下载完成");
            Assert.Equal("未获取到有效歌曲链接", tasks[1].Cells[8].Text);
            Assert.Equal(new[] { "远方 - Echo.lrc", "远方 - Echo.png", "远方 - Echo.wav" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
            // A 44-byte WAV header plus 15 seconds at 8000 bytes a second, matching the 00:15
            // duration shown by the search.
            Assert.Equal(44 + 8000 * 15, new FileInfo(dir + "远方 - Echo.wav").Length);
        }
    }
}
