/*
 * Describes one panel button: its QabWindowsButtons id, resource ids for the panel name and
 * caption, an image name, a click handler and whether it shows a counter. The constructor sets
 * only these from its arguments. The button, counter and label control references stay null, and
 * Location keeps its default, until other code assigns them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
    internal class QabPanelButtonInfo
    {
        internal QabWindowsButtons ButtonId;
        internal string CaptionId;
        internal string PanelNameId;
        internal string ImageName;
        internal EventHandler ClickEventHandler;
        internal bool HasCounter;
        internal PictBoxButton PictBoxButtonControl;
        internal PictBoxButton PictBoxCounter;
        internal DevExpress.XtraEditors.LabelControl LabelControl;
        internal Point Location;

        internal QabPanelButtonInfo(QabWindowsButtons buttonId, string panelNameId, string captionId, string imageName, EventHandler clickEventHandler, bool hasCounter)
        {
            ButtonId = buttonId;
            CaptionId = captionId;
            PanelNameId = panelNameId;
            ImageName = imageName;
            ClickEventHandler = clickEventHandler;
            HasCounter = hasCounter;

            PictBoxButtonControl = null;
            PictBoxCounter = null;
            LabelControl = null;
        }
    }
}
