/*
 * Shows a hierarchical menu in a child OBListView and walks it as the user selects items. Menu
 * data comes from OBFenuListData through LoadCycleMenu. RenderFenuData reads one named menu into
 * m_ActiveData, drops hidden items and those whose CanCycle file is missing, and fills the view
 * with the titled ones. The view's DoItemSelect either opens the linked submenu, goes back one
 * level on a negative index, or raises DoItemSelected for an item without a link. CursorChange is
 * passed on with the item's title and action. Nothing is drawn until LoadCycleMenu has run and the
 * control has a parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    public class FenuList : Control
    {
        /// <summary>
        /// Menu definitions; null until the first LoadCycleMenu call.
        /// </summary>
        private OBFenuListData m_FenuData = null;
        OBListView m_FenuView = new OBListView();

        /// <summary>
        /// Names of the menus opened so far, root first; the last entry is the menu on screen.
        /// </summary>
        List<string> m_FenuStep = new List<string>();
        string m_RootName = "main";
        /// <summary>
        /// Items of the menu on screen after filtering; view indexes map into it through
        /// ViewToDataIndex.
        /// </summary>
        List<OBFenuListData.ButtonType> m_ActiveData = null;

        /// <summary>
        /// Set by LoadCycleMenu; ResetFenuRoot draws nothing before that.
        /// </summary>
        bool FenuDataOk;

        public int FenuStepCount
        {
            get { return m_FenuStep.Count; }
        }

        public FenuList()
        {
            FenuDataOk = false;
            m_RowHeight = 50;
            m_ColWidth = 120;
        }

        public void SetChildFocus()
        {
            m_FenuView.Focus();
        }

        int m_RowHeight, m_ColWidth;
        int m_Outline;

        Color m_SelBackColor, m_SelForeColor;

        BorderStyle m_BorderStyle;

        public BorderStyle BorderStyle
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                m_BorderStyle = value;
                m_FenuView.BorderStyle = m_BorderStyle;
            }
        }

        public int Outline
        {
            get
            {
                return m_Outline;
            }
            set
            {
                m_Outline = value;
                m_FenuView.RenderType = m_Outline;
            }
        }

        /// <summary>
        /// Setting it returns to the new root: once data is loaded, the root menu is drawn and the
        /// path restarts with it.
        /// </summary>
        public string RootName
        {
            get
            {
                return m_RootName;
            }
            set
            {
                m_RootName = value;
                ResetFenuRoot();
            }
        }

        public Color SelBackColor
        {
            get
            {
                return m_SelBackColor;
            }
            set
            {
                m_SelBackColor = value;
                m_FenuView.SelBackColor = m_SelBackColor;
            }
        }

        public Color SelForeColor
        {
            get
            {
                return m_SelForeColor;
            }
            set
            {
                m_SelForeColor = value;
                m_FenuView.SelForeColor = m_SelForeColor;
            }
        }

        /// <summary>
        /// ColWidth and RowHeight are only stored; the view receives them in OnParentChanged, so a
        /// later change does not reach the list.
        /// </summary>
        public int ColWidth
        {
            get
            {
                return m_ColWidth;
            }
            set
            {
                m_ColWidth = value;
            }
        }

        public int RowHeight
        {
            get
            {
                return m_RowHeight;
            }
            set
            {
                m_RowHeight = value;
            }
        }

        private class ButtonStateChange
        {
            public string strFenuName;
            public string strButtonName;
            public string strState;
            public ButtonStateChange()
            {
                strFenuName = "";
                strButtonName = "";
                strState = "";
            }
        }

        /// <summary>
        /// The first call builds the menu data from the schema, and later calls merge into it.
        /// After the root is drawn, each of its remaining items that names a menu file also has
        /// that file read into the can-cycle list and merged into the menu data. Items whose file
        /// is missing were already removed by RenderFenuData and are not loaded.
        /// </summary>
        public void LoadCycleMenu(string szSchemaPath)
        {
            if (m_FenuData == null)
                m_FenuData = new OBFenuListData(szSchemaPath);
            else
                m_FenuData.AddFenuListData(szSchemaPath);

            FenuDataOk = true;
            ResetFenuRoot();

            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                if (m_ActiveData[i].szMenuFile == null)
                    continue;
                Init.m_CanCycle.BuildCanCycleList(
                    Paths.Res.RePath(@"Common\CanCycle\" + m_ActiveData[i].szMenuFile));

                m_FenuData.AddFenuListData(Paths.Res.RePath(@"Common\CanCycle\" + m_ActiveData[i].szMenuFile));
            }
        }

        /// <summary>
        /// nFenuIndex is the index in the view, which counts only titled items; title and action
        /// come from the matching data item.
        /// </summary>
        public class SelectFenuArgs : EventArgs
        {
            public SelectFenuArgs(int SelectItem)
            {
                nFenuIndex = SelectItem;
            }

            public int nFenuIndex;
            public string szFenuTitle;
            public string szFenuAction;
        }

        #region DoItemSelected
        public delegate void DoItemSelectedEventHandler(object sender, SelectFenuArgs e);
        DoItemSelectedEventHandler DoItemSelectedEvent;
        public event DoItemSelectedEventHandler DoItemSelected
        {
            add
            {
                DoItemSelectedEvent += value;
            }
            remove
            {
                DoItemSelectedEvent -= value;
            }
        }
        #endregion

        #region CursorChange
        public delegate void CursorChangeEventHandler(object sender, SelectFenuArgs e);
        CursorChangeEventHandler CursorChangeEvent;
        public event CursorChangeEventHandler CursorChange
        {
            add
            {
                CursorChangeEvent += value;
            }
            remove
            {
                CursorChangeEvent -= value;
            }
        }
        #endregion

        protected override void OnResize(EventArgs e)
        {
            m_FenuView.Location = new System.Drawing.Point(0, 0);
            m_FenuView.Size = new System.Drawing.Size(this.Width, this.Height);

            base.OnResize(e);
        }

        /// <summary>
        /// Runs on each parent change: it sizes the view to fill this control and pushes outline,
        /// column width and row height to it. It then subscribes to the view's selection and cursor
        /// events, adds the view as a child and draws the root menu.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            m_FenuView.Location = new System.Drawing.Point(0, 0);
            m_FenuView.Size = new System.Drawing.Size(this.Width, this.Height);
            m_FenuView.DoItemSelect += new OBListView.DoItemSelectEventHandler(m_FenuView_DoItemSelect);
            m_FenuView.CursorChange += new OBListView.CursorChangeEventHandler(m_FenuView_CursorChange);
            m_FenuView.RenderType = m_Outline;
            m_FenuView.ColWidth = m_ColWidth;
            m_FenuView.RowHeight = m_RowHeight;

            this.Controls.Add(m_FenuView);

            ResetFenuRoot();

            base.OnParentChanged(e);
        }

        public void SetMenuButtonFocus()
        {
            this.Focus();
            m_FenuView.Focus();
        }

        /// <summary>
        /// Draws the root and restarts the path with only the root name; with no root name or no
        /// data loaded, nothing changes.
        /// </summary>
        void ResetFenuRoot()
        {
            if (m_RootName != null)
            {
                if (FenuDataOk)
                {
                    RenderFenuData(RootName);
                    m_FenuStep.Clear();
                    m_FenuStep.Add(RootName);
                }
            }
        }

        public void m_FenuView_CursorChange(object sender, OBListView.SelectEventArgs e)
        {
            if (CursorChangeEvent != null)
            {
                // Without items there is nothing to report, so the cursor change is not passed on.
                if (m_ActiveData != null && m_ActiveData.Count > 0)
                {
                    SelectFenuArgs eventArgs = new SelectFenuArgs(e.m_SelectItem);
                    // RenderFenuData adds only items with titles, so the view index is mapped.
                    OBFenuListData.ButtonType tempData = m_ActiveData[ViewToDataIndex(e.m_SelectItem)];

                    eventArgs.szFenuTitle = tempData.szTitle;
                    eventArgs.szFenuAction = tempData.szAction;
                    CursorChangeEvent(this, eventArgs);
                }
            }
        }

        public void m_FenuView_DoItemSelect(object sender, OBListView.SelectEventArgs e)
        {
            string NextFenu = null;
            // A non-negative index is a chosen item; its link, if any, names the submenu to open.
            if (e.m_SelectItem >= 0)
            {
                OBFenuListData.ButtonType tempData;
                tempData = m_ActiveData[ViewToDataIndex(e.m_SelectItem)];
                NextFenu = tempData.szLink;
            }
            else
            {
                // A negative index means going back: the previous menu name is taken and the
                // current one is popped. At the root the path is emptied instead, and nothing is
                // redrawn.
                if (m_FenuStep.Count > 1)
                {
                    NextFenu = m_FenuStep[m_FenuStep.Count - 2];
                    m_FenuStep.RemoveAt(m_FenuStep.Count - 1);
                    m_FenuStep.TrimExcess();
                }
                else
                {
                    m_FenuStep.Clear();
                    return;
                }
            }

            if (NextFenu != null)
            {
                // Only forward moves push a name; if going back past the root emptied the path,
                // the root is put back first. Example: after a back press at [main] the path is
                // empty, and choosing an item linked to tools then gives [main, tools].
                if (e.m_SelectItem >= 0)
                {
                    if (m_FenuStep.Count == 0)
                        m_FenuStep.Add(m_RootName);
                    m_FenuStep.Add(NextFenu);
                }
                RenderFenuData(NextFenu);
            }
            else
            {
                // An item with no link is reported to DoItemSelected subscribers with its title
                // and action.
                if (DoItemSelectedEvent != null)
                {
                    SelectFenuArgs eventArgs = new SelectFenuArgs(e.m_SelectItem);
                    OBFenuListData.ButtonType tempData;
                    tempData = m_ActiveData[ViewToDataIndex(e.m_SelectItem)];

                    eventArgs.szFenuTitle = tempData.szTitle;
                    eventArgs.szFenuAction = tempData.szAction;

                    DoItemSelectedEvent(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Finds the position in m_ActiveData of the view's n-th item by counting only items with a
        /// title, because RenderFenuData adds only those. The decrement runs only for titled items,
        /// thanks to the &amp;&amp; short-circuit. Example: for items [A, untitled, B] and view
        /// index 1, A takes the count to 0, the untitled item is skipped, and B matches, so 2 is
        /// returned. Returns -1 when there are too few titled items.
        /// </summary>
        private int ViewToDataIndex(int nViewIndex)
        {
            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                if (m_ActiveData[i].szTitle != null && nViewIndex-- == 0)
                    return i;
            }
            return -1;
        }

        void RenderFenuData(string FenuName)
        {
            if (m_ActiveData != null)
            {
                // The previous list is emptied before the next menu is read in.
                m_ActiveData.Clear();
                m_ActiveData.TrimExcess();
            }
            m_FenuView.Clear();

            m_ActiveData = m_FenuData.ReadFenu(FenuName);
            if (m_ActiveData == null)
                return;

            // Runs backwards so that RemoveAt does not shift items still to be checked. An item
            // whose CanCycle file is missing is removed without its visibility being checked.
            // Otherwise an item is removed when szVisible is exactly "false", in that case.
            for (int i = m_ActiveData.Count - 1; i >= 0; i--)
            {
                OBFenuListData.ButtonType tempData = m_ActiveData[i];
                if (tempData.szMenuFile != null)
                {
                    if (!System.IO.File.Exists(Paths.Res.RePath(@"Common\CanCycle\" + tempData.szMenuFile)))
                    {
                        m_ActiveData.RemoveAt(i);
                        continue;
                    }
                }
                if (tempData.szVisible == "false")
                    m_ActiveData.RemoveAt(i);
            }

            // Pictures are registered in the image pool before items are built, so ImageIndex
            // below can find them.
            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                OBFenuListData.ButtonType tempData = m_ActiveData[i];
                if (tempData.szPicture != null)
                {
                    DataPool.ImagePool.AddImageItem(tempData.szPicture);
                }
            }

            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                OBFenuListData.ButtonType tempData = m_ActiveData[i];
                string strContent = tempData.szTitle;
                if (strContent != null)
                {
                    strContent = strContent.Trim();
                    // A title longer than five characters that starts with STR:: (compared by
                    // Str.Equ) is replaced by the ResMap lookup of the rest; "STR::" on its own is
                    // shown as written.
                    if (strContent.Length > 5)
                    {
                        string strTitleFlag = strContent.Substring(0, 5);
                        string strTitleMessage = strContent.Substring(5, strContent.Length - 5);
                        if (Str.Equ(strTitleFlag, "STR::"))
                            strContent = ResMap.Lookup(strTitleMessage);
                    }
                    OBListView.OBListViewItem temp = new OBListView.OBListViewItem(strContent);

                    temp.ImageIndex = DataPool.ImagePool.ImageIndex(tempData.szPicture);
                    m_FenuView.AddItem(temp);
                }
            }

            m_FenuView.Refresh();
        }
    }
}
