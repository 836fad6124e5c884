/*
 * Shows a paged grid of parameters from a ParamGroup and ParamSpec by writing captions, input
 * storage, ranges and colors into named OCBrowser components. FillData fills one page starting at
 * m_nTopRow and then calls FillPageNo to refresh the page counter. JumpToParamNo and OnEditorClose
 * move m_nTopRow and refill the grid. OnFocusChanged reads the row number out of the focused
 * component name and moves the highlight with ChangeRowColor, which restores the previous row
 * using the colors read from the XML. Grid rows are numbered from 1, while m_nTopRow is the
 * zero-based position of the first parameter on the page.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon {
    public class NormalParamDisplay : ParamDisplayBase {

        /// <summary>
        /// Grid row (1-based) that was highlighted last, so ChangeRowColor can restore it when
        /// focus moves.
        /// </summary>
        private int m_nPreFocusRow = 1;

        /// <summary>
        /// Restore colors for unfocused rows, read from the XML file in the constructor; any empty
        /// value falls back to a fixed string.
        /// </summary>
        private string m_OCB_NoForeColor = "";
        private string m_OCB_NoBackColor = "";
        private string m_OCB_TitleForeColor = "";
        private string m_OCB_TitleBackColor = "";

        public NormalParamDisplay ( string xmlFile, OCBrowser OCB )
            : base ( xmlFile, OCB ) {
            // Row Number
            string strRepeat = CustomApi.GetXmlAttributeValue ( xmlFile,
                                                                "Grid",
                                                                "Repeat" );
            // Rows per page keep the base value unless the XML Grid element has a non-empty Repeat
            // attribute.
            if ( strRepeat.Length != 0 ) {
                m_nRowsPerPage = Utility.IntParse ( strRepeat );
            }

            m_OCB_NoForeColor = CustomApi.GetXmlNodeSubValue ( xmlFile,
                                                               "Lab_ParamNo",
                                                               "ForeColor" );
            m_OCB_NoBackColor = CustomApi.GetXmlNodeSubValue ( xmlFile,
                                                               "Lab_ParamNo",
                                                               "BackColor" );
            m_OCB_TitleForeColor = CustomApi.GetXmlNodeSubValue ( xmlFile,
                                                                  "Lab_ParamTitle",
                                                                  "ForeColor" );
            m_OCB_TitleBackColor = CustomApi.GetXmlNodeSubValue ( xmlFile,
                                                                  "Lab_ParamTitle",
                                                                  "BackColor" );
            if ( m_OCB_NoForeColor.Length == 0 ) {
                m_OCB_NoForeColor = "128,0,0";
            }
            if ( m_OCB_NoBackColor.Length == 0 ) {
                 m_OCB_NoBackColor = "255,255,0";
            }
            if ( m_OCB_TitleForeColor.Length == 0 ) {
                m_OCB_TitleForeColor = "128,128,128";
            }
            if ( m_OCB_TitleBackColor.Length == 0 ) {
                m_OCB_TitleBackColor = "255,255,0";
            }
        }

        public override void Show ( ) {
            // Total row count is refreshed on every Show, so page math in FillData and FillPageNo
            // uses the current group size.
            m_nTotalRows = ParamGroup.Paramsize;

            // With no parameters, every grid row is reset to the restore colors so no highlight
            // stays on an empty page.
            if ( m_nTotalRows == 0 ) {
                // Close Page
                for ( int i = 1; i <= m_nRowsPerPage; i++ ) {
                     ChangeRowColor ( i, 0 );
                }
            }

            base.Show ( );
        }

        public override void FillData ( ) {
            // Without a group or spec there is nothing to map, so the grid is left as it is.
            if ( ParamGroup == null || ParamSpec == null ) {
                return;
            }

            try {
                string strRow;
                int nDataIndex;
                string strParamTitle;
                for ( int i = 1; i <= m_nRowsPerPage; i++ ) {
                    strRow = i.ToString ( );
                    // Grid row i shows the parameter at position m_nTopRow + i - 1; for example,
                    // with 10 rows per page and m_nTopRow 20, row 3 shows IndexArray[22], if that
                    // is below m_nTotalRows.
                    if ( m_nTopRow + i <= m_nTotalRows ) {
                        nDataIndex = ParamGroup.IndexArray [ m_nTopRow + i - 1 ];
                        strParamTitle = ParamGroup.GetParamTitle ( ParamSpec [ nDataIndex ] );
                        // The group-specific title is preferred; the spec title is used when the
                        // group returns null.
                        if ( strParamTitle == null ) {
                            strParamTitle = ParamSpec [ nDataIndex ].Title;
                        }

                        // Show display
                        m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].Caption" ] =
                            ParamSpec [ nDataIndex ].No.ToString ( );
                        m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].Caption" ] =
                            strParamTitle;

                        // The input is bound to the storage name "P" plus the parameter number.
                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].InputStorage" ] =
                            "P" + ParamSpec [ nDataIndex ].No.ToString ( );

                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].InputRange" ] =
                            ParamGroup.GetParamRange ( ParamSpec [ nDataIndex ] );

                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].Enabled" ] = "True";
                    }
                    // 超過第幾頁Parameter就為空
                    else {
                        // Rows past the last parameter are blanked and disabled so they cannot be
                        // edited.
                        m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].Caption" ] = "";
                        m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].Caption" ] = "";
                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].InputRange" ] = "";
                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].InputStorage" ] = "";                       
                        m_OCB.ComponentProperty [ "ParamGrid.Inp_Param[" + strRow + "].Enabled" ] = "False";
                    }
                }
            } catch {
                // On any exception the page counter is not refreshed, because the return skips
                // FillPageNo.
                ShowMessageBox.Show ( "Error: SysParam => FillParamData" );
                return;
            }

            FillPageNo ( );
        }

        public override void FillPageNo ( ) {
            // Pages are rounded up; for example, 25 rows at 10 per page give 2 full pages plus 1
            // partial page, so 3 pages.
            int totalPages = m_nTotalRows / m_nRowsPerPage;
            if ( m_nTotalRows % m_nRowsPerPage != 0 ) {
                totalPages++;
            }

            string strProp = m_OCB.ComponentProperty [ "lbl_TotalPageNumber.Visible" ];
            if ( Str.Equ ( strProp, "TRUE" ) ) {
                m_OCB.ComponentProperty [ "lbl_TotalPageNumber.Caption" ] = totalPages.ToString ( );
            }
            strProp = m_OCB.ComponentProperty [ "Inp_ParamPageNo.Visible" ];
            if ( Str.Equ ( strProp, "TRUE" ) ) {
                // The current page is 1-based; m_nTopRow 20 at 10 per page shows page 3.
                m_OCB.ComponentValue [ "Inp_ParamPageNo" ] = m_nTopRow / m_nRowsPerPage + 1;
                m_OCB.ComponentProperty [ "Inp_ParamPageNo.InputRange" ] = "1~" + totalPages;
            }
        }

        public override void JumpToParamNo ( int paramNo ) {
            int indexOfData = -1, indexOfArray = -1;

            // 找到參數的位置
            bool bIsFind = ParamGroup.isParamExist ( paramNo, ref indexOfData, ref indexOfArray );

            // If the parameter have not found, do nothing.
            if ( !bIsFind ) {
                return;
            }

            // 將焦點調整到相對應的位置
            m_nTopRow = indexOfData / m_nRowsPerPage * m_nRowsPerPage;
            // Both values come from the position found; for example, position 23 at 10 per page
            // gives m_nTopRow 20 and focus row 4.
            m_nFocusRow = indexOfData % m_nRowsPerPage + 1;

            SetGridFocusTo ( m_nFocusRow, 1 );
            // FillData runs after focus is set, so the grid shows the page that holds the focused
            // row.
            FillData ( );
        }

        public override void OnFocusChanged ( OCBrowser.BrowserEventArgs e ) {
            m_FocusComponent = e.ComponentName;

            //Grid左起第一欄,
            //0為未定義, 1~20是編號
            //編號=m_nTopRow+右邊數字
            int nFocusIndexStart = m_FocusComponent.IndexOf ( "[" );
            // A component name without an index is not a grid row; the last highlight is cleared,
            // but m_nPreFocusRow is kept.
            if ( nFocusIndexStart < 0 ) {
                ChangeRowColor ( m_nPreFocusRow, 0 );
                return;
            }

            // The text between '[' and the last character is read as the row number, so
            // "ParamGrid.Inp_Param[3]" gives "3"; this expects the name to end with ']'.
            string feedback = m_FocusComponent.Substring ( nFocusIndexStart + 1,
                                                           m_FocusComponent.Length - nFocusIndexStart - 2 );

            int row = Utility.FastIntParse ( feedback );
            ChangeRowColor ( m_nPreFocusRow, row );
            m_nFocusRow = row;
            m_nPreFocusRow = row;
        }

        public override bool OnRequestEdit ( ) {
            // The page number input can always be edited; other components use the base rule.
            if ( m_FocusComponent == "Inp_ParamPageNo" ) {
                return true;
            } else {
                return base.OnRequestEdit ( );
            }
        }

        public override void OnEditorClose ( ) {
            string strProp = m_OCB.ComponentProperty [ "Inp_ParamPageNo.Visible" ];
            if ( Str.Equ ( strProp, "TRUE" ) ) {
                // Same round-up page count as in FillPageNo.
                int totalPages = m_nTotalRows / m_nRowsPerPage;
                if ( m_nTotalRows % m_nRowsPerPage != 0 ) {
                    totalPages++;
                }

                string Page = m_OCB.ComponentProperty [ "Inp_ParamPageNo.Value" ];
                try {
                    int value = Utility.IntParse ( Page );
                    // The entered page is clamped into 1..totalPages; for example, 7 with 3 pages
                    // becomes 3, giving m_nTopRow 20 at 10 per page.
                    if ( value <= 0 ) {
                        value = 1;
                    }
                    if ( value > totalPages ) {
                        value = totalPages;
                    }
                    // The grid is refilled only when the page actually changes.
                    if ( m_nTopRow != ( value - 1 ) * m_nRowsPerPage ) {
                        m_nTopRow = ( value - 1 ) * m_nRowsPerPage;
                        FillData ( );
                    }
                } catch {
                    // If the entry cannot be parsed, the input shows the current page again.
                    m_OCB.ComponentValue [ "Inp_ParamPageNo" ] = m_nTopRow / m_nRowsPerPage + 1;
                }
            }
        }

        /// <summary>
        /// Only the row is used; col is ignored because each grid row has a single input.
        /// </summary>
        protected override void SetGridFocusTo ( int row, int col ) {
            m_OCB.SetFocusTo ( string.Format ( "ParamGrid.Inp_Param[{0}]", row.ToString ( ) ) );
        }

        private void ChangeRowColor ( int oldRow, int newRow ) {
            string strRow;
            // Row 0 means no row, so either part can be skipped; the old row gets the XML restore
            // colors and the new row gets fixed values.
            if ( oldRow != 0 ) {
                strRow = oldRow.ToString ( );
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].ForeColor" ] = m_OCB_NoForeColor;
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].BackColor" ] = m_OCB_NoBackColor;
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].ForeColor" ] = m_OCB_TitleForeColor;
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].BackColor" ] = m_OCB_TitleBackColor;
            }
            if ( newRow != 0 ) {
                strRow = newRow.ToString ( );
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].ForeColor" ] = "128,0,0";
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamNo[" + strRow + "].BackColor" ] = "255,255,0";
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].ForeColor" ] = "128,128,128";
                m_OCB.ComponentProperty [ "ParamGrid.Lab_ParamTitle[" + strRow + "].BackColor" ] = "255,255,0";
            }
        }

    }
}
