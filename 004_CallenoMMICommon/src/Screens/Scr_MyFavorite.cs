using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Favourite buttons (MyFavorite.xml): the user picks one of the favourite items and the fenu
    /// position it goes to; the choice is kept in the MMI configuration (Favorite/&lt;fenu&gt;-&lt;pos&gt;)
    /// and the fenu buttons are copied at once.
    /// </summary>
    public class Scr_MyFavorite : ScreenBase
    {
        private OCBrowser OCB_Favor;

        public Scr_MyFavorite()
        {
            ScreenName = "Scr_MyFavorite";
            Text = "Scr_MyFavorite";
            AddAction("DoShowMyFavorite", new DoActionHandler(DoShowMyFavorite));
            AddAction("DoSetFavorite", new DoActionHandler(DoSetFavorite));
        }

        public override void SetChildFocus()
        {
            OCB_Favor.Focus();
        }

        public override void InitComponent()
        {
            if (isLoaded)
                return;
            OCB_Favor = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_Favor);
            OCB_Favor.HStretch = ReLayout.HStretch;
            OCB_Favor.VStretch = ReLayout.VStretch;
            OCB_Favor.Location = new Point(0, 0);
            OCB_Favor.Size = new Size(Width, Height);
            On_Load(this, null);
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_Favor.LoadPage(Paths.Res.RePath(@"\Common\AppData\MyFavorite.xml"), true);
            string items = "<ListItems>";
            foreach (FavorInfo.ItemInfo item in FavorInfo.GetFavorItemList())
                items += string.Format("<Item><ItemCaption>{0}</ItemCaption><ItemValue>{1}</ItemValue></Item>", item.title, item.btnName);
            OCB_Favor.ComponentProperty["Lst_Favor.ListItems"] = items + "</ListItems>";
        }

        private void DoShowMyFavorite(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            RaiseChangeFenu(this, new HintEventArgs("MyFavorite"));
        }

        private void DoSetFavorite(object sender, EventArgs e)
        {
            string szBtn = OCB_Favor.ComponentProperty["Lst_Favor.Value"];
            string szFenu = OCB_Favor.ComponentProperty["Inp_Fenu.Value"];
            string szPos = OCB_Favor.ComponentProperty["Inp_Pos.Value"];
            if (string.IsNullOrEmpty(szFenu) || !Utility.isPositiveInt(szPos))
                return;
            MMIConfig.ModifyNodeInfo("Favorite/" + szFenu + "-" + szPos, szBtn);
            FavorInfo.ChangeFavorBtn();
        }
    }
}
