/*
 * Provides WinForms helpers. ListViewHighlight tints the row under the mouse pointer and restores
 * the row tinted before it, keeping that row in the ListView's Tag between calls; it is therefore
 * meant to be called from a mouse-move handler, and the Tag must hold nothing else.
 * CreateSettingButton adds an image box with a caption near the form's top-right corner and
 * returns the image box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Dornelor
{
    /// <summary>
    /// winform UI 绘制助手
    /// </summary>
    public class WinformUIHelper
    {
        #region ListView下划线 
        /// <summary>
        /// ListView滚动
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="e"></param>
        public static void ListViewHighlight(ListView listView, MouseEventArgs e)
        {
            ListViewItem selectedItem = null;//选中的ListViewItem

            // 得到存储在listview.Tag中的选中的item
            if (listView.Tag != null)
            {
                // Tag is cast directly, so any object other than a ListViewItem in Tag makes this
                // cast throw.
                selectedItem = (ListViewItem)listView.Tag;
            }
            //根据鼠标当前位置获取到ListViewItem

            ListViewItem newItem = listView.GetItemAt(e.X, e.Y);
            if (newItem != null)
            {
                //如果鼠标所在位置更改，则原来的背景色恢复为ListView的背景色
                if (selectedItem != null && !selectedItem.Equals(newItem))
                {
                    // Before the new row is tinted, every sub-item of the previously hovered row
                    // gets back the ListView's own background.
                    foreach (ListViewItem.ListViewSubItem item in selectedItem.SubItems)
                    {
                        item.BackColor = listView.BackColor;
                    }
                }

                //鼠标当前经过的item突出显示
                foreach (ListViewItem.ListViewSubItem item in newItem.SubItems)
                {
                    // The highlight colour is a fixed light blue, given as an HTML hex value.
                    item.BackColor = ColorTranslator.FromHtml("#E5F3FF");
                }
                //保存当前经过的item
                listView.Tag = newItem;
            }
            else
            {
                //鼠标不经过任何item时，让前一个item的背景设置为ListView的背景色
                if (selectedItem != null)
                {
                    // When the pointer is over no item, the old row is restored but Tag still
                    // holds it, so later calls just restore it again.
                    foreach (ListViewItem.ListViewSubItem item in selectedItem.SubItems)
                    {
                        item.BackColor = listView.BackColor;
                    }
                }
            }
        }
        #endregion


        #region 倒角的设置按钮
        /// <summary>
        /// 倒角的设置按钮
        /// </summary>
        /// <param name="mainFrm"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public static PictureBox CreateSettingButton(Form mainFrm,object img)
        {

            PictureBox Button1 = new PictureBox();
            if (img != null) {
                // A non-null img that is not an Image throws InvalidCastException.
                Button1.Image = (Image)img;
            }
            System.Windows.Forms.Label lbl = new Label();

            // Positions come from the form's width at the time of the call, 100 pixels in from the
            // right edge. The label sits 2 pixels further left and 24 pixels down, under the
            // image. Both controls keep the default top-left anchor, so they do not move when the
            // form is resized later.
            Button1.Location = new Point(mainFrm.Width - 100, 0);
            Button1.SizeMode = PictureBoxSizeMode.AutoSize;

            mainFrm.Controls.Add(Button1);
            // BringToFront places the control above the controls that are already on the form.
            Button1.BringToFront();

            lbl.AutoSize = true;
            lbl.Name = "label1";
            // Because AutoSize is on, the label's size is worked out again from its text.
            lbl.Size = new System.Drawing.Size(29, 12);
            lbl.Text = "设置";

            lbl.Location = new Point(mainFrm.Width - 102, 24);
            mainFrm.Controls.Add(lbl);
            lbl.BringToFront();

            // Only the image box is returned, so the caller can attach a click handler to it; the
            // label can only be reached through the form's Controls.
            return Button1;
        }
        #endregion
    }
}
