/*
 * Customizes DevExpress painting with an UltraFlat painter set that swaps in a custom button
 * painter, and a skinned dock painter that recolors tab text from the application's skin formats
 * before the stock drawing runs.
 */
using System;
using System.Drawing.Drawing2D;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;
using DevExpress;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Paint;
using DevExpress.LookAndFeel.Drawing;
using UccAPI;
using DevExpress.XtraBars.Docking.Paint;
using DevExpress.XtraBars.Styles;

namespace UcClient
{
    #region UltraFlat
    class MyUltraFlatLookAndFeelPainters : DevExpress.LookAndFeel.UltraFlatLookAndFeelPainters
    {
        public MyUltraFlatLookAndFeelPainters(UserLookAndFeel owner)
            : base(owner)
        {

        }
        /// <summary>
        /// Overriding this factory makes the look-and-feel use the custom button painter instead of
        /// the stock one.
        /// </summary>
        protected override ObjectPainter CreateButtonPainter()
        {
            return new MyUltraFlatButtonObjectPainter();
        }
        
    }

    #endregion

    
    #region DevExpress Skin
    public class MySkinElementPainter : DockElementsSkinPainter
    {
        public MySkinElementPainter(SkinBarManagerPaintStyle paintStyle)
            : base(paintStyle)
        {
        }

 
        protected override void DrawActiveTab(DrawTabArgs tabArgs)
        {
            try
            {
                // The color is copied onto the args before the base call so the base drawing uses
                // it.
                UccSkinFormat tabHeaderFormat = UccSkinManager.GetFormat("Common", "TabHeaderSelected");

                tabArgs.Appearance.ForeColor = tabHeaderFormat.ForeColor;
                base.DrawActiveTab(tabArgs);
            }
            catch (Exception)
            {

            }
        }
        public override void DrawTabPanel(DrawTabPanelArgs args)
        {
            try
            {
                // Any exception here, including a failed format lookup, skips the base call, so
                // the panel is not drawn.
                UccSkinFormat tabHeaderFormat = UccSkinManager.GetFormat("Common", "TabHeader");

                args.Appearance.ForeColor = tabHeaderFormat.ForeColor;
                base.DrawTabPanel(args);
            }
            catch (Exception)
            {

            }
        }

    

        

    }
    #endregion

}
