/*
 * A dialog that takes a playlist, album or track URL plus a name and adds them as a row in the
 * owner form's grid. On save it reads the name, takes the type from the checked radio button, and
 * calls GetListSource to get a short site code and an id from the URL. A row is added only when
 * the name is non-empty and both the code and the id are non-empty; the code is then swapped for a
 * display name. The row goes into the owner's dSkinGridList2, followed by Update, setPlayList and
 * closing the dialog.
 */
using DSkin.Controls;
using DSkin.DirectUI;
using DSkin.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MusicTools
{
	public class FrmCreateSongList : DSkinForm
	{
		/// <summary>
		/// Keeps the owner form so the save handler can add rows to its grid.
		/// </summary>
		public FrmCreateSongList(SyriNor.Form1 form1)
		{
			this.InitializeComponent();
			this.f1 = form1;
		}

		private void FrmCreateSongList_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Returns the text of the first checked radio button, checked in order 1, 2, 3. If none is
		/// checked it falls back to the first type's label.
		/// </summary>
		private string GetListType()
		{
			string result = "歌单";
			if (this.listType1.Checked)
			{
				result = "歌单";
			}
			else if (this.listType2.Checked)
			{
				result = "专辑";
			}
			else if (this.listType3.Checked)
			{
				result = "单曲";
			}
			return result;
		}

		private void dSkinButton1_Click(object sender, EventArgs e)
		{
			try
			{
				// The new row's number is one past the current count: a grid with 3 rows gives 4.
				int index = this.f1.dSkinGridList2.RowCount + 1;
				string url = this.dSkinTextBox1.Text.Trim();
				string listName = this.dSkinTextBox4.Text.Trim();
				string listType = this.GetListType();
				// Both lines parse the same URL separately. If GetListSource returns null,
				// indexing it throws, and the catch below logs the error and shows it.
				string source = this.GetListSource(url)[0];
				string listId = this.GetListSource(url)[1];
				if (string.IsNullOrEmpty(listName))
				{
					MessageBox.Show("请填写歌单名称！", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(listId))
				{
					if (source != null)
					{
						// Maps known site codes to display names. Any other code, such as "sn", is
						// stored unchanged.
						if (!(source == "qq"))
						{
							if (!(source == "wy"))
							{
								if (!(source == "kg"))
								{
									if (!(source == "kw"))
									{
										if (!(source == "xm"))
										{
											if (!(source == "bd"))
											{
												if (source == "mg")
												{
													source = "咪咕音乐";
												}
											}
											else
											{
												source = "百度音乐";
											}
										}
										else
										{
											source = "虾米音乐";
										}
									}
									else
									{
										source = "酷我音乐";
									}
								}
								else
								{
									source = "酷狗音乐";
								}
							}
							else
							{
								source = "网易音乐";
							}
						}
						else
						{
							source = "腾讯音乐";
						}
					}
					// Cell order is number, type, name, site, URL.
					this.f1.dSkinGridList2.Rows.AddRow(new object[]
					{
						index,
						listType,
						listName,
						source,
						url
					});
					this.f1.dSkinGridList2.Update();
					this.f1.setPlayList();
					// The dialog closes only on success. Validation failures leave it open so the
					// user can correct the input.
					base.Close();
				}
				else
				{
					MessageBox.Show("不支持此URL，请填写正确的URL链接！", "URL错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (Exception ex)
			{
				CommonHelper.AddLog(ex.ToString());
				MessageBox.Show(ex.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		public string[] GetListSource(string key)
		{
			string[] result;
			try
			{
				string source = "";
				string listType = "";
				string listId = "";
				if (key.Contains("music.163.com"))
				{
					source = "wy";
					Match match = Regex.Match(key, "/(\\w+)\\?id=(\\d+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
					// When both patterns match, this later one overrides the earlier result.
					match = Regex.Match(key, "com/(\\w+)/(\\w+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
				}
				else if (key.Contains("xiami.com"))
				{
					source = "xm";
					Match match = Regex.Match(key, "xiami.com/(\\w+)/(\\w+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
				}
				else if (key.Contains("y.qq.com"))
				{
					source = "qq";
					Match match = Regex.Match(key, "yqq/(\\w+)/(\\w+)\\.htm");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
					// A match here replaces anything found by the ".htm" pattern above.
					match = Regex.Match(key, "(\\w+)\\/index[\\s\\S]*?&id=(\\d+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
				}
				else if (key.Contains("taihe.com") || key.Contains("baidu.com"))
				{
					source = "bd";
					Match match = Regex.Match(key, "com/(\\w+)/(\\w+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
				}
				else if (key.Contains("kugou.com"))
				{
					source = "kg";
					Match match = Regex.Match(key, "/(\\w+)/single/(\\w+)\\.htm");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
				}
				else if (key.Contains("kuwo.cn"))
				{
					source = "kw";
					Match match = Regex.Match(key, "cn/(\\w+)/(\\d+)");
					if (match.Success)
					{
						listType = match.Groups[1].Value;
						listId = match.Groups[2].Value;
					}
					// URLs containing "cinfo" take the digits after "cinfo_"; the id is empty if
					// none follow. The mobile-host check below can override this again.
					if (key.Contains("cinfo"))
					{
						listType = "playlist";
						listId = Regex.Match(key, "(?<=cinfo_)\\d+").Value;
					}
					if (key.Contains("m.kuwo.cn"))
					{
						match = Regex.Match(key, "newh5/(\\w+)/[\\s\\S]+?id=(\\d+)");
						if (match.Success)
						{
							listType = match.Groups[1].Value;
							listId = match.Groups[2].Value;
						}
					}
				}
				else if (key.Contains("hi-resmusic"))
				{
					source = "sn";
					Match match = Regex.Match(key, "album.html[\\s\\S]*?\\?id=(\\d+)");
					if (match.Success)
					{
						listType = "album";
						listId = match.Groups[1].Value;
					}
				}
				result = new string[]
				{
					source,
					listId
				};
			}
			catch (Exception ex)
			{
				CommonHelper.AddLog(ex.ToString());
				result = null;
			}
			return result;
		}

		private void dSkinButton2_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Disposes the designer-created components before the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the controls. The first type button starts checked, the save button is wired to
		/// dSkinButton1_Click and the cancel button is wired to dSkinButton2_Click.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FrmCreateSongList));
			this.duiLabel1 = new DuiLabel();
			this.dSkinPanel2 = new DSkinPanel();
			this.dSkinTextBox1 = new DSkinTextBox();
			this.dSkinLabel1 = new DSkinLabel();
			this.dSkinButton1 = new DSkinButton();
			this.dSkinButton2 = new DSkinButton();
			this.dSkinLabel3 = new DSkinLabel();
			this.dSkinLabel4 = new DSkinLabel();
			this.dSkinTextBox4 = new DSkinTextBox();
			this.dSkinPanel4 = new DSkinPanel();
			this.listType1 = new DSkinRadioButton();
			this.listType2 = new DSkinRadioButton();
			this.listType3 = new DSkinRadioButton();
			this.dSkinPanel2.SuspendLayout();
			this.dSkinPanel4.SuspendLayout();
			base.SuspendLayout();
			this.duiLabel1.BackColor = Color.FromArgb(240, 240, 240);
			this.duiLabel1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.duiLabel1.ForeColor = Color.FromArgb(240, 240, 240);
			this.duiLabel1.Location = new Point(0, 40);
			this.duiLabel1.Name = "duiLabel1";
			this.duiLabel1.Size = new Size(500, 1);
			this.dSkinPanel2.BackColor = Color.White;
			this.dSkinPanel2.Controls.Add(this.dSkinTextBox1);
			this.dSkinPanel2.DuiBackgroundRender.BorderColor = Color.LightGray;
			this.dSkinPanel2.DuiBackgroundRender.RenderBorders = true;
			this.dSkinPanel2.Location = new Point(94, 149);
			this.dSkinPanel2.Name = "dSkinPanel2";
			this.dSkinPanel2.RightBottom = (Image)componentResourceManager.GetObject("dSkinPanel2.RightBottom");
			this.dSkinPanel2.Size = new Size(230, 30);
			this.dSkinPanel2.TabIndex = 2;
			this.dSkinPanel2.Text = "dSkinPanel1";
			this.dSkinTextBox1.BackColor = Color.White;
			this.dSkinTextBox1.BitmapCache = false;
			this.dSkinTextBox1.BorderStyle = BorderStyle.None;
			this.dSkinTextBox1.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinTextBox1.Location = new Point(11, 7);
			this.dSkinTextBox1.Name = "dSkinTextBox1";
			this.dSkinTextBox1.Size = new Size(212, 16);
			this.dSkinTextBox1.TabIndex = 4;
			this.dSkinTextBox1.TransparencyKey = Color.Empty;
			this.dSkinTextBox1.WaterFont = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinTextBox1.WaterText = "请填写歌单/专辑/单曲URL";
			this.dSkinTextBox1.WaterTextOffset = new Point(0, 0);
			this.dSkinLabel1.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinLabel1.Location = new Point(23, 155);
			this.dSkinLabel1.Name = "dSkinLabel1";
			this.dSkinLabel1.Size = new Size(65, 18);
			this.dSkinLabel1.TabIndex = 3;
			this.dSkinLabel1.Text = "歌单URL：";
			this.dSkinButton1.AdaptImage = true;
			this.dSkinButton1.BaseColor = Color.White;
			this.dSkinButton1.ButtonBorderColor = Color.Silver;
			this.dSkinButton1.ButtonBorderWidth = 1;
			this.dSkinButton1.Cursor = Cursors.Hand;
			this.dSkinButton1.DialogResult = DialogResult.None;
			this.dSkinButton1.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinButton1.ForeColor = Color.Black;
			this.dSkinButton1.HoverColor = Color.WhiteSmoke;
			this.dSkinButton1.HoverImage = null;
			this.dSkinButton1.IsPureColor = true;
			this.dSkinButton1.Location = new Point(94, 200);
			this.dSkinButton1.Name = "dSkinButton1";
			this.dSkinButton1.NormalImage = null;
			this.dSkinButton1.PressColor = Color.Empty;
			this.dSkinButton1.PressedImage = null;
			this.dSkinButton1.Radius = 3;
			this.dSkinButton1.ShowButtonBorder = true;
			this.dSkinButton1.Size = new Size(90, 30);
			this.dSkinButton1.TabIndex = 5;
			this.dSkinButton1.Text = "保 存";
			this.dSkinButton1.TextAlign = ContentAlignment.MiddleCenter;
			this.dSkinButton1.TextPadding = 0;
			this.dSkinButton1.Click += new EventHandler(this.dSkinButton1_Click);
			this.dSkinButton2.AdaptImage = true;
			this.dSkinButton2.BaseColor = Color.White;
			this.dSkinButton2.ButtonBorderColor = Color.Silver;
			this.dSkinButton2.ButtonBorderWidth = 1;
			this.dSkinButton2.Cursor = Cursors.Hand;
			this.dSkinButton2.DialogResult = DialogResult.None;
			this.dSkinButton2.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinButton2.ForeColor = Color.Black;
			this.dSkinButton2.HoverColor = Color.WhiteSmoke;
			this.dSkinButton2.HoverImage = null;
			this.dSkinButton2.IsPureColor = true;
			this.dSkinButton2.Location = new Point(234, 200);
			this.dSkinButton2.Name = "dSkinButton2";
			this.dSkinButton2.NormalImage = null;
			this.dSkinButton2.PressColor = Color.Empty;
			this.dSkinButton2.PressedImage = null;
			this.dSkinButton2.Radius = 3;
			this.dSkinButton2.ShowButtonBorder = true;
			this.dSkinButton2.Size = new Size(90, 30);
			this.dSkinButton2.TabIndex = 6;
			this.dSkinButton2.Text = "取 消";
			this.dSkinButton2.TextAlign = ContentAlignment.MiddleCenter;
			this.dSkinButton2.TextPadding = 0;
			this.dSkinButton2.Click += new EventHandler(this.dSkinButton2_Click);
			this.dSkinLabel3.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinLabel3.Location = new Point(22, 69);
			this.dSkinLabel3.Name = "dSkinLabel3";
			this.dSkinLabel3.Size = new Size(66, 18);
			this.dSkinLabel3.TabIndex = 9;
			this.dSkinLabel3.Text = "歌单类型：";
			this.dSkinLabel4.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinLabel4.Location = new Point(22, 109);
			this.dSkinLabel4.Name = "dSkinLabel4";
			this.dSkinLabel4.Size = new Size(66, 18);
			this.dSkinLabel4.TabIndex = 11;
			this.dSkinLabel4.Text = "歌单名称：";
			this.dSkinTextBox4.BackColor = Color.White;
			this.dSkinTextBox4.BitmapCache = false;
			this.dSkinTextBox4.BorderStyle = BorderStyle.None;
			this.dSkinTextBox4.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinTextBox4.Location = new Point(11, 7);
			this.dSkinTextBox4.Name = "dSkinTextBox4";
			this.dSkinTextBox4.Size = new Size(212, 16);
			this.dSkinTextBox4.TabIndex = 3;
			this.dSkinTextBox4.TransparencyKey = Color.Empty;
			this.dSkinTextBox4.WaterFont = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.dSkinTextBox4.WaterText = "请填写歌单名称";
			this.dSkinTextBox4.WaterTextOffset = new Point(0, 0);
			this.dSkinPanel4.BackColor = Color.White;
			this.dSkinPanel4.Controls.Add(this.dSkinTextBox4);
			this.dSkinPanel4.DuiBackgroundRender.BorderColor = Color.LightGray;
			this.dSkinPanel4.DuiBackgroundRender.RenderBorders = true;
			this.dSkinPanel4.Location = new Point(94, 103);
			this.dSkinPanel4.Name = "dSkinPanel4";
			this.dSkinPanel4.RightBottom = (Image)componentResourceManager.GetObject("dSkinPanel4.RightBottom");
			this.dSkinPanel4.Size = new Size(230, 30);
			this.dSkinPanel4.TabIndex = 1;
			this.dSkinPanel4.Text = "dSkinPanel1";
			this.listType1.CheckAlign = ContentAlignment.MiddleLeft;
			this.listType1.Checked = true;
			this.listType1.CheckFlagColor = Color.FromArgb(251, 55, 66);
			this.listType1.CheckFlagColorDisabled = Color.Gray;
			this.listType1.CheckRectBackColorDisabled = Color.Silver;
			this.listType1.CheckRectBackColorHighLight = Color.White;
			this.listType1.CheckRectBackColorNormal = Color.White;
			this.listType1.CheckRectBackColorPressed = Color.White;
			this.listType1.CheckRectColor = Color.FromArgb(251, 55, 66);
			this.listType1.CheckRectColorDisabled = Color.Gray;
			this.listType1.CheckRectWidth = 14;
			this.listType1.CheckState = CheckState.Checked;
			this.listType1.Font = new Font("微软雅黑", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.listType1.InnerPaddingWidth = 2;
			this.listType1.InnerRectInflate = 4;
			this.listType1.Location = new Point(94, 65);
			this.listType1.Name = "listType1";
			this.listType1.Size = new Size(53, 22);
			this.listType1.SpaceBetweenCheckMarkAndText = 3;
			this.listType1.TabIndex = 22;
			this.listType1.Text = "歌单";
			this.listType1.TextColorDisabled = Color.Gray;
			this.listType1.TextRenderingHint = TextRenderingHint.SystemDefault;
			this.listType2.CheckAlign = ContentAlignment.MiddleLeft;
			this.listType2.Checked = false;
			this.listType2.CheckFlagColor = Color.FromArgb(251, 55, 66);
			this.listType2.CheckFlagColorDisabled = Color.Gray;
			this.listType2.CheckRectBackColorDisabled = Color.Silver;
			this.listType2.CheckRectBackColorHighLight = Color.White;
			this.listType2.CheckRectBackColorNormal = Color.White;
			this.listType2.CheckRectBackColorPressed = Color.White;
			this.listType2.CheckRectColor = Color.FromArgb(251, 55, 66);
			this.listType2.CheckRectColorDisabled = Color.Gray;
			this.listType2.CheckRectWidth = 14;
			this.listType2.CheckState = CheckState.Unchecked;
			this.listType2.Font = new Font("微软雅黑", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.listType2.InnerPaddingWidth = 2;
			this.listType2.InnerRectInflate = 4;
			this.listType2.Location = new Point(182, 65);
			this.listType2.Name = "listType2";
			this.listType2.Size = new Size(53, 22);
			this.listType2.SpaceBetweenCheckMarkAndText = 3;
			this.listType2.TabIndex = 23;
			this.listType2.Text = "专辑";
			this.listType2.TextColorDisabled = Color.Gray;
			this.listType2.TextRenderingHint = TextRenderingHint.SystemDefault;
			this.listType3.CheckAlign = ContentAlignment.MiddleLeft;
			this.listType3.Checked = false;
			this.listType3.CheckFlagColor = Color.FromArgb(251, 55, 66);
			this.listType3.CheckFlagColorDisabled = Color.Gray;
			this.listType3.CheckRectBackColorDisabled = Color.Silver;
			this.listType3.CheckRectBackColorHighLight = Color.White;
			this.listType3.CheckRectBackColorNormal = Color.White;
			this.listType3.CheckRectBackColorPressed = Color.White;
			this.listType3.CheckRectColor = Color.FromArgb(251, 55, 66);
			this.listType3.CheckRectColorDisabled = Color.Gray;
			this.listType3.CheckRectWidth = 14;
			this.listType3.CheckState = CheckState.Unchecked;
			this.listType3.Font = new Font("微软雅黑", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.listType3.InnerPaddingWidth = 2;
			this.listType3.InnerRectInflate = 4;
			this.listType3.Location = new Point(270, 65);
			this.listType3.Name = "listType3";
			this.listType3.Size = new Size(53, 22);
			this.listType3.SpaceBetweenCheckMarkAndText = 3;
			this.listType3.TabIndex = 24;
			this.listType3.Text = "单曲";
			this.listType3.TextColorDisabled = Color.Gray;
			this.listType3.TextRenderingHint = TextRenderingHint.SystemDefault;
			base.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(250, 250, 250);
			base.BorderColor = Color.Empty;
			base.CanResize = false;
			base.CaptionFont = new Font("微软雅黑", 12f);
			base.CaptionHeight = 40;
			base.CaptionOffset = new Point(5, 5);
			base.ClientSize = new Size(350, 250);
			base.CloseBox.HoverBackColor = Color.Empty;
			base.CloseBox.HoverColor = Color.Black;
			base.CloseBox.NormalColor = Color.FromArgb(64, 64, 64);
			base.CloseBox.PressBackColor = Color.Empty;
			base.CloseBox.PressColor = Color.Black;
			base.CloseBox.Size = new Size(40, 40);
			base.CloseBox.ToolTip = "关闭";
			base.Controls.Add(this.listType3);
			base.Controls.Add(this.listType2);
			base.Controls.Add(this.listType1);
			base.Controls.Add(this.dSkinPanel4);
			base.Controls.Add(this.dSkinLabel4);
			base.Controls.Add(this.dSkinLabel3);
			base.Controls.Add(this.dSkinButton2);
			base.Controls.Add(this.dSkinButton1);
			base.Controls.Add(this.dSkinPanel2);
			base.Controls.Add(this.dSkinLabel1);
			base.DoubleClickMaximized = false;
			base.DragChangeBackImage = false;
			base.DrawIcon = false;
			this.DUIControls.Add(this.duiLabel1);
			base.EnableAnimation = false;
			this.Font = new Font("微软雅黑", 9.75f);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.HaloColor = Color.Black;
			base.HaloSize = 1;
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.InnerBorderColor = Color.Empty;
			base.IsLayeredWindowForm = false;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FrmCreateSongList";
			base.ShadowColor = Color.DarkGray;
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.ShowShadow = true;
			this.Text = "导入歌单";
			base.Load += new EventHandler(this.FrmCreateSongList_Load);
			this.dSkinPanel2.ResumeLayout(false);
			this.dSkinPanel2.PerformLayout();
			this.dSkinPanel4.ResumeLayout(false);
			this.dSkinPanel4.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// The owner form whose grid receives the new row.
		/// </summary>
		private SyriNor.Form1 f1;

		private DuiLabel duiLabel1;

		private DSkinPanel dSkinPanel2;

		private DSkinTextBox dSkinTextBox1;

		private DSkinLabel dSkinLabel1;

		private DSkinButton dSkinButton1;

		private DSkinButton dSkinButton2;

		private DSkinLabel dSkinLabel3;

		private DSkinLabel dSkinLabel4;

		private DSkinTextBox dSkinTextBox4;

		private DSkinPanel dSkinPanel4;

		private DSkinRadioButton listType1;

		private DSkinRadioButton listType2;

		private DSkinRadioButton listType3;

		private IContainer components = null;
	}
}
