/*
 * Paints a vertical overview of compare results. The panel's height is split evenly among the
 * entries of graphResults, and each entry with a Left, Right or Both status gets a full-width band
 * in the matching compare colour from the global settings. Callers assign the list from outside
 * and then call BuildVisualGraph, which only forces an immediate repaint, so the list must be set
 * before that call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The compare overview beside the log panes: one strip per compared row, coloured by its result.</summary>
    public class GraphPanel : Panel
    {
        /// <summary>
        /// Assigned by the caller; when it is null or empty, OnPaint draws nothing beyond the white
        /// background.
        /// </summary>
        public List<MTailForm.GraphResults> graphResults;

        public GraphPanel()
        {
            // Double buffering keeps the bands from flickering when many of them are painted
            // again.
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        /// <summary>Draws the overview again from graphResults.</summary>
        public void BuildVisualGraph()
        {
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (graphResults == null || graphResults.Count == 0)
            {
                return;
            }
            var settings = Preferences.Instance.mGlobalSettings;
            // Example: a height of 300 with 600 results gives rowHeight 0.5, so row i starts at i
            // * 0.5 pixels.
            double rowHeight = (double)Height / graphResults.Count;
            for (int i = 0; i < graphResults.Count; i++)
            {
                Color color;
                switch (graphResults[i].resultStatus)
                {
                    case MTailForm.ResultStatus.Left:
                        color = settings.mCmpLeftOnlyLeftColor;
                        break;
                    case MTailForm.ResultStatus.Right:
                        color = settings.mCmpRightOnlyRightColor;
                        break;
                    case MTailForm.ResultStatus.Both:
                        color = settings.mCmpLeftChangedColor;
                        break;
                    default:
                        // Any other status skips the row and leaves the background showing in its
                        // place.
                        continue;
                }
                using (var brush = new SolidBrush(color))
                {
                    // Max(1, ...) keeps each band at least one pixel high when results outnumber
                    // pixel rows; in the 0.5 example, neighbouring bands overlap and later rows
                    // paint over earlier ones.
                    e.Graphics.FillRectangle(brush, 0, (float)(i * rowHeight), Width, (float)System.Math.Max(1, rowHeight));
                }
            }
        }
    }
}
