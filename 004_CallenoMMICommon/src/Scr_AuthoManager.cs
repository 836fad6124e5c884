/*
 * Shows and edits per-user authority settings on one screen that can appear in two layouts: a
 * single fixed account's rights alone, or a user name list beside the rights grid of the selected
 * user. Named actions registered in the constructor set the layout mode and paging state, fill the
 * browsers from AuthoManager, and then switch screens; On_Show reads that mode to arrange and
 * focus the browsers. The page and row indices shared by all handlers must stay in step with the
 * grid contents, because the Close/Open/DisplayOnly actions turn them back into an index into
 * m_ActionList. Focus-change handlers update the selected row, its highlight and the enabled menu
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_AuthoManager : ScreenBase
    {

        #region Member Variables

        /// <summary>
        /// Layout chosen by the Show actions and read by On_Show; Null is set again whenever the
        /// screen is exited.
        /// </summary>
        private enum EShowType
        {
            Null = 0,
            SingleUser = 1,
            MutliUser = 2
        }

        /// <summary>
        /// Current layout; the multi-user branches also decide whether user name and password
        /// fields are filled and whether leaving the rights grid returns to the name list.
        /// </summary>
        private EShowType m_ShowType;

        /// <summary>
        /// Browser that should receive focus in SetChildFocus; null after exit, so focus is then
        /// left alone.
        /// </summary>
        private OCBrowser m_ActiveOCB;
        private OCBrowser OCB_NameList;
        private OCBrowser OCB_AuthoSetting;

        /// <summary>
        /// Screen positions for the rights browser, set in On_Load; the multi-user point is further
        /// right so the name list browser can sit at the left edge.
        /// </summary>
        private Point m_PointForSingleUser;
        private Point m_PointForMultiUser;

        #region For Authority Setting

        /// <summary>
        /// Number of rights pages, recomputed on every RefreshAuthoData and used as the PageDown
        /// limit.
        /// </summary>
        private int m_AuthoTotalPages;
        /// <summary>
        /// One-based page of m_ActionList shown in the rights grid.
        /// </summary>
        private int m_AuthoPageIndex;
        /// <summary>
        /// One-based selected row on the current rights page; 0 means no grid row is selected, for
        /// example while the name or password field has focus.
        /// </summary>
        private int m_AuthoGridIndex;
        /// <summary>
        /// Rows per rights page, read from the page definition in On_Load; every paging formula
        /// divides or multiplies by it.
        /// </summary>
        private int m_AuthoGridRepeat;

        /// <summary>
        /// Default colors read from the page definition in On_Load so ChangeRowColor can restore a
        /// row after removing the highlight.
        /// </summary>
        private string m_OCB_NamePwdForeColor = "";
        private string m_OCB_NamePwdBackColor = "";
        private string m_OCB_TitleForeColor = "";
        private string m_OCB_TitleBackColor = "";
        private string m_OCB_NoForeColor = "";
        private string m_OCB_NoBackColor = "";

        #endregion

        #region For User Setting

        /// <summary>
        /// One-based page of m_EndUserNameList shown in the name grid.
        /// </summary>
        private int m_NamePageIndex;
        /// <summary>
        /// One-based selected row on the current name page; it supplies the row that SetChildFocus,
        /// SetUserName and DoDeleteUser act on.
        /// </summary>
        private int m_NameGridIndex;
        /// <summary>
        /// Rows per name page, read from the name list page definition in On_Load.
        /// </summary>
        private int m_NameGridRepeat;

        /// <summary>
        /// Account whose rights are shown and edited; every AuthoManager set call passes it.
        /// </summary>
        private string m_EditUserName = "";
        /// <summary>
        /// Local copy of the end user names in display order; add, copy, rename and delete update
        /// it alongside AuthoManager so paging stays correct without reloading.
        /// </summary>
        private List<string> m_EndUserNameList = new List<string>();

        #endregion

        /// <summary>
        /// Full ordered action list, fetched once on the first ShowAuthorityManager; grid row r on
        /// page p maps to index (p - 1) * repeat + r - 1.
        /// </summary>
        private List<string> m_ActionList;

        #endregion

        #region Constructors

        /// <summary>
        /// Only registers the action handlers; browser controls are built later by InitComponent.
        /// </summary>
        public Scr_AuthoManager()
        {
            CreateScreen();
        }

        #endregion

        #region ScreenBase Interface Members

        /// <summary>
        /// Builds both browsers once, guarded by isLoaded, and runs On_Load directly so paging
        /// sizes and colors exist before any Show action fills the grids.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                double hStretch = ReLayout.HStretch;
                double vStretch = ReLayout.VStretch;

                ClientSize = ReLayout.Size(800, 470);
                BackColor = System.Drawing.Color.FromArgb(192, 192, 192);

                ScreenName = "Scr_AuthoManager";

                #region OCB_NameList

                OCB_NameList = new OCBrowser();
                OCB_NameList.HStretch = hStretch;
                OCB_NameList.VStretch = vStretch;

                OCB_NameList.Location = ReLayout.Point(2, 2);
                OCB_NameList.Size = ReLayout.Size(118, 468);

                // Refresh stays off until On_Show turns it on for the layout that is actually
                // visible.
                OCB_NameList.RefreshEnabled = false;
                OCB_NameList.KeyDown += new KeyEventHandler(OCB_NameList_KeyDown);

                // Both browsers share one edit-request handler; it decides by focused component
                // whether the input line is used.
                OCB_NameList.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);

                AddBrowserControlIntoScreen(OCB_NameList);
                OCB_NameList.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_NameList_OnFocusChanged);

                #endregion

                #region OCB_AuthoSetting;

                OCB_AuthoSetting = new OCBrowser();
                OCB_AuthoSetting.HStretch = hStretch;
                OCB_AuthoSetting.VStretch = vStretch;

                // No location is set here, because On_Show places this browser at the single-user
                // or multi-user point.
                OCB_AuthoSetting.Size = ReLayout.Size(680, 470);
                OCB_AuthoSetting.BackColor = System.Drawing.Color.FromArgb(192, 192, 192);

                OCB_AuthoSetting.RefreshEnabled = false;
                OCB_AuthoSetting.KeyDown += new KeyEventHandler(OCB_AuthoSetting_KeyDown);

                OCB_AuthoSetting.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);
                // Only the rights browser commits edits on editor close, and only for the name and
                // password fields.
                OCB_AuthoSetting.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_AuthoSetting_OnEditorClose);

                AddBrowserControlIntoScreen(OCB_AuthoSetting);
                OCB_AuthoSetting.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AuthoSetting_OnFocusChanged);

                #endregion

                On_Load(this, null);
                isLoaded = true;
            }
        }

        /// <summary>
        /// Loads both page definitions, then reads the grid row counts and the default label colors
        /// that the paging and highlight code rely on.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            m_PointForSingleUser = ReLayout.Point(60, 3);
            m_PointForMultiUser = ReLayout.Point(120, 3);

            OCB_NameList.LoadPage(Paths.Res.RePath("\\Common\\AppData\\AuthoNameList.xml"), true);
            OCB_AuthoSetting.LoadPage(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), true);

            // The Repeat property gives rows per page; FastIntParse turns the stored string into
            // the count.
            m_NameGridRepeat = Utility.FastIntParse(OCB_NameList.ComponentProperty["NameGrid.Repeat"]);
            m_AuthoGridRepeat = Utility.FastIntParse(OCB_AuthoSetting.ComponentProperty["AuthoGrid.Repeat"]);

            // Default colors for the number and title labels are restored by ChangeRowColor when a
            // row loses the highlight.
            m_OCB_NoForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemNo", "ForeColor");
            m_OCB_NoBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemNo", "BackColor");

            m_OCB_TitleForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemTitle", "ForeColor");
            m_OCB_TitleBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemTitle", "BackColor");

            // The user name field's fore color is used for both name and password when
            // DoExitAuthoritySetting clears their focus colors.
            m_OCB_NamePwdForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Inp_UserName", "ForeColor");
            m_OCB_NamePwdBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\AuthoSetting.xml"), "Inp_UserName", "BackColor");
        }

        /// <summary>
        /// Arranges the two browsers for the mode set by the last Show action, then places focus;
        /// with mode Null no branch runs and only SetChildFocus is called.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            switch (m_ShowType)
            {
                case EShowType.SingleUser:

                    #region Refresh for SingleUser

                    // "DEFAULT" is the account name ShowDefaultRights sets; any other single
                    // account gets the end user title.
                    if (m_EditUserName == "DEFAULT")
                    {
                        OCB_AuthoSetting.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::Lab_TitleOfDefault");
                    }
                    else
                    {
                        OCB_AuthoSetting.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::Lab_TitleOfEndUser");
                    }

                    // Single-user layout shows a title instead of the name and password inputs and
                    // disables those inputs so they cannot be focused or edited.
                    OCB_AuthoSetting.ComponentProperty["Lab_Title.Visible"] = "True";
                    OCB_AuthoSetting.ComponentProperty["Lab_Name.Visible"] = "False";
                    OCB_AuthoSetting.ComponentProperty["Lab_Password.Visible"] = "False";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "False";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "False";

                    OCB_AuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "False";

                    OCB_AuthoSetting.Location = m_PointForSingleUser;
                    OCB_AuthoSetting.BringToFront();
                    OCB_AuthoSetting.RefreshEnabled = true;

                    // The name list is hidden and stops refreshing, so only the rights browser is
                    // live.
                    OCB_NameList.SendToBack();
                    OCB_NameList.Visible = false;
                    OCB_NameList.RefreshEnabled = false;

                    m_ActiveOCB = OCB_AuthoSetting;

                    #endregion

                    break;
                case EShowType.MutliUser:

                    #region Refresh for MultiUser

                    // Multi-user layout replaces the title with editable name and password fields
                    // for the selected user.
                    OCB_AuthoSetting.ComponentProperty["Lab_Title.Visible"] = "False";
                    OCB_AuthoSetting.ComponentProperty["Lab_Name.Visible"] = "True";
                    OCB_AuthoSetting.ComponentProperty["Lab_Password.Visible"] = "True";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "True";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "True";

                    OCB_AuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "True";
                    OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "True";

                    OCB_AuthoSetting.Location = m_PointForMultiUser;
                    OCB_AuthoSetting.BringToFront();
                    OCB_AuthoSetting.RefreshEnabled = true;

                    // The name list is brought to the front after the rights browser and becomes
                    // the first focus target.
                    OCB_NameList.BringToFront();
                    OCB_NameList.Visible = true;
                    OCB_NameList.RefreshEnabled = true;

                    m_ActiveOCB = OCB_NameList;

                    #endregion

                    break;
            }

            SetChildFocus();
        }

        /// <summary>
        /// Pushes both browsers back and stops their refreshing while another screen is active.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_AuthoSetting.SendToBack();
            OCB_NameList.SendToBack();

            OCB_NameList.RefreshEnabled = false;
            OCB_AuthoSetting.RefreshEnabled = false;
        }

        /// <summary>
        /// Input typed while the name list has focus is dropped; names are changed only through the
        /// rights browser's name field.
        /// </summary>
        public override void ReadInputLine(string InputValue)
        {
            if (OCB_NameList.Focused)
            {
                InputLineValue = "";
            }
            else
            {
                InputLineValue = InputValue;
            }
        }

        /// <summary>
        /// In the name list, focus returns to the selected name row; in the rights browser, to its
        /// first focusable component.
        /// </summary>
        public override void SetChildFocus()
        {
            if (m_ActiveOCB != null)
            {
                if (m_ActiveOCB == OCB_NameList)
                {
                    m_ActiveOCB.SetFocusTo("NameGrid.Inp_Name[" + m_NameGridIndex.ToString() + "]");
                }
                else
                {
                    m_ActiveOCB.SetFocusFirst();
                }
            }
        }

        #endregion

        #region Private Implementataion

        /// <summary>
        /// Maps each action name to its handler so the menu and other screens can invoke them by
        /// string.
        /// </summary>
        private void CreateScreen()
        {
            AddAction("ShowAuthorityManager", new DoActionHandler(ShowAuthorityManager));
            AddAction("DoExitAuthorityManager", new DoActionHandler(DoExitAuthorityManager));
            AddAction("ShowEndUserRights", new DoActionHandler(ShowEndUserRights));
            AddAction("ShowMultiUserRights", new DoActionHandler(ShowMultiUserRights));
            AddAction("ShowDefaultRights", new DoActionHandler(ShowDefaultRights));
            AddAction("DoExitAuthoritySetting", new DoActionHandler(DoExitAuthoritySetting));

            AddAction("DoAddUser", new DoActionHandler(DoAddUser));
            AddAction("DoCopyUser", new DoActionHandler(DoCopyUser));
            AddAction("DoEditUser", new DoActionHandler(DoEditUser));
            AddAction("DoFindUser", new DoActionHandler(DoFindUser));
            AddAction("DoDeleteUser", new DoActionHandler(DoDeleteUser));

            AddAction("DoClose", new DoActionHandler(DoClose));
            AddAction("DoOpen", new DoActionHandler(DoOpen));
            AddAction("DoDisplayOnly", new DoActionHandler(DoDisplayOnly));

        }

        #region Refresh Help Methods

        /// <summary>
        /// Moves the highlight of the rights grid; row numbers are one-based and 0 means none, so
        /// ChangeRowColor(0, 3) only highlights row 3 and ChangeRowColor(3, 0) only restores row 3.
        /// </summary>
        private void ChangeRowColor(int OldRow, int NewRow)
        {
            string row;

            // Restoring uses the colors read from the page definition in On_Load.
            if (OldRow != 0)
            {
                row = OldRow.ToString();
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + row + "].ForeColor"] = m_OCB_NoForeColor;
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + row + "].BackColor"] = m_OCB_NoBackColor;
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + row + "].ForeColor"] = m_OCB_TitleForeColor;
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + row + "].BackColor"] = m_OCB_TitleBackColor;
            }

            if (NewRow != 0)
            {
                row = NewRow.ToString();
                // The new row gets fixed gray-on-yellow RGB colors on both its number and title
                // labels.
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + row + "].ForeColor"] = "128,128,128";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + row + "].BackColor"] = "255,255,0";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + row + "].ForeColor"] = "128,128,128";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + row + "].BackColor"] = "255,255,0";
            }
        }

        /// <summary>
        /// Reorders names so every name containing "SAMPLE" (case-sensitive, anywhere in the name)
        /// comes first, keeping the relative order inside each group; for example ["A", "SAMPLE1",
        /// "B"] becomes ["SAMPLE1", "A", "B"].
        /// </summary>
        private List<string> RealignNameList(string[] NameArray)
        {
            List<string> realignNameList = new List<string>();
            List<string> sampleList = new List<string>();
            List<string> endUserList = new List<string>();

            #region Realignm the NameList data

            for (int i = 0; i < NameArray.Length; i++)
            {
                if (NameArray[i].IndexOf("SAMPLE") >= 0)
                {
                    sampleList.Add(NameArray[i]);
                }
                else
                {
                    endUserList.Add(NameArray[i]);
                }
            }

            realignNameList.AddRange(sampleList);
            realignNameList.AddRange(endUserList);

            #endregion

            return realignNameList;
        }

        /// <summary>
        /// Fills the name grid with the slice of NameList for m_NamePageIndex and moves focus to
        /// row focusIndex (one-based on the page).
        /// </summary>
        private void RefreshNameData(List<string> NameList, int focusIndex)
        {
            string row;

            // For page 2 with 10 rows per page, startIndex is 10, so grid rows 1 to 10 show list
            // entries 10 to 19.
            int startIndex = (m_NamePageIndex - 1) * m_NameGridRepeat;

            for (int i = 0; i < m_NameGridRepeat; i++)
            {
                row = (i + 1).ToString();

                // Rows past the end of the list are cleared, allowed to be empty and disabled, so
                // a short last page shows blank, unfocusable rows.
                if (startIndex + i < NameList.Count)
                {
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].EmptyVal"] = "ignor";
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Value"] = NameList[startIndex + i];
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Enabled"] = "true";
                }
                else
                {
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].EmptyVal"] = "accept";
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Value"] = "";
                    OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Enabled"] = "false";
                }
            }

            // The rights grid is reloaded here only when focus lands on the row already recorded
            // as selected; a different row is picked up by OCB_NameList_OnFocusChanged, which
            // updates m_NameGridIndex and the rights.
            if (focusIndex == m_NameGridIndex)
            {
                m_EditUserName = OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + focusIndex.ToString() + "].Value"];
                RefreshAuthoData(m_EditUserName);
            }

            OCB_NameList.SetFocusTo("NameGrid.Inp_Name[" + focusIndex.ToString() + "]");
        }

        /// <summary>
        /// Fills the rights grid with the current page of actions and their values for the named
        /// account; an empty name leaves the grid untouched.
        /// </summary>
        private void RefreshAuthoData(string name)
        {
            if (name.Length <= 0)
            {
                return;
            }

            #region Prepare Value

            // Name and password fields are filled only in the multi-user layout, where they are
            // visible.
            if (m_ShowType == EShowType.MutliUser)
            {
                OCB_AuthoSetting.ComponentProperty["Inp_UserName.Value"] = name;
                OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Value"] = AuthoManager.GetUserPassword(name);
            }

            // Ceiling division: 25 actions at 10 rows per page gives (24 / 10) + 1 = 3 pages; an
            // empty list gives (-1 / 10) + 1 = 1, because integer division truncates toward zero.
            m_AuthoTotalPages = ((m_ActionList.Count - 1) / m_AuthoGridRepeat) + 1;

            OCB_AuthoSetting.ComponentProperty["lbl_TotalPages.Caption"] = m_AuthoTotalPages.ToString();
            OCB_AuthoSetting.ComponentProperty["lbl_PageIndex.Caption"] = m_AuthoPageIndex.ToString();

            // Actions for this page are collected first so values for the whole page come back
            // from AuthoManager in one call, index-aligned with actionItemList.
            int startIndex = (m_AuthoPageIndex - 1) * m_AuthoGridRepeat;

            List<string> actionItemList = new List<string>();
            List<int> itemValueList = new List<int>();

            for (int i = 0; i < m_AuthoGridRepeat; i++)
            {
                if (startIndex + i < m_ActionList.Count)
                {
                    actionItemList.Add(m_ActionList[startIndex + i]);
                }
            }

            itemValueList = AuthoManager.GetItemValue(name, actionItemList);

            // A null result stops the refresh after a message, leaving the grid rows as they were.
            if (itemValueList == null)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::Error"), ResMap.Lookup("Autho::Error"));
                return;
            }

            #endregion

            #region Refresh OCB_AuthoSetting

            string gridIndex;
            string itemNo;
            int itemValue;
            string itemValueStr;

            for (int i = 0; i < m_AuthoGridRepeat; i++)
            {
                gridIndex = (i + 1).ToString();
                // The number label shows the position in the full action list, not the row on the
                // page: row 3 of page 2 at 10 rows per page shows 13.
                itemNo = (startIndex + i + 1).ToString();

                if (i < actionItemList.Count)
                {
                    #region Fill Data

                    itemValue = itemValueList[i];
                    itemValueStr = "";


                    // Stored values map to labels: 0 is Close, 2 is Open, and 1 is Open for items
                    // of set type Both but Display Only otherwise; this matches the values
                    // DoClose, DoOpen and DoDisplayOnly write.
                    if (itemValue == 0)
                    {
                        itemValueStr = ResMap.Lookup("AuthoValueClose");
                    }
                    else if (itemValue == 1)
                    {
                        if (AuthoManager.GetItemSetType(actionItemList[i]) == AuthActionTable.SetType.Both)
                        {
                            itemValueStr = ResMap.Lookup("AuthoValueOpen");
                        }
                        else
                        {
                            itemValueStr = ResMap.Lookup("AuthoValueDisplayOnly");
                        }
                    }
                    else//2
                    {
                        itemValueStr = ResMap.Lookup("AuthoValueOpen");
                    }

                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + gridIndex + "].Caption"] = itemNo;
                    // Item titles come from the resource map under the "Autho::" prefix plus the
                    // action name.
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + gridIndex + "].Caption"] = ResMap.Lookup("Autho::" + actionItemList[i]);
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].EmptyVal"] = "ignor";
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].Value"] = itemValueStr;
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].Enabled"] = "True";

                    #endregion
                }
                else
                {
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + gridIndex + "].Caption"] = "";
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + gridIndex + "].Caption"] = "";
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].EmptyVal"] = "accept";
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].Value"] = "";
                    OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + gridIndex + "].Enabled"] = "False";
                }
            }

            #endregion
        }

        /// <summary>
        /// Clears the selected name row, the name and password fields, the page labels and every
        /// rights row; DoDeleteUser calls it when the last remaining name is deleted.
        /// </summary>
        private void RefreshWithEmpty()
        {
            string row;

            #region OCB_NameList

            row = m_NameGridIndex.ToString();
            OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].EmptyVal"] = "accept";
            OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Value"] = "";
            OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + row + "].Enabled"] = "false";

            #endregion

            #region OCB_AuthoSetting

            // Each field is cleared while EmptyVal is "accept", and EmptyVal is set back to
            // "ignor" only after the empty value is written.
            OCB_AuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            OCB_AuthoSetting.ComponentProperty["Inp_UserName.Value"] = "";
            OCB_AuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";

            OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Value"] = "";
            OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";

            OCB_AuthoSetting.ComponentProperty["lbl_TotalPages.Caption"] = "";
            OCB_AuthoSetting.ComponentProperty["lbl_PageIndex.Caption"] = "";

            for (int i = 0; i < m_AuthoGridRepeat; i++)
            {
                row = (i + 1).ToString();

                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + row + "].Caption"] = "";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + row + "].EmptyVal"] = "accept";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + row + "].Value"] = "";
                OCB_AuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + row + "].Enabled"] = "false";
            }

            #endregion
        }

        /// <summary>
        /// Enables the Close, Open and DisplayOnly menu buttons and sets the hint to match the
        /// selected rights row; for the account name compared first, nothing here is changed.
        /// </summary>
        private void RefreshFenuAndHint()
        {
            if (AuthoManager.CurrentUser == "CALLENO")
            {
                return;
            }

            // With no grid row selected, all three value buttons are disabled and the hint depends
            // on whether the name field or another component has focus.
            if (m_AuthoGridIndex == 0)
            {
                #region All Items are off

                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "false"));

                if (m_FocusComponent == "Inp_UserName")
                {
                    RaisePutHint(this, new HintEventArgs(ResMap.Lookup("Autho::NameExpressionHint")));
                }
                else
                {
                    RaisePutHint(this, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
                }

                #endregion
            }
            else
            {
                // Turns the page and one-based row into an index into m_ActionList; page 2, row 3
                // at 10 rows per page gives index 12.
                int startIndex = (m_AuthoPageIndex - 1) * m_AuthoGridRepeat;
                int index = startIndex + m_AuthoGridIndex - 1;

                if (index >= 0 && index <= m_ActionList.Count)
                {

                    string action = m_ActionList[index];

                    // Items of set type Both can only be closed or opened, so DisplayOnly stays
                    // disabled; other items also allow DisplayOnly.
                    if (AuthoManager.GetItemSetType(action) == AuthActionTable.SetType.Both)
                    {
                        #region Item can set to "Open or Close"

                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "false"));
                        RaisePutHint(this, new HintEventArgs(""));

                        #endregion
                    }
                    else
                    {
                        #region Item can set to "DisplayOnly"

                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "true"));
                        RaisePutHint(this, new HintEventArgs(""));

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Renames the edited account from the name field's current value to the typed input, then
        /// updates the field, the selected name row, m_EditUserName and the first matching entry of
        /// m_EndUserNameList.
        /// </summary>
        private void SetUserName()
        {
            string errMsg = "";
            string origName, editName;

            origName = OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"];
            editName = InputLineValue;

            bool result = AuthoManager.SetUserName(origName, editName, ref errMsg);

            // When AuthoManager rejects the rename, its message is shown and no displayed name or
            // list entry changes.
            if (!result)
            {
                ShowMessageBox.Show(errMsg, ResMap.Lookup("Autho::Error"));
                return;
            }

            #region Refresh UI

            OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"] = editName;
            OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + m_NameGridIndex + "].Value"] = editName;
            m_EditUserName = editName;

            for (int i = 0; i < m_EndUserNameList.Count; i++)
            {
                if (m_EndUserNameList[i] == origName)
                {
                    m_EndUserNameList[i] = editName;
                    break;
                }
            }

            #endregion
        }

        /// <summary>
        /// Sets the edited account's password to the typed input and shows it in the field only if
        /// AuthoManager accepts it.
        /// </summary>
        private void SetUserPassword()
        {
            string errMsg = "";

            bool result = AuthoManager.SetUserPassword(m_EditUserName, InputLineValue, ref errMsg);

            if (!result)
            {
                ShowMessageBox.Show(errMsg, ResMap.Lookup("Autho::Error"));
                return;
            }

            OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"] = InputLineValue;
        }

        /// <summary>
        /// Rejects a name or password longer than 8 characters, shows an error, re-raises the
        /// SetValue menu and returns false so the caller keeps the user in the rights browser.
        /// </summary>
        private bool CheckSettingValue()
        {
            if (OCB_AuthoSetting.ComponentProperty["Inp_UserName.Value"].Length > 8)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::NameLengthIllegal"), ResMap.Lookup("Autho::TitleError"));
                RaiseChangeFenu(this, new HintEventArgs("SetValue"));
                return false;
            }

            if (OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.Value"].Length > 8)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::PasswordLengthIllegal"), ResMap.Lookup("Autho::TitleError"));
                RaiseChangeFenu(this, new HintEventArgs("SetValue"));
                return false;
            }

            return true;
        }

        #endregion

        #region Action implement

        #region For ScreenAction

        /// <summary>
        /// Entry point for the manager: loads the action list once, builds the screen controls if
        /// needed and raises a menu that depends on the current user; a user matching none of the
        /// three names gets no menu change.
        /// </summary>
        private void ShowAuthorityManager(object sender, EventArgs e)
        {
            // Get Total Action List
            if (m_ActionList == null)
            {
                m_ActionList = AuthoManager.GetActionList();
            }

            if (!isLoaded)
            {
                InitComponent();
            }

            string hintStr = "";

            switch (AuthoManager.CurrentUser)
            {
                case "CALLENO":
                    hintStr = "AuthorityManagerForCalleno";
                    break;
                case "M":
                    hintStr = "AuthorityManagerForMaker";
                    break;
                case "U":
                    hintStr = "AuthorityManagerForAdmin";
                    break;
            }

            if (hintStr.Length > 0)
            {
                RaiseChangeFenu(this, new HintEventArgs(hintStr));
            }
        }

        /// <summary>
        /// Resets the layout and active browser so the next On_Show arranges nothing until a Show
        /// action sets a mode again.
        /// </summary>
        private void DoExitAuthorityManager(object sender, EventArgs e)
        {
            m_ShowType = EShowType.Null;
            m_ActiveOCB = null;
        }

        /// <summary>
        /// Shows the rights of the account "U" alone, starting at page 1 with row 1 highlighted,
        /// before switching to this screen.
        /// </summary>
        private void ShowEndUserRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;
            m_EditUserName = "U";
            m_AuthoPageIndex = 1;
            m_AuthoGridIndex = 1;

            RefreshAuthoData(m_EditUserName);
            ChangeRowColor(0, m_AuthoGridIndex);
            RefreshFenuAndHint();

            RaiseSwitchScreen(this, true);
        }

        /// <summary>
        /// Shows the user list layout: loads end user names with "SAMPLE" names first and focuses
        /// the first row, which loads that user's rights through RefreshNameData.
        /// </summary>
        private void ShowMultiUserRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.MutliUser;

            // Paging indices are reset before RefreshNameData, which reads them to pick the page
            // and the selected row.
            m_NamePageIndex = 1;
            m_NameGridIndex = 1;

            m_AuthoPageIndex = 1;
            m_AuthoGridIndex = 1;

            m_EndUserNameList = RealignNameList(AuthoManager.GetEndUserNameList().ToArray());
            RefreshNameData(m_EndUserNameList, 1);

            RaiseSwitchScreen(this, true);
        }

        /// <summary>
        /// Same as ShowEndUserRights but for the "DEFAULT" account, which On_Show titles
        /// differently.
        /// </summary>
        private void ShowDefaultRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;
            m_EditUserName = "DEFAULT";
            m_AuthoPageIndex = 1;
            m_AuthoGridIndex = 1;

            RefreshAuthoData(m_EditUserName);
            ChangeRowColor(0, m_AuthoGridIndex);
            RefreshFenuAndHint();

            RaiseSwitchScreen(this, true);
        }

        /// <summary>
        /// Leaves the rights browser: in the multi-user layout with the rights browser active it
        /// only returns to the name list, and only after the name and password lengths pass;
        /// otherwise it unhighlights the row and goes back to the previous screen.
        /// </summary>
        private void DoExitAuthoritySetting(object sender, EventArgs e)
        {
            #region OCB_AuthoSetting for User setting

            if (m_ShowType == EShowType.MutliUser && m_ActiveOCB == OCB_AuthoSetting)
            {
                // Check valid
                if (CheckSettingValue())
                {
                    OCB_AuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = m_OCB_NamePwdForeColor;
                    OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = m_OCB_NamePwdForeColor;
                    ChangeRowColor(m_AuthoGridIndex, 0);
                    RaisePutHint(this, new HintEventArgs(""));
                    m_ActiveOCB = OCB_NameList;
                    m_ActiveOCB.SetFocusTo("NameGrid.Inp_Name[" + m_NameGridIndex.ToString() + "]");
                }

                // Returning here keeps the screen open even when validation fails, so the user can
                // correct the value.
                return;
            }

            #endregion

            // The grid index is cleared after restoring the row so a later ChangeRowColor does not
            // restore a stale row.
            ChangeRowColor(m_AuthoGridIndex, 0);
            m_AuthoGridIndex = 0;

            RaiseBackPreScreen(this, e);

            m_ShowType = EShowType.Null;
            m_ActiveOCB = null;
        }

        #endregion

        #region For AuthoritySetting

        /// <summary>
        /// Creates a user named "NEW", or "NEW1", "NEW2" and so on until AddUser accepts one,
        /// appends it, shows the last page with the new name focused, then moves focus to the
        /// rights browser for editing.
        /// </summary>
        private void DoAddUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            #region Add User

            string newUser = "NEW";
            int i = 0;

            while (!AuthoManager.AddUser(newUser))
            {
                i = i + 1;
                newUser = "NEW" + i.ToString();
            }

            #endregion

            #region Refresh Data

            m_EndUserNameList.Add(newUser);
            // Page holding the last entry: with 10 rows per page, 11 names give page 2.
            m_NamePageIndex = ((m_EndUserNameList.Count - 1) / m_NameGridRepeat) + 1;

            // Position of the last entry on its page: 11 names give row 1, while 20 names give
            // remainder 0, which means the last row, 10.
            i = m_EndUserNameList.Count % m_NameGridRepeat;

            if (i == 0)
            {
                RefreshNameData(m_EndUserNameList, m_NameGridRepeat);
            }
            else
            {
                RefreshNameData(m_EndUserNameList, i);
            }

            #endregion

            #region Edit Data

            m_ActiveOCB = OCB_AuthoSetting;
            m_ActiveOCB.SetFocusFirst();

            #endregion
        }

        /// <summary>
        /// Copies the focused user to origUser + "COPY", adding 1, 2 and so on until CopyUser
        /// accepts the name, inserts it right after the original and focuses it, then moves to the
        /// rights browser.
        /// </summary>
        private void DoCopyUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            #region Copy User

            string origUser = OCB_NameList.ComponentProperty[m_FocusComponent + ".Value"];
            string newUser = origUser + "COPY";
            int i = 0;

            while (!AuthoManager.CopyUser(origUser, newUser))
            {
                i = i + 1;
                newUser = origUser + "COPY" + i.ToString();
            }

            int origNo = 0;

            // The loop has no break, so with duplicate names the copy goes after the last match;
            // origNo stays 0 when nothing matches.
            for (i = 0; i < m_EndUserNameList.Count; i++)
            {
                if (m_EndUserNameList[i] == origUser)
                {
                    origNo = i;
                }
            }

            #endregion

            #region Refresh Data

            m_EndUserNameList.Insert(origNo + 1, newUser);

            // When the original sits on the last row of its page, the copy is shown as row 1 of
            // the next page.
            if (m_NameGridIndex == m_NameGridRepeat)
            {
                m_NamePageIndex = m_NamePageIndex + 1;
                RefreshNameData(m_EndUserNameList, 1);
            }
            else
            {
                RefreshNameData(m_EndUserNameList, m_NameGridIndex + 1);
            }

            #endregion

            #region Edit Data

            m_ActiveOCB = OCB_AuthoSetting;
            m_ActiveOCB.SetFocusFirst();

            #endregion
        }

        /// <summary>
        /// Moves focus to the rights browser so the selected user's name, password and rights can
        /// be edited, if the current user may edit authority.
        /// </summary>
        private void DoEditUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            #region Edit User

            m_ActiveOCB = OCB_AuthoSetting;
            m_ActiveOCB.SetFocusFirst();

            #endregion
        }

        /// <summary>
        /// Prompts for a name and, on an exact, case-sensitive match, shows its page and focuses
        /// its row; a cancelled prompt does nothing and no match shows an error.
        /// </summary>
        private void DoFindUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            #region Find User

            bool find = false;

            DialogResult dr = InputBox.Show(ResMap.Lookup("Autho::PromptFindUser"), ResMap.Lookup("Autho::TitleFindUser"));
            if (dr == DialogResult.OK)
            {
                for (int i = 0; i < m_EndUserNameList.Count; i++)
                {
                    if (InputBox.InputValue == m_EndUserNameList[i])
                    {
                        find = true;
                        // List index 12 at 10 rows per page gives page 2 and row (13 % 10) = 3;
                        // index 9 gives page 1 and remainder 0, which means row 10.
                        m_NamePageIndex = (i / m_NameGridRepeat) + 1;
                        int j = (i + 1) % m_NameGridRepeat;

                        if (j == 0)
                        {
                            RefreshNameData(m_EndUserNameList, m_NameGridRepeat);
                        }
                        else
                        {
                            RefreshNameData(m_EndUserNameList, j);
                        }

                        break;
                    }
                }

                if (!find)
                {
                    ShowMessageBox.Show(ResMap.Lookup("Autho::NameIsNotFound"), ResMap.Lookup("Autho::Error"));
                }
            }

            #endregion
        }

        /// <summary>
        /// Deletes the selected user after confirmation, then keeps the selection on the same row,
        /// or the row before when the last entry was deleted.
        /// </summary>
        private void DoDeleteUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            string current = OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + m_NameGridIndex + "].value"];

            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("Autho::PromptDeleteUser"), 
                ResMap.Lookup("Autho::TitleDeleteUser"));

            if (result == DialogResult.OK)
            {
                if (!AuthoManager.DeleteUser(current))
                {
                    ShowMessageBox.Show(ResMap.Lookup("Autho::DeleteUserFail"), ResMap.Lookup("Autho::TitleError"));
                    return;
                }

                // List.Remove drops only the first entry equal to the deleted name.
                m_EndUserNameList.Remove(current);

                // True when the deleted entry was the last one: page 2, row 1, 10 rows per page
                // and 10 names left gives 10 < 11, so selection moves to row 10 of page 1.
                if (m_EndUserNameList.Count < m_NameGridIndex + ((m_NamePageIndex - 1) * m_NameGridRepeat))
                {
                    if (m_NameGridIndex == 1)
                    {
                        if (m_NamePageIndex > 1)
                        {
                            m_NamePageIndex = m_NamePageIndex - 1;
                            RefreshNameData(m_EndUserNameList, m_NameGridRepeat);
                        }
                        else
                        {
                            // Row 1 of page 1 being past the end means the list is now empty, so
                            // both grids are cleared.
                            RefreshWithEmpty();
                        }
                    }
                    else
                    {
                        RefreshNameData(m_EndUserNameList, m_NameGridIndex - 1);
                    }
                }
                else
                {
                    RefreshNameData(m_EndUserNameList, m_NameGridIndex);
                }
            }
        }

        #endregion

        #region For User Setting

        /// <summary>
        /// Sets the selected rights row to value 0 for the edited account, showing Close; it does
        /// nothing while the name or password field has focus.
        /// </summary>
        private void DoClose(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            bool result;
            string errMsg = "";

            if (m_FocusComponent != "Inp_UserName" && m_FocusComponent != "Inp_UserPassword")
            {
                // The selected action index is (page - 1) * rows per page + row - 1, the same
                // mapping RefreshFenuAndHint uses.
                int action_offset = (m_AuthoPageIndex - 1) * m_AuthoGridRepeat;
                string action = m_ActionList[action_offset + m_AuthoGridIndex - 1];

                result = AuthoManager.SetItemValue(m_EditUserName, action, 0, ref errMsg);

                if (!result)
                {
                    ShowMessageBox.Show(errMsg, ResMap.Lookup("Autho::Error"));
                    return;
                }

                #region Refresh

                OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"] = ResMap.Lookup("AuthoValueClose");

                #endregion
            }
        }

        /// <summary>
        /// Opens the selected action for the edited account; the stored value depends on the item's
        /// set type, but both cases show Open.
        /// </summary>
        private void DoOpen(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            bool result;
            string errMsg = "";

            if (m_FocusComponent != "Inp_UserName" && m_FocusComponent != "Inp_UserPassword")
            {
                int action_offset = (m_AuthoPageIndex - 1) * m_AuthoGridRepeat;
                string action = m_ActionList[action_offset + m_AuthoGridIndex - 1];

                // Both-type items store 1 for Open, other items store 2, matching how
                // RefreshAuthoData decodes the values.
                if (AuthoManager.GetItemSetType(action) == AuthActionTable.SetType.Both)
                {
                    result = AuthoManager.SetItemValue(m_EditUserName, action, 1, ref errMsg);
                }
                else
                {
                    result = AuthoManager.SetItemValue(m_EditUserName, action, 2, ref errMsg);
                }

                if (!result)
                {
                    ShowMessageBox.Show(errMsg, ResMap.Lookup("Autho::Error"));
                    return;
                }

                #region Refresh

                OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"] = ResMap.Lookup("AuthoValueOpen");

                #endregion
            }
        }

        /// <summary>
        /// Stores value 1, which RefreshAuthoData shows as Display Only for items not of set type
        /// Both.
        /// </summary>
        private void DoDisplayOnly(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            bool result;
            string errMsg = "";

            if (m_FocusComponent != "Inp_UserName" && m_FocusComponent != "Inp_UserPassword")
            {
                int action_offset = (m_AuthoPageIndex - 1) * m_AuthoGridRepeat;
                string action = m_ActionList[action_offset + m_AuthoGridIndex - 1];

                result = AuthoManager.SetItemValue(m_EditUserName, action, 1, ref errMsg);

                if (!result)
                {
                    ShowMessageBox.Show(errMsg, ResMap.Lookup("Autho::Error"));
                    return;
                }

                #region Refresh

                OCB_AuthoSetting.ComponentProperty[m_FocusComponent + ".Value"] = ResMap.Lookup("AuthoValueDisplayOnly");

                #endregion
            }
        }

        #endregion

        #region OCB Event Implement

        /// <summary>
        /// Shared by both browsers: without the EditAuthority right nothing happens; the name and
        /// password fields request the input line, and any other component's request is marked
        /// handled, because grid values are set by DoClose, DoOpen and DoDisplayOnly.
        /// </summary>
        private void OCB_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
            {
                return;
            }

            if (m_FocusComponent == "Inp_UserName" ||
                m_FocusComponent == "Inp_UserPassword")
            {
                RaiseReadInputLine(this, this);
            }
            else
            {
                e.bHandled = true;
            }
        }

        /// <summary>
        /// PageUp and PageDown move the rights grid one page, stopping at page 1 and at
        /// m_AuthoTotalPages.
        /// </summary>
        private void OCB_AuthoSetting_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp)
            {
                if (m_AuthoPageIndex == 1)
                {
                    return;
                }

                m_AuthoPageIndex = m_AuthoPageIndex - 1;
                RefreshAuthoData(m_EditUserName);

                // If row 1 was already selected, only the menu needs updating for the new item
                // under it; otherwise focus moves to row 1, and the focus handler updates the
                // highlight and menu.
                if (m_AuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    OCB_AuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                if (m_AuthoPageIndex == m_AuthoTotalPages)
                {
                    return;
                }

                m_AuthoPageIndex = m_AuthoPageIndex + 1;
                RefreshAuthoData(m_EditUserName);

                if (m_AuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    OCB_AuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }
        }

        /// <summary>
        /// Keeps the highlight, selected row and menu in step with focus in the rights browser; the
        /// name and password fields get a distinct fore color, and focusing either one clears the
        /// row selection to 0.
        /// </summary>
        private void OCB_AuthoSetting_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_FocusComponent == "Inp_UserName")
            {
                OCB_AuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "128,128,128";
                OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";

                ChangeRowColor(m_AuthoGridIndex, 0);
                m_AuthoGridIndex = 0;
                RefreshFenuAndHint();
            }
            else if (m_FocusComponent == "Inp_UserPassword")
            {
                OCB_AuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "128,128,128";

                ChangeRowColor(m_AuthoGridIndex, 0);
                m_AuthoGridIndex = 0;
                RefreshFenuAndHint();
            }
            else
            {
                OCB_AuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                OCB_AuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";
 
                // The row number is read from between the brackets of the component name:
                // "AuthoGrid.Inp_ItemValue[12]" gives n at "[" and a substring that drops the
                // final "]", giving 12.
                int n = m_FocusComponent.IndexOf("[");
                int actIndex = Utility.FastIntParse(m_FocusComponent.Substring(n + 1, m_FocusComponent.Length - n - 2));

                // Refocusing the already selected row changes nothing.
                if (actIndex == m_AuthoGridIndex)
                {
                    return;
                }

                ChangeRowColor(m_AuthoGridIndex, actIndex);

                m_AuthoGridIndex = actIndex;
                RefreshFenuAndHint();
            }
        }

        /// <summary>
        /// Commits a finished edit of the name or password field; closing any other editor has no
        /// effect here.
        /// </summary>
        private void OCB_AuthoSetting_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            switch (m_FocusComponent)
            {
                case "Inp_UserName":
                    SetUserName();
                    break;
                case "Inp_UserPassword":
                    SetUserPassword();
                    break;
            }
        }

        /// <summary>
        /// Pages the name grid and focuses its first row; PageDown stops when the current page
        /// already reaches the end, for example page 1 at 10 rows per page with 10 names.
        /// </summary>
        private void OCB_NameList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp)
            {
                if (m_NamePageIndex == 1)
                {
                    return;
                }

                m_NamePageIndex = m_NamePageIndex - 1;
                RefreshNameData(m_EndUserNameList, 1);
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                if ((m_NamePageIndex) * m_NameGridRepeat >= m_EndUserNameList.Count)
                {
                    return;
                }

                m_NamePageIndex = m_NamePageIndex + 1;
                RefreshNameData(m_EndUserNameList, 1);
            }
        }

        /// <summary>
        /// In the multi-user layout, selects the newly focused name row and loads that user's
        /// rights from page 1; if the focused name equals the current user name, nothing changes.
        /// </summary>
        private void OCB_NameList_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ShowType == EShowType.MutliUser)
            {
                if (m_EditUserName == OCB_NameList.ComponentProperty[m_FocusComponent + ".Value"])
                {
                    return;
                }

                int n = m_FocusComponent.IndexOf("[");
                int nameIndex = Utility.FastIntParse(m_FocusComponent.Substring(n + 1, m_FocusComponent.Length - n - 2));

                // The previous row gets border style "1" and the new row "0", so the border style
                // marks which name is selected.
                OCB_NameList.ComponentProperty["NameGrid.Inp_Name[" + m_NameGridIndex + "].BorderStyle"] = "1";
                m_NameGridIndex = nameIndex;
                OCB_NameList.ComponentProperty[m_FocusComponent + ".BorderStyle"] = "0";

                m_AuthoPageIndex = 1;
                m_EditUserName = OCB_NameList.ComponentProperty[m_FocusComponent + ".Value"];
                RefreshAuthoData(m_EditUserName);
            }
        }

        #endregion

        #endregion

        #endregion

    }

}
