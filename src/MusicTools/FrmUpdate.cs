/*
 * A bare skinned form that only sets its caption to 软件更新.
 */
using DSkin.Forms;

namespace MusicTools
{
    /// <summary>
    /// 更新窗口（启动时只构造）
    /// </summary>
    public class FrmUpdate : DSkinForm
    {
        public FrmUpdate()
        {
            this.Text = "软件更新";
        }
    }
}
