/*
 * Plain value holders for adjustment results: a Channel pairs a title with a list of points, and a
 * ResultData groups channels with a list of parameter strings.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Calleno.MMICommon.AdjustEnum
{
    public struct Channel
    {
		public string szTitle;
        public List<Point> tPointList;
        public Channel(string title)
        {
            szTitle = title;
            tPointList = new List<Point>();
        }
	}

	public struct ResultData {
		public List<Channel> tChannelList;
		public List<string> szParamList;
		public ResultData(List<Channel> tNewList) {
			tChannelList = tNewList;
			szParamList = new List<string>();
		}
	}
}
