/*
 * Keeps a single translucent layer that covers a control with a gray fill and, optionally, a
 * centred wait text. ShowOpaqueLayer creates the layer on first use or after it has been disposed,
 * attaches it to the given control and brings it to the front. HideOpaqueLayer only hides the
 * layer, so the next show reuses it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CallaRa.Import
{
    /// <summary>
    /// 处理中的半透明遮罩层：可重复显示，未显示时可隐藏，窗体未创建句柄时也可显示
    /// </summary>
    public class OpaqueCommand
    {
        /// <summary>
        /// 遮罩层
        /// </summary>
        private OpaqueLayer layer;

        /// <summary>
        /// 显示遮罩层
        /// </summary>
        /// <param name="control">被遮罩的控件</param>
        /// <param name="alpha">透明度（0-255）</param>
        /// <param name="showLoadingImage">是否显示处理中提示</param>
        public void ShowOpaqueLayer(Control control, int alpha, bool showLoadingImage)
        {
            // A layer disposed together with its former parent can't be shown again, so a new one
            // replaces it.
            if (layer == null || layer.IsDisposed)
            {
                layer = new OpaqueLayer();
            }
            layer.Alpha = alpha;
            layer.ShowLoadingImage = showLoadingImage;
            // Adding the layer to another control's Controls removes it from its previous parent,
            // so one layer moves between controls.
            if (layer.Parent != control)
            {
                control.Controls.Add(layer);
            }
            // This puts the layer above its siblings so the fill covers them. Invalidate repaints
            // it with the new alpha and text setting even when it was already visible.
            layer.BringToFront();
            layer.Visible = true;
            layer.Invalidate();
        }

        /// <summary>
        /// 隐藏遮罩层
        /// </summary>
        public void HideOpaqueLayer()
        {
            // Does nothing before the first show or after the layer has been disposed.
            if (layer != null && !layer.IsDisposed)
            {
                layer.Visible = false;
            }
        }

        /// <summary>
        /// 铺满父控件的半透明层
        /// </summary>
        private class OpaqueLayer : Control
        {
            public int Alpha { get; set; }

            public bool ShowLoadingImage { get; set; }

            public OpaqueLayer()
            {
                // Color.Transparent as BackColor throws unless SupportsTransparentBackColor is
                // set. The other two styles paint everything in OnPaint, double-buffered, to avoid
                // flicker.
                SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                BackColor = Color.Transparent;
                // Fill docking keeps the layer over the parent's whole client area when the parent
                // resizes.
                Dock = DockStyle.Fill;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                // Alpha goes straight into Color.FromArgb, which throws outside 0..255; for
                // example, 128 gives a half-opaque gray.
                using (var brush = new SolidBrush(Color.FromArgb(Alpha, Color.Gray)))
                {
                    e.Graphics.FillRectangle(brush, ClientRectangle);
                }
                if (ShowLoadingImage)
                {
                    TextRenderer.DrawText(e.Graphics, "正在处理，请稍候...", Font, ClientRectangle, Color.White,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
}
