/*
 * A Form subclass with one private SkinningManager field and an empty constructor; ContainerForm
 * derives from it.
 */
using System.Windows.Forms;
using SkinFramework;

/*
--主窗体的基底类
*/

public class SkinnedBaseForm : Form
{
    #region 成员变量
    private SkinningManager skinningManager;
    #endregion

    #region 构造函数
    public SkinnedBaseForm()
    {
    }
    #endregion
}
