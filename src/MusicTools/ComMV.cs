/*
 * A grid cell that shows a blue "MV" link with a hand cursor when its value is non-empty. A click
 * opens that value in the browser, made absolute by GetAnyUrl first.
 */
using DSkin.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicTools
{
    /// <summary>
    /// MV 单元格：歌曲有 MV 时显示“MV”，点击打开
    /// </summary>
    public class ComMV : DSkinGridListCell
    {
        public ComMV()
        {
            this.ForeColor = Color.Blue;
            this.Cursor = Cursors.Hand;
            this.Click += new EventHandler(ComMV_Click);
        }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                this.Text = string.IsNullOrEmpty(Convert.ToString(value)) ? "" : "MV";
            }
        }

        private void ComMV_Click(object sender, EventArgs e)
        {
            // Text is the test for having an MV, so clicks on empty cells do nothing.
            if (this.Text == "MV")
            {
                CommonHelper.BrowserStartUrl(CommonHelper.GetAnyUrl(this.Value.ToString()));
            }
        }
    }
}
