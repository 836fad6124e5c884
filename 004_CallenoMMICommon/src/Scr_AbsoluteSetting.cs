/*
 * Lists the axes in Machine.SerialServo.m_AbsUsageAxesID in pages of eight rows, each with an axis
 * name and a colored status button. The operator can write machine position zero for the axis
 * whose row has focus. On_Show computes the page count, seeds each axis's status from isHomeOK,
 * draws the page, and starts a one-second timer whose ticks recompute statuses and redraw. The
 * status array, the ID list and the drawn rows share one index, and the focused row's number comes
 * from the trailing digits of the last focused component name. On_PreHide turns waiting statuses
 * into set and stops the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Paths = Calleno.MMICommon.Paths;
using Cnc = Calleno.OpenCNC.Cnc;
using Timer = System.Windows.Forms.Timer;
using OCBrowser = Calleno.OpenCNC.Forms.OCBrowser;
using ResMap = Calleno.OpenCNC.ResMap;
using ActionEventArgs = Calleno.OpenCNC.Forms.ActionEventArgs;

namespace Calleno.MMICommon
{
    public class Scr_AbsoluteSetting : ScreenBase
    {
        #region Variable Declaration
        private OCBrowser OCB_AbsoluteSetting;
        private Timer tmr_1000ms;
        /// <summary>
        /// Rows per page; the browser page has components numbered 1 to MAX_Row, such as Lab_Axis_3
        /// and Btn_Status_3.
        /// </summary>
        private const int MAX_Row = 8;
        /// <summary>
        /// Setting a home or a tick that sees home OK moves UNSET to WAITSET. Hiding the screen
        /// turns WAITSET into SET. A tick that sees home not OK returns any state to UNSET.
        /// </summary>
        private enum StatusType
        {
            UNSET = 0,
            WAITSET = 1,
            SET = 2,
        }

        /// <summary>
        /// One status per entry of m_AbsUsageAxesID, at the same index, allocated on the first
        /// show.
        /// </summary>
        private StatusType[] m_AbsAxisStatusList;
        /// <summary>
        /// Makes InitialAxesStatusList allocate the array only once; later shows reuse it at the
        /// size counted on the first show.
        /// </summary>
        private bool IsInitial = false;
        /// <summary>
        /// Page count and current page are both 1-based; the current page keeps its value across
        /// shows.
        /// </summary>
        private int m_nKeepTotalPage = 1;
        private int m_nKeepCurrentPage = 1;
        /// <summary>
        /// Last component that got browser focus; DoSetMachineHome reads the row number after its
        /// last "_".
        /// </summary>
        private string m_strCurrentFocusName = "";
        #endregion

        #region Base virtual function

        /// <summary>
        /// Constructor
        /// </summary>
        public Scr_AbsoluteSetting()
        {
            ScreenName = "Scr_AbsoluteSetting";

            PreLoad();
            InitFenuActionDic();
        }

        /// <summary>
        /// Register the function key actions of this screen
        /// </summary>
        private void InitFenuActionDic()
        {
            // Binds the function-key action names to their handlers.
            AddAction("DoShowAbsHomeSet", new DoActionHandler(DoShowAbsHomeSet));
            AddAction("ExitAbsHomeSet", new DoActionHandler(ExitAbsHomeSet));
        }

        /// <summary>
        /// Function show absolute encoder setting screen
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void DoShowAbsHomeSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, true);
        }

        /// <summary>
        /// Function exit absolute encoder setting screen
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void ExitAbsHomeSet(object sender, EventArgs e)
        {
            // Returns to the previous screen and points the function keys back at the
            // "SerialTunning" menu.
            RaiseBackPreScreen(this, e);
            CustomApi.Fbr_FunctionKey.LinkTo("SerialTunning");
        }

        /// <summary>
        /// Initiate components once
        /// </summary>
        public override void InitComponent()
        {
            // Builds the browser and timer only once; the timer starts disabled and runs only
            // between On_Show and On_PreHide.
            if (isLoaded)
                return;

            OCB_AbsoluteSetting = new Calleno.MMICommon.OBControl.OB_Extension();
            tmr_1000ms = new Timer();

            // Add Browser Control
            AddBrowserControlIntoScreen(OCB_AbsoluteSetting);
            OCB_AbsoluteSetting.HStretch = Tools.ReLayout.HStretch;
            OCB_AbsoluteSetting.VStretch = Tools.ReLayout.VStretch;
            OCB_AbsoluteSetting.Location = new System.Drawing.Point(0, 0);
            OCB_AbsoluteSetting.Size = new System.Drawing.Size(this.Width, this.Height);

            // Inital Timer
            tmr_1000ms.Interval = 1000;
            tmr_1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
            tmr_1000ms.Enabled = false;

            // Focus tracking is required because setting a home depends on the focused component
            // name.
            OCB_AbsoluteSetting.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AbsoluteSetting_OnFocusChanged);

            // Init Screen size
            this.ClientSize = Tools.ReLayout.Size(800, 470);

            // Load Browser Page
            OCB_AbsoluteSetting.LoadPage(Paths.Res.RePath("\\Common\\AppData\\AbsoluteSetting.xml"), true);

        }
        /// <summary>
        /// Relayout the browser when the size of screen was changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = base.GetClientRect();
            // Resizes can arrive before InitComponent has created the browser.
            if (OCB_AbsoluteSetting != null)
            {
                OCB_AbsoluteSetting.Location = new System.Drawing.Point(ClientRect.X, ClientRect.Y);
                OCB_AbsoluteSetting.Size = new System.Drawing.Size(ClientRect.Width, ClientRect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Public override function for caller to do something before show
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // The page count must be known and the statuses filled before UpdatePageContext reads
            // them; the timer starts last so ticks never find an empty status array.
            CalculateTotalPage();
            InitialAxesStatusList();
            UpdatePageContext();

            // set focus
            OCB_AbsoluteSetting.Focus();

            tmr_1000ms.Enabled = true;
        }

        /// <summary>
        /// Receive key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Page Down goes to the next page and Page Up to the previous one, both wrapping at
            // the ends.
            if (e.KeyCode == Keys.Next)
            {
                ChangeCurrentPageUp( false );
            }
            else if (e.KeyCode == Keys.Prior)
            {
                ChangeCurrentPageUp( true );
            }
        }

        /// <summary>
        /// Receive Fenu user action.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            int nSelectIdx , nAbsAxisID ;
            DialogResult dlgRet;
            
            switch( e.Action )
            {
                case "DoSetMachineHome":
                    int nFocusRow ;
                    // For example "Btn_Status_3" gives row 3. A focus name without a numeric
                    // suffix cancels the action.
                    if( !int.TryParse( m_strCurrentFocusName.Substring( m_strCurrentFocusName.LastIndexOf( "_" ) + 1 ) , out nFocusRow ) )
                        break ;
                    // Converts the page row into a list index; page 2, row 3 gives (1 * 8) + 3 - 1
                    // = 10.
                    nSelectIdx = ( m_nKeepCurrentPage - 1 ) * MAX_Row + nFocusRow - 1 ;
                    dlgRet = DialogResult.Yes ;

                    // An axis already waiting or set needs a Yes confirmation before being set
                    // again; an unset axis is set without asking.
                    if( ( m_AbsAxisStatusList[ nSelectIdx ] == StatusType.WAITSET ) || 
                        ( m_AbsAxisStatusList[ nSelectIdx ] == StatusType.SET ) )
                        dlgRet = ShowMessageBox.Show( ResMap.Lookup( "MMI::AbsoluteSetting::QueryUpdateSet" ) ,
                                                      ResMap.Lookup( "MMI::AbsoluteSetting::AbsUpdateTitle" ) ,
                                                      MMI_MessageBox.InputButton.YesNo);

                    if( dlgRet != DialogResult.Yes )
                        break ;
                
                    // Writes position zero for that axis ID, marks it waiting, and redraws the
                    // page.
                    nAbsAxisID = Machine.SerialServo.m_AbsUsageAxesID[ nSelectIdx ] ;

                    SetAbsHome( nAbsAxisID ) ;
                    UpdateAbsAxisStatus( nSelectIdx , StatusType.WAITSET );
                    break;
                case "DoResumeAbsHomeSet":
                    // Resume redraws the page, which writes "True" to Enabled for every shown
                    // status button.
                    UpdatePageContext();
                    break;
                case "DoSuspendAbsHomeSet":
                    // Suspend writes the Enabled property of all eight status buttons, shown or
                    // not.
                    for( int i = 0; i < MAX_Row ; i ++ )
                        OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.Enabled", i + 1 ) ] = "Flase"; ;
                    break;
            }
        }

        /// <summary>
        /// Mark waiting axes as set and stop the timer before the screen hides
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        public override void On_PreHide(object sender, ActionEventArgs e)
        {
            // Waiting axes count as set once the screen hides; stopping the timer keeps ticks from
            // changing statuses while hidden.
            for( int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i ++ ) 
            {
                if( m_AbsAxisStatusList[ i ] == StatusType.WAITSET )
                    m_AbsAxisStatusList[ i ] = StatusType.SET;
            }   

            tmr_1000ms.Enabled = false;
        }
        
        /// <summary>
        /// Focus Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_AbsoluteSetting_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e) 
        {     
            m_strCurrentFocusName = e.ComponentName ;
        }
        #endregion

        #region Private function
        /// <summary>
        /// Calculate all page by amount of axes
        /// </summary>
        private void CalculateTotalPage()
        {
            // Rounds up; 10 axes give 1 + 1 = 2 pages, 16 give 2, and 0 axes give 0 pages.
            m_nKeepTotalPage = Machine.SerialServo.m_AbsUsageAxesID.Count / MAX_Row ;
            m_nKeepTotalPage += Machine.SerialServo.m_AbsUsageAxesID.Count % MAX_Row > 0 ? 1 : 0 ;
        }

        /// <summary>
        /// Change current page up
        /// </summary>
        /// <param name="isPageup"></param>
        private void ChangeCurrentPageUp( Boolean isPageup )
        {
            // Moving back from page 1 wraps to the last page, and moving forward from the last
            // page wraps to page 1.
            if( isPageup )
            {    
                m_nKeepCurrentPage -- ;

                if( m_nKeepCurrentPage < 1 )
                    m_nKeepCurrentPage = m_nKeepTotalPage ;
            }  
            else
            {
                m_nKeepCurrentPage ++ ;

                if( m_nKeepCurrentPage > m_nKeepTotalPage )
                    m_nKeepCurrentPage = 1 ;
            }

            UpdatePageContext() ;
        }

        /// <summary>
        /// Initial Axes Set Status list
        /// </summary>
        private void InitialAxesStatusList()
        {
           if( !IsInitial )
           {
                m_AbsAxisStatusList = new StatusType[ Machine.SerialServo.m_AbsUsageAxesID.Count ] ;
                IsInitial = true ;
           }
                
            // Axis IDs are passed to Machine.Axis minus one. Each axis starts as SET when its home
            // is OK and UNSET otherwise, overwriting any earlier state.
            for( int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i ++ )
            {
                if( Machine.Axis.isHomeOK( Machine.SerialServo.m_AbsUsageAxesID[ i ] -1  ) )
                    m_AbsAxisStatusList[ i ] = StatusType.SET ;
                else
                    m_AbsAxisStatusList[ i ] = StatusType.UNSET ;      
            }
        }
        
        /// <summary>
        /// Update page context
        /// </summary>
        private void UpdatePageContext()
        {
            int nAbsAxisNum = 0 ;

            // Remain amount of table
            nAbsAxisNum = Math.Min( MAX_Row , ( Machine.SerialServo.m_AbsUsageAxesID.Count - ( ( m_nKeepCurrentPage - 1 ) * MAX_Row ) ) ) ;
            
            for( int i = 0 ; i < MAX_Row ; i++ )
            {
                if( nAbsAxisNum > i )
                {
                    // Update Start Axis Index
                    int nStartAxisIdx = ( m_nKeepCurrentPage - 1 ) * MAX_Row + i ;
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Lab_Axis_{0}.Visible", i + 1 ) ] = "True";
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Lab_Axis_{0}.Caption", i + 1 ) ] = Machine.Axis.GetName( Machine.SerialServo.m_AbsUsageAxesID[ nStartAxisIdx ] - 1 , true ) ;
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.Visible", i + 1 ) ] = "True";
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.Enabled", i + 1 ) ] = "True";
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.Caption", i + 1 ) ] =  GetAbsAxisStatus( nStartAxisIdx )  ;
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.BackColor", i + 1 ) ] = GetAbsAxisBackColor( nStartAxisIdx ) ;
                }      
                else // Unused of table 
                {
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Lab_Axis_{0}.Visible", i + 1 ) ] = "Flase"; ;
                    OCB_AbsoluteSetting.ComponentProperty[ String.Format( "Btn_Status_{0}.Visible", i + 1 ) ] = "Flase"; ;
                }  
            }
            // Page caption such as "[2/2]".
            OCB_AbsoluteSetting.ComponentProperty[ "Lab_Page.Caption" ] = String.Format( "[{0}/{1}]" , m_nKeepCurrentPage , m_nKeepTotalPage ); ;
        }

        /// <summary>
        /// Set Machine Home
        /// </summary>
        /// <param name="nAxisID">Axis ID</param>
        private void SetAbsHome( int nAxisID )
        {
            Cnc.NcSetMachinePosition( nAxisID ,0 );
        }

        /// <summary>
        /// Update Abs Axis Status
        /// </summary>
        /// <param name="nAbsAxisNum">Update mark</param>
        /// <param name="tType">status type</param>
        private void UpdateAbsAxisStatus( int nAbsAxisNum , StatusType tType )
        {
            m_AbsAxisStatusList[ nAbsAxisNum ]= tType ;

            UpdatePageContext();
        }

        /// <summary>
        /// Get Abs Axis Status
        /// </summary>
        /// <param name="nAbsAxisNum">corrseponding axis number</param>
        /// <returns>return string</returns>
        private string GetAbsAxisStatus( int nAbsAxisNum )
        {
            // Returns an empty string for indexes below zero or above the axis count; otherwise
            // returns the resource text for the state.
            if( nAbsAxisNum < 0 || nAbsAxisNum > Machine.SerialServo.m_AbsUsageAxesID.Count )               
                return "";

            string strUpdateStatus = "";
            
            switch( m_AbsAxisStatusList[ nAbsAxisNum ] )
            {
                case StatusType.UNSET:
                    strUpdateStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext");
                        break;
                case StatusType.WAITSET:
                    strUpdateStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsWaitSetContext");
                        break;
                case StatusType.SET:
                    strUpdateStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsSetContext");
                        break;
           }

           return strUpdateStatus;
        }

        /// <summary>
        /// Get Abs Axis back color
        /// </summary>
        /// <param name="nAbsAxisNum">corrseponding axis number</param>
        /// <returns>color as "R,G,B"</returns>
        private string GetAbsAxisBackColor( int nAbsAxisNum )
        {
            // Colors are "R,G,B" strings: red for unset, yellow for waiting, green for set.
            if( nAbsAxisNum <0 || nAbsAxisNum > Machine.SerialServo.m_AbsUsageAxesID.Count )
                return "";

            string strAbsAxisBackColor = "";
            
            switch( m_AbsAxisStatusList[ nAbsAxisNum ] )
            {
                case StatusType.UNSET:
                    strAbsAxisBackColor = "255,0,0";
                        break;
                case StatusType.WAITSET:
                    strAbsAxisBackColor = "255,255,0"; 
                        break;
                case StatusType.SET:
                        strAbsAxisBackColor = "0,255,0" ; ;
                        break;
           }

           return strAbsAxisBackColor;
        }

        #endregion

        #region Event Function

        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            // Each second, an axis whose home is OK moves from UNSET to WAITSET while WAITSET and
            // SET stay. An axis whose home is not OK drops to UNSET, and then the current page is
            // redrawn.
            for( int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i ++ ) 
            {
                if( Machine.Axis.isHomeOK( Machine.SerialServo.m_AbsUsageAxesID[ i ] - 1 ) )
                {
                    if( m_AbsAxisStatusList[ i ] == StatusType.UNSET )
                        m_AbsAxisStatusList[ i ] = StatusType.WAITSET ;
                }
                else // AbsAxis no set home , then do this
                {    
                     m_AbsAxisStatusList[ i ] = StatusType.UNSET ;
                }
            }    

            UpdatePageContext();
        }
        #endregion
    }
}
