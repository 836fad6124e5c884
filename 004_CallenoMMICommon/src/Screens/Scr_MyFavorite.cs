using System;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Favourite buttons (MyFavorite.xml): the user picks one of the favourite items (Favorite.xml) and
    /// one of the favourite slots of the MMI configuration (Favorite/&lt;fenu&gt;-&lt;pos&gt;); the choice is
    /// kept in the customer configuration and the fenu buttons are copied at once. FrmBackgnd creates it only on the
    /// new MMI with the 8-key bar; the fenus ship its key hidden, and the screen shows it.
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
            CustomApi.Fbr_FunctionKey.Button["MyFavorite"].Visible = true;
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
            UpdatePage();
        }

        // Fills the lists without loading the page again, so the list that has the focus keeps it.
        private void UpdatePage()
        {
            string items = "<ListItems>";
            foreach (FavorInfo.ItemInfo item in FavorInfo.GetFavorItemList())
                items += Item(item.title, item.btnName);
            OCB_Favor.ComponentProperty["Lst_Favor.ListItems"] = items + "</ListItems>";
            items = "<ListItems>";
            foreach (FavorInfo.BtnInfo slot in MMIConfig.FavorSetting)
                items += Item(slot.fenu + "-" + slot.nPos + " " + slot.val, slot.fenu + "-" + slot.nPos);
            OCB_Favor.ComponentProperty["Lst_Slot.ListItems"] = items + "</ListItems>";
        }

        static string Item(string caption, string value)
        {
            return "<Item><ItemCaption>" + System.Security.SecurityElement.Escape(caption) + "</ItemCaption><ItemValue>" + System.Security.SecurityElement.Escape(value) + "</ItemValue></Item>";
        }

        private void DoShowMyFavorite(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            RaiseChangeFenu(this, new HintEventArgs("MyFavorite"));
        }

        private void DoSetFavorite(object sender, EventArgs e)
        {
            string szSlot = OCB_Favor.ComponentProperty["Lst_Slot.Value"];
            if (szSlot.Length == 0)
                return;
            MMIConfig.ModifyNodeInfo("Favorite/" + szSlot, OCB_Favor.ComponentProperty["Lst_Favor.Value"]);
            FavorInfo.ChangeFavorBtn();
            UpdatePage();
        }
    }
}
