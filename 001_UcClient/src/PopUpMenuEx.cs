using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Controls;
using DevExpress.XtraBars.ViewInfo;
using DevExpress.XtraEditors;
using NLog;

namespace UcClient {
    internal class PopUpMenuEx : PopupMenu {
        /// <summary>
        /// Items whose links were cleared on close-up wait here and are disposed when the next
        /// popup opens, so none is disposed while its own menu is still closing. The list is shared
        /// by every instance, and the lock guards it.
        /// </summary>
        private static readonly List<BarItem> m_barItemsToDispose = new List<BarItem>();
        private readonly bool m_cleanUpOnClose;

        public PopUpMenuEx(IContainer container, bool cleanUpOnClose = true) : base(container) {
            m_cleanUpOnClose = cleanUpOnClose;
        }

        public PopUpMenuEx(bool cleanUpOnClose = true) {
            m_cleanUpOnClose = cleanUpOnClose;
        }

        public PopUpMenuEx(BarManager manager, bool cleanUpOnClose = true) : base(manager) {
            m_cleanUpOnClose = cleanUpOnClose;
        }

        protected override void ShowDXDropDownControlCore(Control control, Point pos) {
            base.ShowDXDropDownControlCore(control, pos);
        }

        public DropDownButton DropDownButton { get; set; }

        protected override LocationInfo CalcLocationInfo(Point p) {
            LocationInfo locationInfo = base.CalcLocationInfo(p);

            if (DropDownButton == null)
                return locationInfo;

            // Shifts the popup left by its width minus the button width, so its right edge lines
            // up with the button's right edge. A 200 px popup under an 80 px button moves 120 px
            // left.
            int xOffset = -(SubControl.PopupForm.Width - DropDownButton.Width);

            return new LocationInfo(new Point(locationInfo.Location.X + xOffset, locationInfo.Location.Y));
        }

        protected override void OnPopup() {
            // Items queued by an earlier close-up are disposed here, before this menu builds its
            // links.
            CleanUpGarbage();

            base.OnPopup();
        }

        protected override void OnCloseUp(CustomPopupBarControl prevControl) {
            base.OnCloseUp(prevControl);

            // Menus built with cleanUpOnClose false keep their links and stay alive after closing,
            // so they can be shown again.
            if (!m_cleanUpOnClose)
                return;

            ClearLinksAndCollectGarbage();
        }

        /// <summary>
        /// Queues every item, walking into sub menus, then clears the links and disposes this menu.
        /// Any failure is swallowed, which makes a second call harmless.
        /// </summary>
        public void ClearLinksAndCollectGarbage() {
            try {
                foreach (object link in (ReadOnlyCollectionBase) ItemLinks)
                    ClearLinksAndCollectGarbage(link as BarItemLink);

                ClearLinks();
                // After this call the menu has been disposed and must not be shown again.
                Dispose();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Queues the item and, for a sub menu, all nested items before clearing the sub menu's
        /// links. A null link, or a link with no item, does nothing.
        /// </summary>
        public void ClearLinksAndCollectGarbage(BarItemLink barItemLink) {
            try {
                BarItem barItem = barItemLink?.Item;
                if (barItem == null)
                    return;

                CollectGarbage(barItem);

                // Only sub menus own nested links that need walking.
                if (!(barItem is BarSubItem barSubItem))
                    return;

                foreach (object link in (ReadOnlyCollectionBase) barSubItem.ItemLinks)
                    ClearLinksAndCollectGarbage(link as BarItemLink);

                barSubItem.ClearLinks();
            } catch (Exception) {
            }
        }

        private static void CollectGarbage(BarItem barItem) {
            lock (m_barItemsToDispose) {
                m_barItemsToDispose.Add(barItem);
            }
        }

        private static void CleanUpGarbage() {
            lock (m_barItemsToDispose) {
                try {
                    foreach (BarItem barItem in m_barItemsToDispose) {
                        // Clearing Tag drops the reference to whatever object the item carried.
                        barItem.Tag = null;
                        barItem.Dispose();
                    }
                } catch (Exception) {
                } finally {
                    // The queue is always emptied, even when a dispose throws part way through, so
                    // the remaining items are dropped rather than retried.
                    m_barItemsToDispose.Clear();
                }
            }
        }
    }
}
