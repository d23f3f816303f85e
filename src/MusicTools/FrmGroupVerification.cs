/*
 * A bare skinned form whose only setup is its caption, 加群验证.
 */
using DSkin.Forms;

namespace MusicTools
{
    /// <summary>
    /// 加群验证窗口（启动时只构造）
    /// </summary>
    public class FrmGroupVerification : DSkinForm
    {
        public FrmGroupVerification()
        {
            this.Text = "加群验证";
        }
    }
}
