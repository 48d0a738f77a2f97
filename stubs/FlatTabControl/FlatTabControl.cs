// Stand-in for the FlatTabControl control (not served by any package registry): a TabControl
// that paints its own flat tab headers, since its subclass turns on UserPaint and Mono then
// paints none, and that makes each tab wide enough for the close box and the marks.
using System.Drawing;
using System.Windows.Forms;

namespace FlatTabControl
{
    public class FlatTabControl : TabControl
    {
        public FlatTabControl()
        {
            Padding = new Point(22, 4);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            if (TabCount > 0)
            {
                var page = SelectedIndex >= 0 ? GetTabRect(SelectedIndex) : Rectangle.Empty;
                g.DrawRectangle(SystemPens.ControlDark, 0, page.Bottom, Width - 1, Height - page.Bottom - 1);
            }
            for (int i = 0; i < TabCount; i++)
            {
                Rectangle r = GetTabRect(i);
                if (!r.IntersectsWith(e.ClipRectangle))
                {
                    continue;
                }
                TabPage tab = TabPages[i];
                bool selected = i == SelectedIndex;
                Color back = tab.BackColor == SystemColors.Control || tab.BackColor == Color.Transparent ? SystemColors.Control : tab.BackColor;
                using (var brush = new SolidBrush(selected ? SystemColors.Window : back))
                {
                    g.FillRectangle(brush, r);
                }
                g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - (selected ? 0 : 1));
                var textRect = new Rectangle(r.X + 18, r.Y, r.Width - 34, r.Height);
                TextRenderer.DrawText(g, tab.Text, tab.Font ?? Font, textRect, tab.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (selected)
                {
                    int x = r.Right - 14, y = r.Top + 6;
                    g.DrawLine(SystemPens.ControlDarkDark, x, y, x + 7, y + 7);
                    g.DrawLine(SystemPens.ControlDarkDark, x + 7, y, x, y + 7);
                }
            }
        }
    }
}
