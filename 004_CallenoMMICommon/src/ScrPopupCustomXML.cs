/*
 * Popup that hosts one Scr_CustomXml page and lets an action string choose the page file, popup
 * size, position and title bar. ProcessAction picks out actions with the "POPUPXML_" prefix.
 * getScreenParameter splits the rest into a file name and settings.
 * OCB_CustomXml_Load_Page_With_Property applies size, location and title before loading the page.
 * The child's hints and browser actions are passed upward, and OnResize keeps the child filling
 * the area the base class reports.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ScrPopupCustomXML:ScrPopupBase
    {
        public Scr_CustomXml m_Scr_CustomXml;
        public ScrPopupCustomXML()
        {
            CreateScreen();
            InitFenuActionDic();

        }

        private void InitFenuActionDic()
        {
            // Maps the "DoExitPopup" action name to DoExitPopupScr, which raises the exit-screen
            // event with this popup as sender.
            AddAction("DoExitPopup", new DoActionHandler(DoExitPopupScr));
        }

        private void CreateScreen()
        {
           
            m_Scr_CustomXml = new Scr_CustomXml();
            // 
            // m_Scr_CustomXml
            // 
            this.m_Scr_CustomXml.Location = new System.Drawing.Point(0, 0);
            // Width and Height here are the sizes at construction; OnResize replaces them with the
            // client rectangle once the size changes.
            this.m_Scr_CustomXml.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_Scr_CustomXml.Parent = (Control)this;

            m_Scr_CustomXml.DoPutHint += new DoPutHintEventHandler(m_Scr_CustomXml_DoPutHint);

            m_Scr_CustomXml.DoBrowserAction += new DoBrowserActionEventHandler(m_Scr_CustomXml_DoBrowserAction);
            // Default client area of 400 by 400 design units, scaled through MMIRelay.
            this.ClientSize = MMIRelay.Size(400, 400);
            this.Controls.Add(m_Scr_CustomXml);

        }

        private void DoExitPopupScr(object sender, EventArgs e)
        {
            RaiseExitScreenEvent(this);
        }

        private void m_Scr_CustomXml_DoPutHint(object sender, HintEventArgs e)
        {
            // Hints keep the child as sender.
            RaisePutHint(sender, e);

        }

        private void m_Scr_CustomXml_DoBrowserAction(object sender, ActionEventArgs e)
        {
            // The sender is replaced with this popup, unlike hints, which keep the child as
            // sender.
            RaiseBrowserAction(this, e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The child is laid out before base.OnResize moves the title bar and close button.
            Rectangle rect = GetClientRect();
            if (m_Scr_CustomXml != null)
            {
                m_Scr_CustomXml.Location = new Point(rect.X, rect.Y);
                m_Scr_CustomXml.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        #region 覆寫ScreenBase主要功能


        public override void On_Show(object sender, ActionEventArgs e)
        {
            m_Scr_CustomXml.On_Show(sender, e);
            // Focus is set after the child has run its own On_Show.
            SetChildFocus();
       
        }

        public override void SetChildFocus()
        {
            m_Scr_CustomXml.SetChildFocus();
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // The prefix test ignores case, but the file part is cut from the unchanged text, so
            // its case is kept. Other actions fall through and are ignored.
            bool IsXmlAction = e.Action.ToUpper().StartsWith("POPUPXML_");
            if (IsXmlAction)
            {
                string Filename = e.Action.Substring("POPUPXML_".Length);
                OCB_CustomXml_Load_Page_With_Property(Filename);
                return;

            }
           

        }
         /// <summary>
         /// Parses "name.xml", "name.xml_W=..._H=..." or "name_width_height". Underscores split the
         /// text, so names containing '_' are joined back together. Any failure resets size,
         /// position and title to the defaults (400x400 at 192,100).
         /// </summary>
         private void getScreenParameter(string actionContent,ref string fileName,ref int width,ref int height,ref int left,ref int top,ref int isShowTitle)
        {
            // Defaults are set before parsing, so every early return keeps them for values the
            // text does not give.
            width = 400;
            height = 400;
            left = 192;
            top = 100;
            isShowTitle = 1;
            fileName = "";
            //判斷檔名是否含有 '_', 要移掉
            string[] param = actionContent.Split('_');
            int paramLength = param.Length;
            try
            {
                // When the last piece holds ".xml", the whole text is the file name. For example,
                // "my_page.xml" splits into two pieces, is joined back unchanged and keeps the
                // default size.
                if (param[paramLength - 1].ToUpper().IndexOf(".XML") > -1)
                {// 只有Xml檔名 --> 用預設表格
                    fileName = param[0];
                    for (int i = 1; i < paramLength; i++)
                        fileName += "_" + param[i];

                    return;
                }
                else if (param[paramLength - 1].ToUpper().IndexOf("=") > -1)
                {// 最後一呃字元含有 '='
                    // Walks backwards over "K=value" pieces until one contains ".xml", and
                    // everything up to it becomes the file name. Example
                    // "pop_1.xml_W=300_H=200_T=0": T=0, H=200 and W=300 are read, then piece 1
                    // gives "pop_1.xml", with left and top left at 192 and 100.
                    for (int i = paramLength - 1; i >= 0; i--)
                    {
                        if (param[i].ToUpper().IndexOf(".XML") > -1)
                        {
                            fileName = param[0];
                            for (int j = 1; j <= i; j++)
                                fileName += "_" + param[j];

                            return;
                        }
                        else
                        {
                            // A piece whose second character is not '=' ends parsing with an empty
                            // file name; a one-character piece throws and lands in the catch.
                            if (param[i][1] != '=')
                                return;
                            // The key letter is upper-cased, so "w=300" works like "W=300"; U, V
                            // and unknown letters are skipped.
                            switch (param[i].ToUpper()[0])
                            {
                                case 'U':
                                    break;
                                case 'V':
                                    break;
                                case 'W':
                                    // Values given with W, H, X, Y are used as-is; the caller
                                    // passes them through MMIRelay.
                                    width = Utility.IntParse(param[i].Substring(2));
                                    break;
                                case 'H':
                                    height = Utility.IntParse(param[i].Substring(2));
                                    break;
                                case 'X':
                                    left = Utility.IntParse(param[i].Substring(2));
                                    break;
                                case 'Y':
                                    top = Utility.IntParse(param[i].Substring(2));
                                    break;
                                case 'T':
                                    isShowTitle = Utility.IntParse(param[i].Substring(2));
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                }
                else
                {// 有指定檔案且指定客戶區大小  
                    // With no ".xml" and no '=', the last two pieces are width and height:
                    // "page_300_200" gives "page" at 300 by 200. A single piece has no
                    // second-to-last entry, so it throws into the catch.
                    width = Utility.IntParse(param[paramLength - 2]);
                    height = Utility.IntParse(param[paramLength - 1]);

                    fileName = param[0];
                    for (int i = 1; i < paramLength - 2; i++)
                        fileName += "_" + param[i];

                    return;
                }
            }
            catch
            {
                // The file name is not reset here, but it is still empty, because each branch
                // assigns it just before returning.
                width = 400;
                height = 400;
                left = 192;
                top = 100;
                isShowTitle = 1;
            }
        
        
        }
         /// <summary>
         /// Size and location go through MMIRelay, which scales all of getScreenParameter's forms
         /// once.
         /// </summary>
         public void OCB_CustomXml_Load_Page_With_Property(string XmlName)
         {
             string fileName = "";
             int width = 0, height = 0, left = 0, top = 0, isShowTitle = 0;
             getScreenParameter(XmlName, ref fileName,ref width, ref height, ref left, ref top,ref isShowTitle);
             this.Size = MMIRelay.Size(width, height);
             this.Location = MMIRelay.Point(left, top);
             // Only 0 hides the title bar; any other T value shows it.
             if (isShowTitle == 0)
             {
                 this.SetTitleBarVisible(false);
                 // OnResize runs again because showing or hiding the title bar changes
                 // GetClientRect after the Size setter above has already laid out the child.
                 this.OnResize(new EventArgs());
             }
             else
             {
                 this.SetTitleBarVisible(true);
                 this.OnResize(new EventArgs());
                 // The title is taken from the parsed file name through Disk.File.Name.
                 this.PutTitleString(Calleno.MMICommon.Tools.Disk.File.Name(fileName));
             }
             // The page loads last, after size and title bar are settled; an empty file name from
             // a failed parse is passed on unchanged.
             m_Scr_CustomXml.OCB_CustomXml_Load_Page(fileName);
         
         }



        #endregion
    }
}
