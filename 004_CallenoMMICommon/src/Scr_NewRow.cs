/*
 * Popup for picking one servo tuning parameter. An OCBrowser page shows a category list and an
 * item list for the driver whose vendor ID was set by SetTemplate. On_Show loads the page, finds
 * the driver in DriverInfo, fills the categories and the first category's items, and selects index
 * 0 in both; changing the category refills the item list. AddNumber turns the two selected indexes
 * into "category-item" text. Escape hides the popup, and On_Load centres it in its parent using
 * the page's background panel size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_NewRow : ScrPopupBase
    {
        /// <summary>
        /// Hosts the page with Lst_Category and Lst_Item; both list values are indexes into the
        /// driver's lists.
        /// </summary>
        private OCBrowser OCB_ItemSelect;
        /// <summary>
        /// The driver matched in On_Show; it stays null when no vendor matches, and then the lists
        /// stay unfilled.
        /// </summary>
        private TunningCommandList m_CurrentDriver = null;
        string m_vendorID = "477"; // default is fact driver
        public Scr_NewRow()
        {
            CreateScreen();
        }

        #region 層級利用 Learn Panel,便於開發時亦能看到XmlPanel 排版
        //This virtual panel provide a sibling relationship.
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            // Copies the learning panel's place and size.
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;        
        }

        //This virtual panel provide a parent-child relationship.Make it as top layer.
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Keeps the panel's size but pins the popup to the parent's top-left corner.
            this.Location = new Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        #endregion
    
        #region ScreenBase 成員
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the popup, since CreateScreen hides its close button.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                setScreenHide(this);
            }
         
        }

        public override void On_Load(object sender, EventArgs e)
        {         
            UpdateScreen();
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::SerialServo::ItemSelect") + " -- " + ResMap.Lookup("MMI::SerialServo::ItemSelectHint"));
         
            // The page is reloaded on every show, so list contents come only from the code below.
            OCB_ItemSelect.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SerialTunning_NewRow.xml"), true);
            // A null vendor, or an ID not found in the driver list, stops here.
            m_CurrentDriver = null;
            if (m_vendorID == null)
                return;
            // The first driver with a matching VendorId wins.
            List <TunningCommandList> driverList= DriverInfo.GetDriverInfo();
            for(int i=0;i<driverList.Count;i++)
            {
                if (driverList[i].VendorId == m_vendorID)
                {
                    m_CurrentDriver = driverList[i];
                    OCB_ItemSelect.ComponentProperty["Lst_Category.ListItems"] = FillListCategories();
                    break;
                }
            }


            if (m_CurrentDriver == null)
                return;
            // Items start with the first category, so the driver must list at least one category.
            OCB_ItemSelect.ComponentProperty["Lst_Item.ListItems"] = FillListItems(m_CurrentDriver.FetchCategories()[0]);

            OCB_ItemSelect.ComponentProperty["Lst_Category.Value"] = "0";
            OCB_ItemSelect.ComponentProperty["Lst_Item.Value"] = "0";
            // Links the function-key bar to the "SerialTunningNewRow" entry.
            CustomApi.Fbr_FunctionKey.LinkTo("SerialTunningNewRow");  
        }

        #endregion
      
        private void CreateScreen()
        {
            // The close button is hidden, so Escape in ScreenKeyDown is the way out.
            CloseButtonVisible = false;
            this.OCB_ItemSelect = new OCBrowser();
            this.SuspendLayout();
            
            this.Controls.Add(OCB_ItemSelect);
            
            // Same stretch choice as MMIRelay: screen factors for stretch type 0, layout factors
            // otherwise.
            this.OCB_ItemSelect.HStretch = ((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenHStretch : MMIConfig.LayoutHStretch;
            this.OCB_ItemSelect.VStretch = ((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenVStretch : MMIConfig.LayoutVStretch;
            this.OCB_ItemSelect.Location = new System.Drawing.Point(0, 0);
            this.OCB_ItemSelect.Size = new System.Drawing.Size(this.Width, this.Height);
            this.OCB_ItemSelect.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OCB_ItemSelect.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_ItemSelect_OnValueChanged);
            // The font stays at 12 points, unlike the base title font, which ScreenStretch scales.
            this.OCB_ItemSelect.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12F, System.Drawing.FontStyle.Regular);

            this.ClientSize = MMIRelay.Size(405, 340);
            this.ResumeLayout(false);
          
        }

        protected override void OnResize(EventArgs e)
        {                  
            // The browser fills the client rectangle, which shrinks by the title band when the
            // title bar is shown.
            System.Drawing.Rectangle rect = GetClientRect();
            if (OCB_ItemSelect != null)
            {
                OCB_ItemSelect.Location = new Point(rect.X, rect.Y);
                OCB_ItemSelect.Size = new Size(rect.Width, rect.Height);        
            }
            base.OnResize(e);
                     
        }



        public override void SetChildFocus() //脣省 focus 至第一格
        {
            OCB_ItemSelect.SetFocusTo("Lst_Category");
        }

        private void OCB_ItemSelect_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {

            // Only category changes are handled; the item choice is read later through AddNumber.
            if (e.ComponentName == "Lst_Category")
            {
                HandleCategorySelected(e.ComponentName);
                return;
            }
        
        
        }


        private void HandleCategorySelected(string ComponentName)
        {
            // The list value is a position, because FillListCategories writes index i as each
            // ItemValue.
            int currentCategory = Convert.ToInt32(OCB_ItemSelect.ComponentProperty[ComponentName + ".Value"]);

            // Needs m_CurrentDriver from On_Show and a value inside the category list.
            string szCategoryName = m_CurrentDriver.FetchCategories()[currentCategory];
            OCB_ItemSelect.ComponentProperty["Lst_Item.ListItems"] = FillListItems(szCategoryName);
        }
        private string fetchDriverPparamNumber(int nCategory,int nItem)
        {
            string szCategoryName = m_CurrentDriver.FetchCategories()[nCategory];
            List<TunningCommand> commandList = m_CurrentDriver.fetchItemList(szCategoryName);

            // Uses the command's own CategoryName and ItemName: CategoryName "P1" and ItemName
            // "10" give "P1-10".
            return string.Format("{0}-{1}",commandList[nItem].CategoryName,commandList[nItem].ItemName);
        }

        public void SetTemplate(string vendorID)
        {       
            // Takes effect on the next On_Show, which searches the drivers again.
            m_vendorID = vendorID;
        }
        private string FillListCategories()
        {
            string XmlStr = "<ListItems>";
            List<string> categories = m_CurrentDriver.FetchCategories();
            List<string> categoriesDesc = m_CurrentDriver.FetchCategoriesDesc();
            for (int i = 0; i < categories.Count; i++)
            {
                XmlStr += "<Item>";
                // Each caption is "name -- description", so the description list must be at least
                // as long as the category list and in the same order.
                XmlStr += @"<ItemCaption>" + categories[i] + " -- " + categoriesDesc[i] + "</ItemCaption>";
                XmlStr += @"<ItemValue>" + (i) + "</ItemValue>";
                XmlStr += "</Item>";
            }


            XmlStr += "</ListItems>";
            return XmlStr;
        }
        private string FillListItems(string szCategoryName)
        {
            string XmlStr = "<ListItems>";
            List<TunningCommand> commandList = m_CurrentDriver.fetchItemList(szCategoryName);

            for (int i = 0; i < commandList.Count; i++)
            {
                XmlStr += "<Item>";
                XmlStr += @"<ItemCaption>" + commandList[i].ItemName + " -- " + commandList[i].Description + "</ItemCaption>";
                // ItemValue is the index into this category's command list, which
                // fetchDriverPparamNumber later uses to look the command up.
                XmlStr += @"<ItemValue>" + (i) + "</ItemValue>";
                XmlStr += "</Item>";
            }


            XmlStr += "</ListItems>";

            return XmlStr;
        }
        public void UpdateScreen()//this function is show case for how to use learningPanel
        {
            // Reads the Pan_Backgnd size from the page file and centres the popup in its parent: a
            // 400 by 300 panel in an 800 by 600 parent lands at 200, 150. Parent must already be
            // set.
            CustomApi.PanelRectangle paneRect = CustomApi.GetPanelRectangle("\\Common\\AppData\\SerialTunning_NewRow.xml", "Pan_Backgnd");
            Panel PanLearning = new Panel();
            PanLearning.Location = new Point(this.Parent.Width / 2 - paneRect.Width / 2, this.Parent.Height / 2 - paneRect.Height / 2);
            PanLearning.Size = new Size(paneRect.Width, paneRect.Height);
            SiblingPanelLearning(PanLearning);
        }

        public string AddNumber
        {

            get 
            {
                string Category = OCB_ItemSelect.ComponentProperty["Lst_Category.Value"];
        			string Item = OCB_ItemSelect.ComponentProperty["Lst_Item.Value"];

                 // Both list values are the index strings written by the Fill methods.
                 int iIndex_Category =  Convert.ToInt32( Category);
                 int iIndex_item = Convert.ToInt32(Item);
                 return fetchDriverPparamNumber(iIndex_Category,iIndex_item);
            }
        
        }

    }
}
