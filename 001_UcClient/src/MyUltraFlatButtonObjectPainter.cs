using DevExpress.Utils.Drawing;

namespace UcClient
{
    /// <summary>
    /// The button painter of the custom flat look and feel (MyUltraFlatLookAndFeelPainters); it
    /// paints as the flat look and feel does.
    /// </summary>
    class MyUltraFlatButtonObjectPainter : ObjectPainter
    {
    }
}
