// Stand-in for the skinning library that the forms of MoonDB use; no registry serves it.
// It holds only what the forms set (the skin and the form it belongs to) and paints nothing,
// so the forms look as Windows Forms draws them.
using System.Windows.Forms;

namespace SkinFramework
{
    public enum DefaultSkin
    {
        VIVIDBLUE
    }

    public class SkinningManager
    {
        public DefaultSkin DefaultSkin { get; set; }

        public Form ParentForm { get; set; }
    }
}
