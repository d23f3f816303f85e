/*
 * Runs the main window of a music search, play and download tool. On load it starts BassPlay,
 * fetches version data from CommonHelper.ApiUrl, restores settings from HKCU\Software\MusicTools,
 * and builds the columns of three grids: search results, saved song lists and download tasks. A
 * search fills the results grid on a background task. Playback and downloading both read each
 * row's full song JSON from cell 10 and choose a link by quality through GetMusicUrl. Worker
 * threads and the download callback touch controls only through Invoke, and timer1 drives the
 * position display, lyric highlighting and moving on when a track ends.
 */
using DSkin.Controls;
using DSkin.DirectUI;
using Microsoft.Win32;
using MusicTools;
using MusicTools.displayLRC;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyriNor
{
    public partial class Form1 : DSkin.Forms.DSkinForm
    {
        /// <summary>
        /// Read-only key opened in Form1_Load, or null when the key does not exist; getPlayList
        /// reads through it, so it must be opened before that call.
        /// </summary>
        RegistryKey regkey;

        /// <summary>
        /// Downloader shared by all tasks. Form1_Load gives it 3 threads and hooks SendMsgHander,
        /// and the download menu queues items with AddDown before calling StartDown.
        /// </summary>
        Gac.DownLoadFile dlf = new Gac.DownLoadFile();
        /// <summary>
        /// Zero-based row index in dSkinGridList1 of the last requested track, -1 before the first
        /// play. It is set on the UI thread, and playMusic compares it with its own copy to drop
        /// superseded requests.
        /// </summary>
        int bofangID = -1;

        /// <summary>
        /// 歌词文本
        /// </summary>
        Dictionary<double, string> LrcWord = null;

        /// <summary>
        /// 版本服务器地址与版本信息
        /// </summary>
        string getText = CommonHelper.ApiUrl + "version";
        /// <summary>
        /// Filled from the version JSON in Form1_Load. VerId selects the start-up action, and
        /// VerMessUrl is the page opened by that action and by the load error handler.
        /// </summary>
        string VerId = "", VerMessage = "", VerMessUrl = "", GroupUrl = "", HelpWeUrl = "", AlipayUrl = "";

        /// <summary>
        /// 平台代码，顺序与 cb_mType 的项相同
        /// </summary>
        string[] mTypes = { "qq", "wy", "kg", "kw", "xm", "bd", "mg", "xmly" };


        /// <summary>
        /// Counter that gives each download task its id. The id is stored in cell 0 of
        /// dSkinGridList3 and passed to AddDown, and SendMsgHander finds the row by matching msg.Id
        /// against it.
        /// </summary>
        private int DownListId = 0;
        private IContainer components = null;
        private DSkinGridList dSkinGridList1;
        private DSkinButton button1;
        private DSkinRadioButton gs_gm;
        private DSkinRadioButton gm_gs;
        private DSkinPanel dSkinPanel3;
        private DSkinLabel dSkinLabel2;
        private DSkinLabel dSkinLabel3;
        private DSkinTabPage tp_搜索音乐;
        private DSkinTabPage tp_下载任务;
        private DSkinTabPage tp_软件设置;
        /// <summary>
        /// Download folder text. SendMsgHander also combines it with the file name when saving the
        /// lyric and cover next to a finished file.
        /// </summary>
        private DSkinTextBox DownloadLujing;
        private DSkinLabel dSkinLabel4;
        private DSkinCheckBox chechedHuiseMusic;
        private DSkinTrackBar trackBar2;
        private DSkinLabel lbSum;
        /// <summary>
        /// Its Tick handler polls BassPlay for position, lyrics and end of track, and refreshes the
        /// download tab title.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private DSkinTrackBar trackBar1;
        private DSkinButton preBtn;
        private DSkinButton nextBtn;
        private DSkinCheckBox playBtn;
        private DSkinLabel playName;
        private DSkinPictureBox loding;
        private DSkinComboBox cb_mType;
        private NotifyIcon notifyIcon1;
        private DSkinContextMenuStrip dSkinContextMenuStrip1;
        private ToolStripMenuItem 显示窗口ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem 退出ToolStripMenuItem;
        private DSkinLabel dSkinLabel1;
        private DSkinLabel dSkinLabel8;
        private DSkinPictureBox pb_Pic;
        private DSkinPanel dSkinPanel1;
        private DSkinRadioButton zxhdxttp;
        private DSkinRadioButton tcrj;
        private DSkinPanel dSkinPanel5;
        private DSkinRadioButton xzyz_WuSun;
        private DSkinRadioButton xzyz_PuTong;
        private DSkinRadioButton xzyz_JiaoGao;
        private DSkinContextMenuStrip dSkinContextMenuStrip2;
        private ToolStripMenuItem 打开所在文件夹ToolStripMenuItem;
        private ToolStripMenuItem 删除记录ToolStripMenuItem;
        private DSkinCheckBox cb_JingYin;
        private DuiIcon duiIcon1;
        private DSkinPanel dSkinPanel6;
        private DSkinRadioButton xh_suiji;
        private DSkinRadioButton xh_liebiao;
        private DSkinRadioButton xh_danqu;
        private DSkinLabel dSkinLabel9;
        private DSkinCheckBox DL_Lyric;
        private DSkinPanel dSkinPanel7;
        public DSkinTabControl dSkinTabControl1;
        private DSkinPanel dSkinPanel8;
        private DSkinTextBox textBox1;
        private ToolStripSeparator toolStripSeparator1;
        private DSkinTabPage tp_排行榜单;
        private DSkinPictureBox dSkinPictureBox1;
        private DSkinPictureBox dSkinPictureBox5;
        private DSkinPictureBox dSkinPictureBox4;
        private DSkinPictureBox dSkinPictureBox3;
        private DSkinPictureBox dSkinPictureBox2;
        private DSkinPictureBox dSkinPictureBox6;
        private DSkinPictureBox dSkinPictureBox7;
        private DSkinPictureBox dSkinPictureBox8;
        private DSkinPictureBox dSkinPictureBox9;
        private DSkinPictureBox dSkinPictureBox10;
        private DSkinContextMenuStrip dSkinContextMenuStrip3;
        private ToolStripMenuItem 添加到ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem 删除任务ToolStripMenuItem;
        public DSkinGridList dSkinGridList2;
        private DuiLabel duiLabel1;
        private DSkinListBox dSkinListBox1;
        public DSkinGridList dSkinGridList3;
        private DSkinRadioButton xzyz_JiGao;
        private DSkinRadioButton gm_;
        private DSkinCheckBox DL_Pic;
        private ToolStripMenuItem 专辑ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private DSkinLabel dSkinLabel5;
        private DSkinButton dSkinButton2;
        private DSkinButton dSkinButton1;
        private DSkinButton dSkinButton3;
        private DSkinButton dSkinButton4;
        private DSkinContextMenuStrip dSkinContextMenuStrip4;
        private ToolStripMenuItem 打开文件所在文件夹ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem 下载歌曲ToolStripMenuItem;
        private ToolStripMenuItem 打开歌曲页面ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem 删除选中行ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem 打开歌词连接ToolStripMenuItem;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Every failure in the load sequence ends in the catch below, including a malformed
            // version string or a missing JSON field.
            try
            {
                // BassPlay must be initialised before any playback call; if it cannot start, the
                // application is told to exit.
                if (!BassPlay.Bass_Init())
                {
                    FormClose();//关闭应用程序
                }

                // The window title and the tray icon text share one string built from
                // Application.ProductVersion.
                this.Text = notifyIcon1.Text = "MusicTools v" + Application.ProductVersion + " - 完全免费，请勿倒卖";
                // Thread count is set before any task is queued.
                dlf.ThreadNum = 3;
                dlf.doSendMsg += new Gac.DownLoadFile.dlgSendMsg(SendMsgHander);

                // Item order must match mTypes, because InitDt maps SelectedIndex to the platform
                // code by position; index 0 sends "qq", index 2 sends "kg".
                cb_mType.StringToItems = "腾讯音乐\r\n网易音乐\r\n酷狗音乐\r\n酷我音乐\r\n虾米音乐\r\n千千音乐\r\n咪咕音乐\r\n喜马拉雅";

                // Version check. An empty reply and a reply that CheckJson rejects both show the
                // network error and exit.
                string VersionResult = CommonHelper.GetHtml(getText);
                if (!string.IsNullOrEmpty(VersionResult))
                {
                    if(CommonHelper.CheckJson(VersionResult))
                    {
                        JObject VersionJson = JObject.Parse(VersionResult);
                        // Each key is read with the JObject indexer, so a missing key gives null
                        // and ToString throws, which sends control to the catch block.
                        VerId = VersionJson["VerId"].ToString();
                        VerMessage = VersionJson["VerMessage"].ToString();
                        VerMessUrl = VersionJson["VerMessUrl"].ToString();
                        GroupUrl = VersionJson["GroupUrl"].ToString();
                        HelpWeUrl = VersionJson["HelpWeUrl"].ToString();
                        AlipayUrl = VersionJson["AlipayUrl"].ToString();


                        // VerId picks the start-up action: -1 shows VerMessage, opens VerMessUrl
                        // and exits; 1 only shows the message; 2 only opens the page; 3 does both
                        // without exiting. Any other value does nothing.
                        if (VerId == "-1")
                        {
                            MessageBox.Show(VerMessage, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            CommonHelper.BrowserStartUrl(VerMessUrl);
                            FormClose();
                        }
                        else if (VerId == "1")
                        {
                            MessageBox.Show(VerMessage, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else if (VerId == "2")
                        {
                            CommonHelper.BrowserStartUrl(VerMessUrl);
                        }
                        else if (VerId == "3")
                        {
                            MessageBox.Show(VerMessage, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            CommonHelper.BrowserStartUrl(VerMessUrl);
                        }

                        string ServerVersion = VersionJson["Version"].ToString();
                        Version v1 = new Version(ServerVersion);
                        Version v2 = new Version(Application.ProductVersion);
                        // Equal versions construct FrmGroupVerification and different versions
                        // construct FrmUpdate; only the constructor runs here, with no Show call
                        // following.
                        if (v1 == v2)
                        {
                            var frmGroupVerification = new FrmGroupVerification();
                        }
                        else
                        {
                            var frmUpdate = new FrmUpdate();
                        }
                    }
                    else
                    {
                        MessageBox.Show("连接服务器失败！\r\n请检查本机网络或防火墙设置是否存在问题！", "网络请求出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        CommonHelper.BrowserStartUrl("https://help.example/network");
                        FormClose();
                    }


                }
                else
                {
                    MessageBox.Show("连接服务器失败！\r\n请检查本机网络或防火墙设置是否存在问题！", "网络请求出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    CommonHelper.BrowserStartUrl("https://help.example/network");
                    FormClose();
                }



                // With no key at all, the defaults are the download subfolder of the startup
                // folder and the first platform. When the key exists, each missing value below
                // leaves its control's current state.
                regkey = Registry.CurrentUser.OpenSubKey("Software\\MusicTools");
                if (regkey == null)
                {
                    DownloadLujing.Text = Application.StartupPath + "\\download\\";
                    cb_mType.SelectedIndex = 0;
                }
                else
                {
                    #region
                    if (regkey.GetValue("playList") == null)
                    {

                    }
                    else
                    {
                        // getPlayList refills dSkinGridList2 from the JSON text that setPlayList
                        // stored under playList.
                        getPlayList();
                    }

                    if (regkey.GetValue("pingtai") == null)
                    {
                        cb_mType.SelectedIndex = 0;
                    }
                    else
                    {
                        // pingtai holds the cb_mType index as text; for example "2" selects the
                        // third item and so the third mTypes code.
                        cb_mType.SelectedIndex = Convert.ToInt32(regkey.GetValue("pingtai").ToString());
                    }

                    if (regkey.GetValue("path") == null)
                    {
                        // When the key exists but has no path, the default is based on
                        // Environment.CurrentDirectory rather than Application.StartupPath as in
                        // the no-key branch. The two differ when the program is started from
                        // another working folder.
                        DownloadLujing.Text = Environment.CurrentDirectory + "\\download\\";
                    }
                    else
                    {
                        DownloadLujing.Text = regkey.GetValue("path").ToString();
                    }

                    if (regkey.GetValue("FileNameFormat") == null) { }
                    else
                    {

                        // FileNameFormat picks the name pattern used when downloading: "gm-gs",
                        // "gs-gm" or "gm". Any other text leaves the radio buttons unchanged.
                        if (regkey.GetValue("FileNameFormat").ToString() == "gm-gs")
                        {
                            gm_gs.Checked = true;
                        }
                        else if (regkey.GetValue("FileNameFormat").ToString() == "gs-gm")
                        {
                            gs_gm.Checked = true;
                        }else if (regkey.GetValue("FileNameFormat").ToString() == "gm")
                        {
                            gm_.Checked = true;
                        }
                    }


                    if (regkey.GetValue("PlayType") == null) { }
                    else
                    {
                        // PlayType restores which end-of-track rule timer1_Tick applies; unknown
                        // text changes nothing.
                        if (regkey.GetValue("PlayType").ToString() == "列表循环") xh_liebiao.Checked = true;
                        else if (regkey.GetValue("PlayType").ToString() == "单曲循环") xh_danqu.Checked = true;
                        else if (regkey.GetValue("PlayType").ToString() == "随机播放") xh_suiji.Checked = true;
                    }


                    if (regkey.GetValue("DownloadQuality") == null)
                    {

                    }
                    else
                    {
                        // DownloadQuality restores the radio button that GetMusicUrl reads to
                        // choose the first quality it tries.
                        if (regkey.GetValue("DownloadQuality").ToString() == "普通音质")
                        {
                            xzyz_PuTong.Checked = true;
                        }
                        else if (regkey.GetValue("DownloadQuality").ToString() == "较高音质")
                        {
                            xzyz_JiaoGao.Checked = true;
                        }
                        else if (regkey.GetValue("DownloadQuality").ToString() == "极高音质")
                        {
                            xzyz_JiGao.Checked = true;
                        }
                        else if (regkey.GetValue("DownloadQuality").ToString() == "无损音质")
                        {
                            xzyz_WuSun.Checked = true;
                        }

                    }
                    
                    if (regkey.GetValue("hxDownload") == null)
                    {

                    }
                    else
                    {
                        // These flags are stored as the text "true". The comparison is exact, so
                        // any other value, including "True", clears the box.
                        if (regkey.GetValue("hxDownload").ToString() == "true") chechedHuiseMusic.Checked = true;
                        else chechedHuiseMusic.Checked = false;
                    }
                    if (regkey.GetValue("DL_lyric") == null)
                    {

                    }
                    else
                    {
                        if (regkey.GetValue("DL_lyric").ToString() == "true") DL_Lyric.Checked = true;
                        else DL_Lyric.Checked = false;
                    }
                    if (regkey.GetValue("DL_Pic") == null)
                    {

                    }
                    else
                    {
                        if (regkey.GetValue("DL_Pic").ToString() == "true") DL_Pic.Checked = true;
                        else DL_Pic.Checked = false;
                    }
                    if (regkey.GetValue("IsExit") == null)
                    {

                    }
                    else
                    {
                        // Unlike the flags above, IsExit goes through Convert.ToBoolean, which
                        // accepts "true" in any letter case and throws on text that is not a
                        // boolean.
                        if (Convert.ToBoolean(regkey.GetValue("IsExit").ToString()))
                        {
                            zxhdxttp.Checked = true;
                        }
                        else
                        {
                            tcrj.Checked = true;
                        }
                    }
                    #endregion
                }



                //初始化列表
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "#",
                    DataPropertyName = "Id",
                    Visble = false
                });
                // Column order fixes the cell indices used elsewhere: Id is index 0 and Json is
                // index 10, which playMusic and the download menu read as Cells[10]. The
                // DataPropertyName values also become the DataTable column names in InitDt.
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "SongId",
                    DataPropertyName = "SongId",
                    Visble = false
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "歌曲",
                    DataPropertyName = "SongName",
                    Width = 200
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "歌手",
                    DataPropertyName = "ArtistName",
                    Width = 100
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "专辑",
                    DataPropertyName = "AlbumName",
                    Width = 100
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "AlbumId",
                    DataPropertyName = "AlbumId",
                    Visble = false
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "PicUrl",
                    DataPropertyName = "PicUrl",
                    Visble = false
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "时长",
                    DataPropertyName = "Length",
                    Width = 80
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "音乐源",
                    DataPropertyName = "Type",
                    Visble = false
                });
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "LrcUrl",
                    DataPropertyName = "LrcUrl",
                    Visble = false
                });

                // The Json column holds the whole song object set by InitDt and is drawn by
                // ComBitRate. The MV column after it is index 11.
                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "音质",
                    DataPropertyName = "Json",
                    Width = 335,
                    CellTemplate = typeof(ComBitRate)
                });

                dSkinGridList1.Columns.Add(new DSkinGridListColumn
                {
                    Name = "MV",
                    DataPropertyName = "MvUrl",
                    Width = 60,
                    CellTemplate = typeof(ComMV)
                });





                // Song-list grid. setPlayList stores every cell of these five columns, the hidden
                // url included, and getPlayList adds them back in this order.
                dSkinGridList2.Columns.Add(new DSkinGridListColumn
                {
                    Name = "#",
                    DataPropertyName = "序号",
                    Width = 120
                });
                dSkinGridList2.Columns.Add(new DSkinGridListColumn
                {
                    Name = "歌单类型",
                    DataPropertyName = "歌单类型",
                    Width = 150
                });

                dSkinGridList2.Columns.Add(new DSkinGridListColumn
                {
                    Name = "歌单名称",
                    DataPropertyName = "歌单名称",
                    Width = 500
                });
                dSkinGridList2.Columns.Add(new DSkinGridListColumn
                {
                    Name = "音乐源",
                    DataPropertyName = "音乐源",
                    Width = 120
                });
                dSkinGridList2.Columns.Add(new DSkinGridListColumn
                {
                    Name = "url",
                    DataPropertyName = "url",
                    Visble = false
                });



                // Download-task grid. Its 17 columns match the array built in the download menu
                // handler. SendMsgHander writes size to cell 2, done bytes to 3, progress to 4,
                // speed to 5 and status to 8, and reads the lyric and cover links from 10 and 11.
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "#",
                    DataPropertyName = "序号",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "文件名称",
                    DataPropertyName = "文件名称",
                    Width = 330
                });



                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "文件大小",
                    DataPropertyName = "文件大小",
                    Width = 130
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "已完成",
                    DataPropertyName = "已完成",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "进度",
                    DataPropertyName = "进度",
                    Width = 150
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "速度",
                    DataPropertyName = "速度",
                    Width = 120
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "剩余",
                    DataPropertyName = "剩余",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "时间",
                    DataPropertyName = "时间",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "状态",
                    DataPropertyName = "状态",
                    Width = 150
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "网址",
                    DataPropertyName = "网址",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "歌词ID",
                    DataPropertyName = "歌词ID",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "封面ID",
                    DataPropertyName = "封面ID",
                    Visble = false
                });

                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "source",
                    DataPropertyName = "source",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "Title",
                    DataPropertyName = "Title",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "Artists",
                    DataPropertyName = "Artists",
                    Visble = false
                });

                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "Album",
                    DataPropertyName = "Album",
                    Visble = false
                });
                dSkinGridList3.Columns.Add(new DSkinGridListColumn
                {
                    Name = "ListId",
                    DataPropertyName = "ListId",
                    Visble = false
                });


            }
            catch (Exception ex)
            {
                // Any load failure logs the full exception, shows it, opens VerMessUrl and exits.
                CommonHelper.AddLog(ex.ToString());
                MessageBox.Show(ex.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CommonHelper.BrowserStartUrl(VerMessUrl);
                FormClose();//关闭应用程序
            }
        }

        /// <summary>
        /// 关闭应用程序
        /// </summary>
        public void FormClose()
        {
            // Application.Exit tells all message loops to end and closes the application's
            // windows.
            Application.Exit();
        }

        /// <summary>
        /// 把歌单列表存入注册表 playList
        /// </summary>
        public void setPlayList()
        {
            // Each row becomes a JSON array of its cell values and the rows form an outer array; a
            // list with two rows of five cells gives an array of two five-string arrays. Failures
            // are only logged.
            try
            {
                JArray list = new JArray();
                foreach (DSkinGridListRow row in dSkinGridList2.Rows)
                {
                    JArray cells = new JArray();
                    foreach (DSkinGridListCell cell in row.Cells)
                    {
                        // Convert.ToString turns a null cell into an empty string, so every stored
                        // cell is text and getPlayList gets strings back, not numbers.
                        cells.Add(Convert.ToString(cell.Value));
                    }
                    list.Add(cells);
                }
                // CreateSubKey opens the key for writing or creates it, and the compact JSON text
                // is written as the playList value.
                Registry.CurrentUser.CreateSubKey("Software\\MusicTools").SetValue("playList", list.ToString(Newtonsoft.Json.Formatting.None));
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
        }

        /// <summary>
        /// 从注册表 playList 读回歌单列表
        /// </summary>
        public void getPlayList()
        {
            try
            {
                // Uses the read-only regkey from Form1_Load, so it must run after that key is
                // opened. Each inner array becomes one row's cell values in column order, and a
                // parse failure is logged with any rows already added kept.
                foreach (JArray cells in JArray.Parse(regkey.GetValue("playList").ToString()))
                {
                    dSkinGridList2.Rows.AddRow(cells.ToObject<object[]>());
                }
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
        }

        private void dSkinButton1_Click(object sender, EventArgs e)
        {
            new FrmCreateSongList(this).ShowDialog();
        }


        private void dSkinGridList1_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (dSkinGridList1.RowCount > 0 && dSkinGridList1.SelectedItems.Count > 0)
                {
                    // Cell 0 holds the 1-based Id from InitDt, so subtracting 1 gives the row
                    // index: Id 3 plays row 2. This holds while rows stay in the order InitDt
                    // added them.
                    bofangID = Convert.ToInt32(dSkinGridList1.SelectedItems[0].Cells[0].Value.ToString()) - 1;
                    // playMusic does the link lookup on this new thread and uses Invoke for every
                    // control it touches.
                    Thread th = new Thread(new ParameterizedThreadStart(playMusic));
                    th.Start(bofangID);
                }
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
        }

        private void preBtn_Click(object sender, EventArgs e)
        {
            QieGe(-1);
        }

        private void nextBtn_Click(object sender, EventArgs e)
        {
            QieGe(1);
        }


        /// <summary>
        /// 上一曲/下一曲公用方法
        /// </summary>
        /// <param name="type">1：下一曲 -1：上一曲</param>
        public void QieGe(int type)
        {
            // An empty grid does nothing. Otherwise the index moves within bounds, and the chosen
            // row is played again even when the index did not move.
            if (dSkinGridList1.RowCount > 0)
            {
                if (type == -1)
                {
                    // Previous stops at row 0, so from row 0 the same row restarts.
                    if (bofangID - 1 >= 0 && (bofangID - 1) <= dSkinGridList1.RowCount)
                    {
                        bofangID -= 1;
                    }
                }
                else if (type == 1)
                {
                    // Next stops at the last row: with 5 rows and bofangID 4, the new index 5
                    // exceeds 4, so row 4 restarts instead of wrapping to 0.
                    if (bofangID + 1 >= 0 && (bofangID + 1) <= dSkinGridList1.RowCount - 1)
                    {
                        bofangID += 1;
                    }
                }
                else if (type == 2)
                {

                    // Random.Next(0, RowCount) returns 0 to RowCount-1 and may pick the current
                    // row again.
                    bofangID = new Random().Next(0, dSkinGridList1.RowCount);
                }
                // Any other type, such as the 0 that timer1_Tick passes for single-track repeat,
                // leaves bofangID as it is and replays that row.
                Thread th = new Thread(new ParameterizedThreadStart(playMusic));
                th.Start(bofangID);
            }
        }

        public void playMusic(object playID)
        {
            try
            {
                // Runs on a worker thread, so every control access goes through Invoke; this first
                // call shows the loading text at once.
                this.Invoke(new MethodInvoker(delegate
                {
                    playName.Text = "音乐加载中，稍等一下哦~";
                }));


                // The local bofangID fixes this request's row, because the field may change while
                // this thread works.
                int bofangID = Convert.ToInt32(playID);
                // Cell 10 is the Json column, and reading it through Invoke keeps grid access on
                // the UI thread.
                string Json = (string)this.Invoke(new Func<string>(() => dSkinGridList1.Rows[bofangID].Cells[10].Value.ToString()));
                // Only the link is used here; the extension in GetMusicUrl's second element
                // matters only for downloads.
                string Geturl = GetMusicUrl(Json)[0];
                string mName = CommonHelper.GetSongResult(Json, "SongName") + " - " + CommonHelper.GetSongResult(Json, "ArtistName");
                string PicURL = CommonHelper.GetAnyUrl(CommonHelper.GetSongResult(Json, "PicUrl"));

                this.Invoke(new MethodInvoker(delegate
                {
                    // A later click or next has started another track: this one is dropped.
                    if (bofangID != this.bofangID) return;
                    // An empty link leaves the current playback running and only shows the failure
                    // text.
                    if (!string.IsNullOrEmpty(Geturl))
                    {
                        // Order: select the row, show the name, set the cover (the built-in PNG
                        // resource when PicUrl is empty), start BassPlay, then mark playBtn as
                        // playing.
                        SetIsPlay(bofangID);
                        playName.Text = "正在播放：" + mName;
                        if (string.IsNullOrEmpty(PicURL))
                        {
                            pb_Pic.Image = MusicTools.Properties.Resources.PNG;
                        }
                        else
                        {
                            pb_Pic.Image = CommonHelper.Getimg(PicURL);
                        }
                        BassPlay.Bass_PlayMusicUrl(Geturl);
                        // Unchecked is playBtn's playing state; if the box was checked, its change
                        // event also calls BassPlay.play().
                        playBtn.Checked = false;

                        // Lyrics load last and replace the previous track's lines, and LrcWord is
                        // then what timer1_Tick matches against.
                        LoadLrc(CommonHelper.GetAnyUrl(CommonHelper.GetSongResult(Json, "LrcUrl")));
                    }
                    else
                    {
                        playName.Text = "未获取到有效歌曲链接哦~";
                    }
                }));

            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }

        }

        /// <summary>
        /// 按所选音质取歌曲链接，歌曲没有时取较低的音质：{ 链接, 扩展名 }，都没有时链接为空
        /// </summary>
        public string[] GetMusicUrl(string Json)
        {
            // Order runs from highest to lowest, so the loop only ever falls back downwards from
            // its start index.
            string[] qualities = { "flac", "320", "192", "128" };
            // Start index from the quality radio buttons: 0 for xzyz_WuSun, 1 for xzyz_JiGao, 2
            // for xzyz_JiaoGao, otherwise 3. Example: with xzyz_JiGao checked, an empty Url320 and
            // a Url192 link, the loop returns the 192 link and its extension.
            int start = xzyz_WuSun.Checked ? 0 : xzyz_JiGao.Checked ? 1 : xzyz_JiaoGao.Checked ? 2 : 3;
            for (int i = start; i < qualities.Length; i++)
            {
                // The JSON keys tried are "Url" plus the quality name, such as "Urlflac" or
                // "Url128".
                string url = CommonHelper.GetAnyUrl(CommonHelper.GetSongResult(Json, "Url" + qualities[i]));
                if (!string.IsNullOrEmpty(url))
                {
                    // The extension comes from the link's path without its dot: a link ending in
                    // song.mp3 gives "mp3", and a link with no extension gives an empty string.
                    return new string[] { url, Path.GetExtension(url).TrimStart('.') };
                }
            }
            // No quality had a link; both callers test element 0 for emptiness.
            return new string[] { "", "" };
        }


        public void SetIsPlay(int bofangID)
        {
            // Selects only the played row and clears every other row. An index outside the grid
            // leaves nothing selected.
            for (int i = 0; i < dSkinGridList1.RowCount; i++)
            {
                if (bofangID == i)
                {
                    dSkinGridList1.Rows[bofangID].IsSelected = true;
                }
                else
                {
                    dSkinGridList1.Rows[i].IsSelected = false;
                }

            }
        }


        public void LoadLrc(object lrc)
        {
            try
            {
                // Old lines are cleared first, so a failed parse leaves an empty list; any
                // exception in this method is ignored.
                dSkinListBox1.Items.Clear();
                int WidthSize = dSkinListBox1.Width;
                // InitLrc turns the text into a dictionary from time to line. The field keeps it
                // for timer1_Tick.
                LrcWord = Lrc.InitLrc(lrc.ToString()).LrcWord;

                int count = LrcWord.Count;
                int lineCount = 0;

                foreach (KeyValuePair<double, string> word in LrcWord)
                {
                    // Entries with empty text get no list item, so list items and dictionary
                    // entries do not line up one to one. timer1_Tick therefore matches by label
                    // Tag, not by position.
                    if (!string.IsNullOrEmpty(word.Value))
                    {
                        DuiBaseControl dbc = new DuiBaseControl();
                        dbc.BackgroundImageLayout = ImageLayout.None;
                        // Each line is a 40-pixel-high container as wide as the list, holding one
                        // centred label.
                        dbc.Size = new Size(WidthSize, 40);

                        DuiLabel dl = new DuiLabel();
                        dl.ForeColor = Color.Black;
                        // The label Tag is the time truncated to int, so 12.7 becomes 12;
                        // timer1_Tick compares it with trackBar1.Value.
                        dl.Tag = (int)word.Key;
                        dl.Text = word.Value;
                        dl.Location = new Point(0, 10);
                        dl.Size = new Size(WidthSize, 40);

                        dl.Font = new Font("微软雅黑", 12F);
                        dl.TextAlign = ContentAlignment.MiddleCenter;
                        dl.TextRenderMode = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        dbc.Controls.Add(dl);

                        lineCount += 1;
                        // This is the scroll fraction for this line. With 100 entries, the 3rd
                        // kept line gives 3/100 = 0.03 and the 4th gives 0.04. count includes
                        // entries with empty text, but lineCount counts only the lines actually added.
                        Double scrollValue = Convert.ToDouble(lineCount) / Convert.ToDouble(count);
                        // Lines whose fraction falls below 0.03555 scroll to the top: with 40
                        // entries, the 1st line (0.025) becomes 0 and the 2nd (0.05) keeps its
                        // value.
                        if (scrollValue < 0.03555) scrollValue = 0.0d;

                        // The container Tag carries the scroll value that timer1_Tick assigns to
                        // dSkinListBox1.Value when this line is highlighted.
                        dbc.Tag = scrollValue;
                        dSkinListBox1.Items.Add(dbc);
                    }
                }
                // Items are laid out once, after all of them have been added.
                dSkinListBox1.LayoutContent();
            }
            catch (Exception err)
            {
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Position, duration and lyrics update only while BassPlay reports Playing. The
                // end-of-track and tab-count parts below run on every tick.
                if (BassPlay.playState() == BassPlay.Playstate.Playing)
                {
                    // Maximum is refreshed from GetDuration on every tick, so a new track's length
                    // takes effect within one tick, and Value follows from GetPosition.
                    trackBar1.Maximum = BassPlay.GetDuration();
                    string pos = BassPlay.GetPositionString();
                    string dur = BassPlay.GetDurationString();
                    // Empty strings fall back to 00:00, so the label reads, for example, "00:00 /
                    // 03:45" before BassPlay reports a position.
                    if (string.IsNullOrEmpty(pos))
                    {
                        pos = "00:00";
                    }
                    if (string.IsNullOrEmpty(dur))
                    {
                        dur = "00:00";
                    }
                    lbSum.Text = pos + " / " + dur;
                    trackBar1.Value = BassPlay.GetPosition();


                    // With no lyric items, either because nothing loaded or no line had text,
                    // matching is skipped.
                    if (dSkinListBox1.Items.Count > 0)
                    {
                        foreach (KeyValuePair<double, string> word in LrcWord)
                        {
                            int wordTime = (int)word.Key;
                            // A line fires only when the truncated position equals its truncated
                            // time exactly, so it is caught on each tick that falls within that
                            // whole unit.
                            if (trackBar1.Value == wordTime)
                            {
                                for (int i = 0; i < dSkinListBox1.Items.Count; i++)
                                {
                                    DuiBaseControl dbc = dSkinListBox1.Items[i];
                                    if (dbc.Controls.Count > 0)
                                    {
                                        // On a match every item is recoloured: items with the same
                                        // truncated time turn red and the list scrolls to their
                                        // Tag value, and all other items turn black.
                                        if (wordTime == Convert.ToDouble(((DuiLabel)dbc.Controls[0]).Tag.ToString()))
                                        {
                                            ((DuiLabel)dbc.Controls[0]).ForeColor = Color.Red;
                                            dSkinListBox1.Value = Convert.ToDouble(dSkinListBox1.Items[i].Tag);
                                        }
                                        else
                                        {
                                            ((DuiLabel)dbc.Controls[0]).ForeColor = Color.Black;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // End-of-track test: with Maximum 240, Value 238 passes (238 + 2 >= 240), but the
                // track counts as ended only once BassPlay reports Stop.
                if ((trackBar1.Value + 2) >= trackBar1.Maximum)
                {

                    if (BassPlay.playState() == BassPlay.Playstate.Stop)
                    {
                        // Resetting to 0 of 100 makes the test false on later ticks (0 + 2 < 100),
                        // so the follow-up starts once. Maximum is set again from GetDuration when
                        // playback resumes.
                        trackBar1.Value = 0;
                        trackBar1.Maximum = 100;

                        // List mode advances and replays the last row at the end of the list,
                        // single mode replays the same row, and random mode picks any row. With
                        // none checked, nothing starts.
                        if (xh_liebiao.Checked)
                        {
                            QieGe(1);
                        }
                        else if (xh_danqu.Checked)
                        {
                            QieGe(0);
                        }
                        else if (xh_suiji.Checked)
                        {
                            QieGe(2);
                        }
                    }
                }


                // Shows the task count in the download tab title, for example "下载任务 (3)" for three
                // rows; the title is left unchanged when the grid is empty.
                if (dSkinGridList3.RowCount > 0)
                {
                    tp_下载任务.Text = "下载任务 (" + dSkinGridList3.RowCount + ")";
                    this.Invalidate();
                }

            }
            catch (Exception err)
            {

            }
        }

        private void pb_Pic_Click(object sender, EventArgs e)
        {

            // Toggles the lyric list between Y 600 and Y 41 by animating Top. A click while the
            // list is between the two positions does nothing, so clicks during the animation are
            // ignored.
            if (dSkinListBox1.Location.Y == 600)
            {
                dSkinListBox1.DoEffect(dSkinListBox1.Top, 41, 100, "Top", (a) => { });
                // DoEvents runs pending window messages so the animation is painted.
                Application.DoEvents();
            }
            else if (dSkinListBox1.Location.Y == 41)
            {
                dSkinListBox1.DoEffect(dSkinListBox1.Top, 600, 100, "Top", (a) => { });
                Application.DoEvents();
            }

        }

        private void playBtn_CheckedChanged(object sender, EventArgs e)
        {
            // playBtn is inverted: unchecked means playing, so unchecking resumes and checking
            // pauses.
            if (!playBtn.Checked)
            {
                BassPlay.play();
            }
            else if (playBtn.Checked)
            {
                BassPlay.pause();
            }
        }

        private void trackBar1_MouseDown(object sender, MouseEventArgs e)
        {
            // Seeks BassPlay to the bar's value at the moment of the press.
            BassPlay.SetPosition(trackBar1.Value);
        }

        private void trackBar2_ValueChanged(object sender, EventArgs e)
        {
            // Moving the volume bar unmutes. If cb_JingYin was checked, its handler then sets
            // Volume to the same bar value again.
            BassPlay.Volume = trackBar2.Value;
            cb_JingYin.Checked = false;
        }

        private void cb_JingYin_CheckedChanged(object sender, EventArgs e)
        {
            // Muting sets the volume to 0 without moving trackBar2, so unmuting restores the bar's
            // level.
            if (cb_JingYin.Checked)
            {
                BassPlay.Volume = 0;
            }
            else
            {
                BassPlay.Volume = trackBar2.Value;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The text is trimmed, so a query of only spaces starts no search.
            Search(textBox1.Text.Trim());
        }


        /// <summary>
        /// 查询歌曲
        /// </summary>
        /// <param name="strName"></param>
        public void Search(string strName)
        {
            // An empty query leaves the current results in place.
            if (!string.IsNullOrEmpty(strName))
            {
                // Old results are cleared before the task starts, and the loading image stays
                // visible until UpdateGV hides it.
                dSkinGridList1.Rows.Clear();
                dSkinGridList1.DataSource = null;

                // ShowDT runs as a task, so the search request does not block the UI thread.
                Task.Factory.StartNew(() => ShowDT(strName));
                loding.Visible = true;
            }

        }


        /// <summary>
        /// 加载表格信息
        /// </summary>
        private void ShowDT(string strName)
        {
            // Builds the table off the UI thread, then UpdateGV hands it to the grid through
            // Invoke.
            DataTable dt = InitDt(strName);
            UpdateGV(dt);
        }

        /// <summary>
        /// 向服务器查询歌曲，列与 dSkinGridList1 的 DataPropertyName 相同
        /// </summary>
        public DataTable InitDt(string strName)
        {
            DataTable dt = new DataTable();
            // Table columns take the grid's DataPropertyName values, so binding fills each grid
            // column by name.
            foreach (DSkinGridListColumn column in dSkinGridList1.Columns)
            {
                dt.Columns.Add(column.DataPropertyName);
            }
            try
            {
                // The request is ApiUrl + "search?source=" + the code at SelectedIndex +
                // "&keyword=" + the escaped keyword; index 1 with "a b" sends
                // source=wy&keyword=a%20b. A reply that is not a JSON array throws and is logged,
                // and the table keeps only the rows added before the failure.
                JArray songs = JArray.Parse(CommonHelper.GetHtml(CommonHelper.ApiUrl + "search?source=" + mTypes[cb_mType.SelectedIndex] + "&keyword=" + Uri.EscapeDataString(strName)));
                for (int i = 0; i < songs.Count; i++)
                {
                    string Json = songs[i].ToString();
                    DataRow dr = dt.NewRow();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Each column is filled from the song JSON by its own name through
                        // GetSongResult; Id and Json are then overwritten.
                        dr[dc] = CommonHelper.GetSongResult(Json, dc.ColumnName);
                    }
                    // Id is 1-based by position in the reply, and dSkinGridList1_DoubleClick
                    // subtracts 1 to get the row index.
                    dr["Id"] = i + 1;
                    // Json keeps the full song object, which playMusic and the download menu later
                    // read from cell 10.
                    dr["Json"] = Json;
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
            return dt;
        }

        public void UpdateGV(DataTable dt)
        {
            // Runs from the search task, so binding and hiding the loading image go through
            // Invoke.
            this.Invoke(new MethodInvoker(delegate
            {
                dSkinGridList1.DataSource = dt;
                loding.Visible = false;
            }));
        }

        /// <summary>
        /// 下载选中的歌曲
        /// </summary>
        private void 下载歌曲ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // CreateDirectory does nothing when the folder exists and otherwise creates it
                // along with any missing parents.
                Directory.CreateDirectory(DownloadLujing.Text);
                foreach (DSkinGridListRow row in dSkinGridList1.SelectedItems)
                {
                    // Each selected row is handled on its own, and cell 10 holds its song JSON.
                    string Json = row.Cells[10].Value.ToString();
                    string[] url = GetMusicUrl(Json);
                    string SongName = CommonHelper.GetSongResult(Json, "SongName");
                    string ArtistName = CommonHelper.GetSongResult(Json, "ArtistName");
                    // Name pattern: gs_gm gives "Artist - Song", gm_ gives "Song", and otherwise
                    // "Song - Artist". Song A by B with an mp3 link under the default gives "A -
                    // B.mp3".
                    string fileName = gs_gm.Checked ? ArtistName + " - " + SongName : gm_.Checked ? SongName : SongName + " - " + ArtistName;
                    fileName += "." + url[1];
                    // The counter is incremented before use, so the first task has id 1; the id
                    // ties the grid row to the downloader's messages.
                    DownListId += 1;
                    // Values follow the 17 dSkinGridList3 columns in order. A row without a link
                    // is still listed with a failure status but is never queued.
                    dSkinGridList3.Rows.AddRow(new object[] { DownListId, fileName, "", 0, "0%", "", "", "", string.IsNullOrEmpty(url[0]) ? "未获取到有效歌曲链接" : "等待下载", url[0],
                        CommonHelper.GetAnyUrl(CommonHelper.GetSongResult(Json, "LrcUrl")), CommonHelper.GetAnyUrl(CommonHelper.GetSongResult(Json, "PicUrl")),
                        CommonHelper.GetSongResult(Json, "Type"), SongName, ArtistName, CommonHelper.GetSongResult(Json, "AlbumName"), "" });
                    if (!string.IsNullOrEmpty(url[0]))
                    {
                        dlf.AddDown(url[0], DownloadLujing.Text, DownListId, fileName);
                    }
                }
                // StartDown runs once, after all selected songs have been queued.
                dlf.StartDown();
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
        }

        /// <summary>
        /// 下载进度：更新任务行，下载完成后按设置保存歌词与封面
        /// </summary>
        private void SendMsgHander(Gac.DownMsg msg)
        {
            try
            {
                // The downloader calls this from its own threads, so the row update runs through
                // Invoke on the UI thread.
                this.Invoke(new MethodInvoker(delegate
                {
                    foreach (DSkinGridListRow row in dSkinGridList3.Rows)
                    {
                        // Rows are matched by the id passed to AddDown, which is stored in cell 0.
                        if (row.Cells[0].Value.ToString() != msg.Id.ToString())
                        {
                            continue;
                        }
                        // Length in bytes becomes megabytes with two decimals: 5242880 bytes shows
                        // "5.00 MB".
                        row.Cells[2].Value = (msg.Length / 1048576.0).ToString("0.00") + " MB";
                        row.Cells[3].Value = msg.Size;
                        row.Cells[4].Value = msg.Progress.ToString("0") + "%";
                        // Speed is divided by 1024 to give KB/s: 204800 shows "200 KB/s".
                        row.Cells[5].Value = (msg.Speed / 1024).ToString("0") + " KB/s";
                        if (msg.Tag == Gac.DownStatus.Error)
                        {
                            row.Cells[8].Value = "下载失败：" + msg.ErrMessage;
                            CommonHelper.AddLog(msg.ErrMessage);
                        }
                        else if (msg.Tag == Gac.DownStatus.End)
                        {
                            // On End, the lyric and cover are saved next to the song under the
                            // same base name: "A - B.mp3" gets "A - B.lrc" and, for a cover link
                            // ending in .jpg, "A - B.jpg".
                            string path = Path.Combine(DownloadLujing.Text, row.Cells[1].Value.ToString());
                            string lrcUrl = row.Cells[10].Value.ToString();
                            string picUrl = row.Cells[11].Value.ToString();
                            if (DL_Lyric.Checked && !string.IsNullOrEmpty(lrcUrl))
                            {
                                // A failing lyric or cover download throws out of the delegate to
                                // the catch below, so the row keeps its earlier status instead of
                                // 下载完成.
                                new WebClient().DownloadFile(lrcUrl, Path.ChangeExtension(path, "lrc"));
                            }
                            if (DL_Pic.Checked && !string.IsNullOrEmpty(picUrl))
                            {
                                new WebClient().DownloadFile(picUrl, Path.ChangeExtension(path, Path.GetExtension(picUrl)));
                            }
                            row.Cells[8].Value = "下载完成";
                        }
                        else
                        {
                            // Any other msg.Tag value shows 下载中.
                            row.Cells[8].Value = "下载中";
                        }
                    }
                }));
            }
            catch (Exception err)
            {
                CommonHelper.AddLog(err.ToString());
            }
        }
    }
}
