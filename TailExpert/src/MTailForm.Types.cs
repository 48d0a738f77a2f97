using System.Drawing;

namespace TailExpert
{
    public partial class MTailForm
    {
        /// <summary>Display state of one row, kept in its ListViewItem.Tag.</summary>
        public class ItemProperties
        {
            public int mLineNr;
            public string mLineNrStr = string.Empty;
            /// <summary>The line's key in the tab's history, with a merged source's letter.</summary>
            public string mKey = string.Empty;
            public int mLineLength;
            public bool bVisible = true;
            public bool bGroup;
            public bool bHighLight;
            public bool bNotify;
            public Color bgGroupColor;
            public Color fgGroupColor;
            public Color bgNotifyColor;
            public Color fgNotifyColor;
            public Color bgHighLightColor;
            public Color fgHighLightColor;
            public Color tabColor;
            public int mBookMarkImageIndex;
            public int mCalloutImageIndex;
        }

        public enum ResultStatus { None, Left, Right, Both }

        /// <summary>The compare result of one row.</summary>
        public class GraphResults
        {
            public ResultStatus resultStatus = ResultStatus.None;
        }
    }
}
