/*
 * Implements a scrollable list control that draws its items itself, either as one text line per
 * row split into tab-separated columns (render type 1) or as a grid of image tiles with captions
 * (render type 2). Items are kept in m_RenderData, and the cursor is held both as a flat index
 * m_Index and as a screen position, where m_Index = (m_TopRow + m_Row) * m_Cols + m_Col. Mouse and
 * key handlers change m_Index, then IndexControl clamps it, scrolls m_TopRow, redraws only the
 * cells that changed and raises CursorChange. The scroll bar feeds m_TopRow back through its
 * ValueChanged handler. ChangeLayout, which OnResize runs, must set m_Rows, m_Cols and m_TotalRows
 * before anything is drawn.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    public class OBListView : OBGraphBase
    {
        /// <summary>
        /// Hidden until the rows needed exceed the rows that fit; its Value mirrors m_TopRow.
        /// </summary>
        private VScrollBar m_VSBar;
        /// <summary>
        /// Height of one text line, measured in ChangeLayout; it is the row height in list mode and
        /// the caption strip height in tile mode.
        /// </summary>
        private int m_FontHeight;
        /// <summary>
        /// Can fall outside the item range right after key or mouse input; IndexControl clamps it
        /// to 0 through Count - 1.
        /// </summary>
        public int m_Index;
        /// <summary>
        /// Equals ceil(item count / m_Cols), so 7 items in 3 columns need 3 rows.
        /// </summary>
        private int m_TotalRows = 0;
        private int m_Row = 0;
        private int m_Col = 0;
        /// <summary>
        /// Index of the item row shown at the top of the control; m_Row counts from here.
        /// </summary>
        private int m_TopRow = 0;
        /// <summary>
        /// Cursor position from the last IndexControl, used to un-highlight the old cell and to
        /// detect movement.
        /// </summary>
        private int m_PreRow = 0;
        private int m_PreCol = 0;
        private int m_PreTopRow = 0;
        private int m_Rows;
        private int m_Cols;
        /// <summary>
        /// Set on a key press while Ctrl is held; with MultiSelected on, clicks then mark items as
        /// Selected.
        /// </summary>
        private bool m_ControlPress = false;
        /// <summary>
        /// Set when a key is released without Ctrl; the next IndexControl uses it to clear all
        /// marks.
        /// </summary>
        private bool m_ControlCancel = false;
        /// <summary>
        /// 1 draws text rows, 2 draws image tiles; other values fill cells but draw neither text
        /// nor images.
        /// </summary>
        private int m_RenderType = 2;
        private int m_RowHeight;
        private int m_ColWidth;
        private bool m_ShowHeadColumn;
        private bool m_MultiSelected;
        private Color m_SelForeColor;
        private Color m_SelBackColor;

        /// <summary>
        /// List order defines each item's flat index; AddItem writes that position into the item's
        /// Index.
        /// </summary>
        private List<OBListViewItem> m_RenderData = new List<OBListViewItem>();
        private List<ViewColumnSet> m_ColumnDatas = new List<ViewColumnSet>();

        /// <summary>
        /// Layout fields stay at these defaults until ChangeLayout runs: tile mode, 120 by 50 pixel
        /// tiles, one column.
        /// </summary>
        public OBListView()
        {
            m_VSBar = new VScrollBar();
            m_VSBar.ValueChanged += new EventHandler(m_VSBar_ValueChanged);
            m_VSBar.Visible = false;
            Controls.Add(m_VSBar);
            m_SelForeColor = Color.White;
            m_SelBackColor = Color.Blue;
            m_ColWidth = 120;
            m_RowHeight = 50;
            m_Cols = 1;
            m_RenderType = 2;
        }

        public Color SelForeColor
        {
            get { return m_SelForeColor; }
            set { m_SelForeColor = value; }
        }

        public Color SelBackColor
        {
            get { return m_SelBackColor; }
            set { m_SelBackColor = value; }
        }
        public bool MultiSelected
        {
            get { return m_MultiSelected; }
            set { m_MultiSelected = value; }
        }
        /// <summary>
        /// A new value is only applied at the next ChangeLayout, for example on resize.
        /// </summary>
        public int RenderType
        {
            get { return m_RenderType; }
            set { m_RenderType = value; }
        }
        public int ColWidth
        {
            get { return m_ColWidth; }
            set { m_ColWidth = value; }
        }

        public int RowHeight
        {
            get { return m_RowHeight; }
            set { m_RowHeight = value; }
        }
        public bool SetHeadColumn
        {
            get { return m_ShowHeadColumn; }
            set { m_ShowHeadColumn = value; }
        }
        // clear all item from OBListView
        public void Clear()
        {
            m_RenderData.Clear();
            m_RenderData.TrimExcess();
            m_TotalRows = 0;
            m_TopRow = 0;
            m_Row = 0;
            m_Col = 0;
            m_PreRow = 0;
            m_PreCol = 0;
            m_PreTopRow = 0;
            m_VSBar.Visible = false;
            // Refresh draws the empty background and recomputes m_Index as 0 from the reset
            // position.
            Refresh();
        }
        // add a column for OBListView,name it, set it`s width and alignment, give another set name for it
        public void AddColumn(string Col_Name, int Width, EAlignment Align, string Caption)
        {
            ViewColumnSet m_Column = new ViewColumnSet();
            m_Column.Name = Col_Name;
            m_Column.Width = Width;
            m_Column.Alignment = Align;
            m_Column.Caption = Caption;
            // Columns keep their order, and each column's left edge is the sum of the widths
            // before it.
            m_ColumnDatas.Add(m_Column);
        }
        #region override

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Example: width 400, ColWidth 120 and height 300, RowHeight 50 give 3 columns and 6 rows;
        /// 20 items need ceil(20 / 3) = 7 rows, so the scroll bar is shown.
        /// </summary>
        protected override void ChangeLayout()
        {
            base.ChangeLayout();
            m_VSBar.Size = new Size(15, Height);
            m_VSBar.Location = new Point(Width - 15, 0);
            SizeF size = new SizeF();
            size = gxOff.MeasureString("Object", Font);
            m_FontHeight = (int)size.Height;
            // List mode overwrites RowHeight and ColWidth so each item becomes one text line
            // across the full width.
            if (m_RenderType == 1)
            {
                m_RowHeight = m_FontHeight;
                m_ColWidth = Width;
                m_Cols = 1;
            }
            if (m_RenderType == 2)
            {
                m_Cols = (int)Math.Floor((double)Width / (double)m_ColWidth);
            }
            m_Rows = Height / m_RowHeight;
            // Skipped when the control is narrower than one tile, which avoids dividing by zero
            // columns.
            if (m_Cols > 0)
            {
                m_TotalRows = (int)Math.Ceiling((double)m_RenderData.Count / (double)m_Cols);
                m_VSBar.Maximum = m_TotalRows;
                // The bar is only ever shown here; Clear is what hides it again.
                if (m_Rows < m_TotalRows)
                {
                    m_VSBar.Visible = true;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Layout runs first so Refresh draws with the new row and column counts.
            ChangeLayout();
            Refresh();
            base.OnResize(e);
        }

        protected override void OnParentChanged(EventArgs e)
        {
        }
        /// <summary>
        /// Refresh sets m_Index to the highlighted tile and reports that through CursorChange. It does not
        /// move m_Row, m_Col or m_TopRow.
        /// </summary>
        public override void Refresh()
        {
            DrawScreen();
            // Computed after DrawScreen because DrawScreen may pull m_Row back onto the last row.
            m_Index = (m_TopRow + m_Row) * m_Cols + m_Col;
            if (CursorChange != null)
            {
                CursorChange(this, new SelectEventArgs(m_Index));
            }
            base.Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Example: a click at (250, 120) with 120 by 50 tiles, 3 columns and m_TopRow 2 gives
            // column 2, row 2 and index (2 + 2) * 3 + 2 = 14.
            int CursorCol = e.X / m_ColWidth;
            int CursorRow = e.Y / m_RowHeight;
            m_Index = (m_TopRow + CursorRow) * m_Cols + CursorCol;
            // An index past the last item is not marked, but IndexControl still clamps the cursor
            // onto the last item.
            if (m_ControlPress && m_MultiSelected && m_Index < m_RenderData.Count)
            {
                OBListViewItem SelectData = m_RenderData[m_Index];
                SelectData.Selected = true;
                m_RenderData[m_Index] = SelectData;
            }
            IndexControl();
            // Focus is taken so later arrow keys reach OnKeyDown.
            this.Focus();
            base.OnMouseDown(e);

        }
        protected override void OnDoubleClick(EventArgs e)
        {
            // Reports the index set by the mouse-down that began the double-click.
            if (DoItemSelect != null)
            {
                DoItemSelect(this, new SelectEventArgs(m_Index));
            }
            base.OnDoubleClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!e.Control)
            {
                // Releasing any key without Ctrl held flags the marks for clearing; the clearing
                // happens at the next IndexControl.
                m_ControlCancel = true;
            }
            base.OnKeyUp(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Control)
            {
                m_ControlPress = true;
            }
            // Moves are flat index steps: Up and Down move one row of m_Cols, Prior and Next move
            // a screen (3 columns by 6 rows gives 18), and Left at column 0 goes to the previous
            // row's last item.
            switch (e.KeyCode)
            {
                case Keys.Home:
                    m_Index = 0;
                    break;
                case Keys.Up:
                    m_Index-= m_Cols;
                    break;
                case Keys.Down:
                    m_Index+= m_Cols;
                    break;
                case Keys.Left:
                    m_Index--;
                    break;
                case Keys.Right:
                    m_Index++;
                    break;
                case Keys.Prior:
                    m_Index-= m_Rows * m_Cols;
                    break;
                case Keys.Next:
                    m_Index+= m_Rows * m_Cols;
                    break;
                case Keys.Enter:
                    if (DoItemSelect != null)
                    {
                        DoItemSelect(this, new SelectEventArgs(this.m_Index));
                    }
                    break;
                // Both keys report -1 instead of an item index.
                case Keys.Escape:case Keys.Back :
                    if (DoItemSelect != null)
                    {
                        DoItemSelect(this, new SelectEventArgs(-1));
                    }
                    break;
                // These keys are consumed without moving the cursor, End included.
                case Keys.IMEConvert :
                    break;
                case Keys.IMENonconvert :
                    break;
                case Keys.IMEAccept :
                    break;
                case Keys.IMEModeChange :
                    break;
                case Keys.Space :
                    break;
                case Keys.End :
                    break;
            }
            // Runs for every key, unlisted ones too, so a pending Ctrl release is processed here.
            IndexControl();
            base.OnKeyDown(e);
        }
        #endregion
        #region DrawMethod
        /// <summary>
        /// Repaints every visible cell unhighlighted, row by row, then repaints the cursor cell
        /// highlighted on top of it.
        /// </summary>
        public void DrawScreen()
        {
            int ir;
            int jc;
            // Nothing is drawn until the drawing surface gxOff exists.
            if (gxOff == null)
            {
                return;
            }
            if (DrawTool.m_BackBrush != null)
            {
                DrawTool.m_BackBrush.Color = BackColor;
            }
            Rectangle rBack = new Rectangle(0, 0, Width, Height);
            this.gxOff.FillRectangle(DrawTool.m_BackBrush, rBack);
            if (m_RenderData.Count <= 0)
            {
                return;
            }
            for (ir = 0; ir < m_Rows; ir++)
            {
                // Stops at the last item row; the inner check stops inside a partly filled last
                // row.
                if (m_TopRow + ir >= m_TotalRows)
                {
                    break;
                }
                for (jc = 0; jc < m_Cols; jc++)
                {
                    if ((m_TopRow + ir) * m_Cols + jc >= m_RenderData.Count)
                    {
                        break;
                    }
                    DrawItem((m_TopRow+ir)*m_Cols +jc, ir, jc, 0);
                }
            }
            // Pulls the cursor back onto the last item row after the list has shrunk, so the
            // highlight is drawn on an existing row.
            if (m_TopRow + m_Row >= m_TotalRows)
            {
                m_Row = m_TotalRows - m_TopRow - 1;
            }
            DrawItem((m_TopRow + m_Row) * m_Cols + m_Col, m_Row, m_Col, 1);
            m_DrawBackgnd = true;
            Invalidate();

        }
        /// <summary>
        /// Draws item Index into the visible cell (row, col); select 1 draws it highlighted. An
        /// item whose Selected flag is set is always drawn highlighted.
        /// </summary>
        private void DrawItem(int Index, int row, int col, int select)
        {
            OBListViewItem Data = m_RenderData[Index];
            // Colors are reassigned from the control's current colors on every call, so color
            // property changes show at the next draw.
            if (DrawTool.m_SelPen != null)
            {
                DrawTool.m_SelPen.Color = SelBackColor;
            }
            if (DrawTool.m_BackBrush != null)
            {
                DrawTool.m_BackBrush.Color = BackColor;
            }
            if (DrawTool.m_ForeBrush != null)
            {
                DrawTool.m_ForeBrush.Color = ForeColor;
            }
            if (DrawTool.m_SelBackBrush != null)
            {
                DrawTool.m_SelBackBrush.Color = SelBackColor;
            }
            if (DrawTool.m_SelForeBrush != null)
            {
                DrawTool.m_SelForeBrush.Color = SelForeColor;
            }
            if (Data.Selected)
            {
                select = 1;
            }
            Rectangle rect;
            Rectangle rect2;
            Rectangle rect3;
            // Tile cells are 20 pixels narrower than the column, so ColWidth 120 gives a 100 pixel
            // wide tile at x = 2 + 120 * col.
            if (m_RenderType == 1)
            {
                rect = new Rectangle(2 + m_ColWidth * col, 2 + m_RowHeight * row, m_ColWidth - 2, m_RowHeight);
            }
            else
            {
                rect = new Rectangle(2 + m_ColWidth * col, 2 + m_RowHeight * row, m_ColWidth - 20, m_RowHeight);
            }
            
                Bitmap bmp;
                if (select == 0)
                {
                    this.gxOff.FillRectangle(DrawTool.m_BackBrush, rect);
                    if (m_RenderType == 1)
                    {
                        DrawLineText(0, 2 + m_RowHeight * row, Data.ItemText);
                    }
                    if (m_RenderType == 2)
                    {
                        this.gxOff.DrawString(Data.ItemText, this.Font, DrawTool.m_ForeBrush, (float)rect.X, (float)rect.Y + rect.Height - m_FontHeight);
                        // The image area is the cell inset by 4 pixels, minus the caption strip; a
                        // 50 pixel row with 15 pixel text leaves 50 - 8 - 15 = 27 pixels of image
                        // height.
                        rect2 = new Rectangle(rect.X + 4, rect.Y + 4, rect.Width - 8, rect.Height - 8 - m_FontHeight);
                        // A negative ImageIndex means no image; an item whose ImageIndex was never
                        // set keeps 0 and shows the first pool image if the pool has one.
                        if (Data.ImageIndex >= 0 && Data.ImageIndex < DataPool.ImagePool.m_ImageList.Count)
                        {
                            bmp = DataPool.ImagePool.m_ImageList[Data.ImageIndex];
                            rect3 = new Rectangle(0, 0, bmp.Width, bmp.Height);
                            // The whole bitmap is scaled into rect2.
                            gxOff.DrawImage(DataPool.ImagePool.m_ImageList[Data.ImageIndex], rect2, rect3, GraphicsUnit.Pixel);
                            bmp = null;
                        }
                    }
                }
                else
                {
                    if (m_RenderType == 1)
                    {
                        this.gxOff.FillRectangle(DrawTool.m_SelBackBrush, rect);
                        DrawLineText(1, 2 + m_RowHeight * row, Data.ItemText);
                    }
                    if (m_RenderType == 2)
                    {
                        this.gxOff.FillRectangle(DrawTool.m_BackBrush, rect);
                        rect2 = new Rectangle(rect.X + 4, rect.Y + 4, rect.Width - 8, rect.Height - 8 - m_FontHeight);
                        if (Data.ImageIndex >= 0 && Data.ImageIndex < DataPool.ImagePool.m_ImageList.Count)
                        {
                            bmp = DataPool.ImagePool.m_ImageList[Data.ImageIndex];
                            rect3 = new Rectangle(0, 0, bmp.Width, bmp.Height);
                            gxOff.DrawImage(DataPool.ImagePool.m_ImageList[Data.ImageIndex], rect2, rect3, GraphicsUnit.Pixel);
                            bmp = null;
                        }
                        // Highlighted tiles get an outline around the image area and a filled
                        // caption strip with the caption drawn in the selection color.
                        gxOff.DrawRectangle(DrawTool.m_SelPen, rect.X, rect.Y, rect.Width - 2, rect.Height - m_FontHeight);
                        this.gxOff.FillRectangle(DrawTool.m_SelBackBrush, rect.X, rect.Y + rect.Height - m_FontHeight, rect.Width, m_FontHeight);
                        this.gxOff.DrawString(Data.ItemText, this.Font, DrawTool.m_SelForeBrush, (float)rect.X, (float)rect.Y + rect.Height - m_FontHeight);
                    }
                }
        }
        /// <summary>
        /// Returns the text's x offset inside a column, keeping 2 pixel margins. With a 100 pixel
        /// column and 40 pixel text, Center gives (100 - 4 - 40) / 2 = 28 and Right gives 100 - 2 -
        /// 40 = 58. Text wider than the column minus 4, and any Left alignment, gets 2.
        /// </summary>
        private int StringLocate(string DisString, int ColumnWidth, EAlignment Align)
        {
            SizeF LocSize=new SizeF();
            int posX = 2;
            LocSize = this.gxOff.MeasureString(DisString, this.Font);

            if (Align ==EAlignment.Center&&LocSize.Width <= ColumnWidth - 4)
            {
                posX = (ColumnWidth - 4 - (int)LocSize.Width) / 2;
            }
            if (Align == EAlignment.Right && LocSize.Width <= ColumnWidth - 4)
            {
                posX = ColumnWidth - 2 - (int)LocSize.Width;
            }
            return posX;
        }

        // Draw string into Graph, Select :1 current line Select state ,0 current line unSelect state
        private void DrawStringToGraph(string D_String,int select,RectangleF StringRect)
        {
            if (select == 0)
            {
                this.gxOff.DrawString(D_String, this.Font, DrawTool.m_ForeBrush, StringRect);
            }
            else
            {
                this.gxOff.DrawString(D_String, this.Font, DrawTool.m_SelForeBrush, StringRect);
            }
        }
        /// <summary>
        /// Each column takes the text up to the next tab. When no tab remains, or the text starts
        /// with a tab, the rest goes into the current column and drawing stops, so "A\tB" in three
        /// columns leaves the third empty. Text past the last column's tab is not drawn.
        /// </summary>
        private void DrawLineText(int select, float PosY, string m_DrawText)
        {
            RectangleF rect;
            string line=m_DrawText;
            ViewColumnSet m_ViewCol;
            string stringLine;
            int position;
            int i;
            // Running left edge of the current column, advanced by each column's width.
            int colWidth = 0;
            int LocatePos;
            for (i = 0; i < m_ColumnDatas.Count; i++)
            {
                m_ViewCol = m_ColumnDatas[i];
                if (line != null)
                {
                    position = line.IndexOf("\t");
                }
                else
                {
                    position = 0;
                }
                if (position > 0)
                {
                    stringLine = line.Substring(0,position);
                    line = line.Substring(position + 1, line.Length-position-1);
                    LocatePos = StringLocate(stringLine, m_ViewCol.Width, m_ViewCol.Alignment);
                    rect = new RectangleF((float)(colWidth+LocatePos), PosY,(m_ViewCol.Width-4), m_RowHeight);
                    DrawStringToGraph(stringLine, select, rect);
                }
                else
                {
                    LocatePos = StringLocate(line, m_ViewCol.Width, m_ViewCol.Alignment);
                    rect = new RectangleF((float)(colWidth + LocatePos), PosY, (m_ViewCol.Width - 4), m_RowHeight);
                    DrawStringToGraph(line, select, rect);
                    break;
                }
                colWidth +=m_ViewCol.Width;
            }
            // With no columns defined, the whole text is drawn in a single span as wide as the
            // control.
            if (m_ColumnDatas.Count <= 0)
            {
                if (m_RenderType == 2)
                {
                    LocatePos = StringLocate(line, Width, EAlignment.Center);
                }
                else
                {
                    LocatePos = StringLocate(line, Width, EAlignment.Left);
                }
                rect = new RectangleF((float)(colWidth + LocatePos), PosY, (Width - 4), m_RowHeight);
                DrawStringToGraph(line, select, rect);
            }
        }
        #endregion
        /// <summary>
        /// Carries the item index, or -1 when Escape or Back was pressed.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            public int m_SelectItem;
            public SelectEventArgs(int SelectItem)
            {
                m_SelectItem = SelectItem;
            }
        }
        public class OBListViewItem
        {
            public string ItemText;
            public int Index;
            public int ImageIndex;
            /// <summary>
            /// Marked items are drawn highlighted until IndexControl clears the marks.
            /// </summary>
            public bool Selected;
            public OBListViewItem()
            { 
            }
            public OBListViewItem(string DataText)
            {
                this.ItemText = DataText;
            }
        }
        public class ViewColumnSet
        {
            public String Name;
            public int Width;
            public EAlignment Alignment;
            public String Caption;
            public ViewColumnSet()
            { 
            }
        }
        public enum EAlignment
        {
            Left=0,
            Right=1,
            Center=2
        }
        #region IndexControl
        /// <summary>
        /// Applies a new m_Index in this order: clear pending multi-select marks, clamp the index,
        /// find its row, scroll if needed, notify, redraw the fewest cells, then store the position
        /// for next time.
        /// </summary>
        public void IndexControl()
        {
            int jc;
            int ir;
            // Acts only after Ctrl was pressed and then released with MultiSelected on; setting
            // m_PreTopRow to -1 forces the full redraw below so the cleared marks disappear.
            if (m_ControlCancel && m_MultiSelected)
            {
                m_ControlCancel = false;
                if (m_ControlPress)
                {
                    m_ControlPress = false;
                    for (jc = 0; jc < m_RenderData.Count; jc++)
                    {
                        OBListViewItem SelectData = m_RenderData[jc];
                        SelectData.Selected=false;
                        m_RenderData[jc] = SelectData;
                        m_PreTopRow = -1;
                    }
                }
            }
            // Applied before the empty check, so m_Index is 0 even when there are no items.
            if (m_Index < 0)
            {
                m_Index = 0;
            }
            if (m_RenderData.Count <= 0)
            {
                return;
            }
            if (m_Index >= m_RenderData.Count)
            {
                m_Index = m_RenderData.Count  - 1;
            }
            // Example: index 14 with 3 columns lies in row 4.
            ir = (int)Math.Floor((double)m_Index / (double)m_Cols);
            if (ir >= m_TotalRows)
            {
                ir = m_TotalRows - 1;
            }
            if (ir >= m_TopRow && ir < m_TopRow + m_Rows)
            {
                m_Row = ir - m_TopRow;
                m_Col = m_Index - ir * m_Cols;
            }
            if (ir < m_TopRow)
            {
                // A single step up scrolls by one row; a larger jump scrolls a screen, never below
                // 0. Example: m_TopRow 10, 6 rows, PageUp from the top row gives row 4, m_TopRow 4
                // and m_Row 0.
                if (m_TopRow - ir == 1)
                {
                    m_TopRow--;
                }
                else
                {
                    m_TopRow = m_TopRow-m_Rows;
                    if (m_TopRow < 0)
                    {
                        m_TopRow = 0;
                    }
                }
                m_Row = ir - m_TopRow;
                m_Col = m_Index - ir * m_Cols;
            }

            if (ir >= m_TopRow + m_Rows)
            {
                // Scrolls by one row only when the cursor moves from the bottom row to the next
                // row (m_TopRow 0, m_Row 5, Down gives m_TopRow 1); otherwise it jumps a screen.
                if (ir == m_TopRow + m_Rows && m_Row == m_Rows - 1)
                {
                    m_TopRow++;
                }
                else
                {
                    m_TopRow = m_TopRow +m_Rows;
                }
                m_Row = ir - m_TopRow;
                m_Col = m_Index - ir * m_Cols;
            }
            // CursorChange fires only when the screen position differs from the last call.
            if (m_PreCol != m_Col || m_PreRow != m_Row || m_PreTopRow != m_TopRow)
            {
                if (CursorChange != null)
                {
                    CursorChange(this, new SelectEventArgs(m_Index));
                }
            }
            if (m_TopRow != m_PreTopRow)
            {
                // Setting Value raises ValueChanged when the value changes, and the handler also
                // redraws and syncs m_PreTopRow before the full redraw here.
                m_VSBar.Value = m_TopRow;
                DrawScreen();
            }
            else
            {
                if (m_Row != m_PreRow)
                {
                    // The old cell is drawn unhighlighted before the new one, so only one
                    // highlight stays on the page.
                    DrawItem((m_TopRow + m_PreRow) * m_Cols + m_PreCol, m_PreRow, m_PreCol, 0);
                    DrawItem((m_TopRow + m_Row) * m_Cols + m_Col, m_Row, m_Col, 1);
                }
                else
                {
                    if (m_Col != m_PreCol)
                    {
                        DrawItem((m_TopRow + m_PreRow) * m_Cols + m_PreCol, m_PreRow, m_PreCol, 0);
                        DrawItem((m_TopRow + m_Row) * m_Cols + m_Col, m_Row, m_Col, 1);
                    }
                }
            }
            m_PreCol = m_Col;
            m_PreRow = m_Row;
            m_PreTopRow = m_TopRow;
            this.Invalidate();
        }
        #endregion
        #region InterFunction
        /// <summary>
        /// Updates row count and scroll range but does not redraw; Refresh shows the new item.
        /// </summary>
        public void AddItem(OBListViewItem AddData)
        {
            AddData.Index = m_RenderData.Count;
            m_RenderData.Add(AddData);
            m_TotalRows = (int)Math.Ceiling((double)m_RenderData.Count / (double)m_Cols);
            m_VSBar.Maximum = m_TotalRows;
            m_VSBar.Minimum = 0;
            if (m_Rows < m_TotalRows)
            {
                m_VSBar.Visible = true;
            }
        }
        #endregion
        #region ProcessEvent
        /// <summary>
        /// Scrolling with the bar moves the top row while m_Row and m_Col stay, so the highlight
        /// stays on the same screen cell over a different item. m_Index is not recomputed here.
        /// Syncing m_PreTopRow stops the next IndexControl from treating the move as a new scroll.
        /// </summary>
        private void m_VSBar_ValueChanged(object sender, EventArgs e)
        {
            m_TopRow = m_VSBar.Value;
            DrawScreen();
            m_PreTopRow = m_TopRow;
            Invalidate();
        }
        #endregion
        #region self_ProcessEvent
        public delegate void DoItemSelectEventHandler(object sender, SelectEventArgs e);
        /// <summary>
        /// Raised on Enter and double-click with the cursor index, and on Escape or Back with -1.
        /// </summary>
        public event DoItemSelectEventHandler DoItemSelect;
        public delegate void CursorChangeEventHandler(object sender, SelectEventArgs e);
        /// <summary>
        /// Raised when IndexControl moves the cursor and on every Refresh.
        /// </summary>
        public event CursorChangeEventHandler CursorChange;
        #endregion
    }
}
