using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The split container of the left and right log panes; its splitter shows whether the panes are linked or synced.</summary>
    public class ExtendedSplitContainer : SplitContainer
    {
        /// <summary>Line offset between the linked panes.</summary>
        public int Offset { get; set; }
        public bool PanelsSynced { get; set; }
        public bool PanelsLinked { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!PanelsLinked && !PanelsSynced)
            {
                return;
            }
            var r = SplitterRectangle;
            using (var brush = new SolidBrush(PanelsSynced ? Color.SteelBlue : Color.SeaGreen))
            {
                e.Graphics.FillRectangle(brush, r);
            }
        }
    }
}
