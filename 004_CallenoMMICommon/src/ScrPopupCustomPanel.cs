/*
 * Pop-up screen hosting one extension browser that loads a custom XML page from the common AppData
 * folder. OCB_CustomXml_Load_Page_With_Property parses an action string into a file name, size,
 * position and title flag. It then scales these through ReLayout, shows or hides the title bar and
 * loads the page. OnResize keeps the browser filling the client rectangle, and it is called again
 * after the title bar changes so the browser refits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.IO;

namespace Calleno.MMICommon
{
    public class ScrPopupCustomPanel : ScreenBase
    {

        public OB_Extension OCB_CustomXml;

        public ScrPopupCustomPanel()
        {
            CreateScreen();
        }

        void CreateScreen()
        {

            OCB_CustomXml = new OB_Extension();
            OCB_CustomXml.HStretch = ReLayout.HStretch;
            OCB_CustomXml.VStretch = ReLayout.VStretch;
            OCB_CustomXml.Location = new Point(0, 0);
            // Uses the current size; OnResize refits the browser once ClientSize is set and
            // whenever the title bar changes.
            OCB_CustomXml.Size = new Size(this.Width, this.Height);
            OCB_CustomXml.BorderStyle = BorderStyle.Fixed3D;
            this.ClientSize = ReLayout.Size(400, 400);
            AddBrowserControlIntoScreen(OCB_CustomXml);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle Rect = GetClientRect();
            // Guards against a resize raised before CreateScreen has created the browser.
            if (OCB_CustomXml != null)
            {
                OCB_CustomXml.Location = new Point(Rect.X, Rect.Y);
                OCB_CustomXml.Size = new Size(Rect.Width, Rect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Parses one of three underscore-separated forms, starting from the defaults 400x400 at
        /// (192,100) with the title shown. "a_b.xml" keeps the whole string as the name.
        /// "p.xml_W=300_H=200_T=0" reads keyed values from the end. "my_p.xml_300_200" takes the
        /// last two parts as width and height and rejoins the rest as the name. When an exception
        /// occurs, the numeric values return to their defaults.
        /// </summary>
        void getScreenParameter(string actionContent, ref string fileName,
            ref int width, ref int height, ref int left, ref int top, ref int isShowTitle)
        {
            width = 400;
            height = 400;
            left = 192;
            top = 100;
            isShowTitle = 1;
            fileName = "";

            string[] content = actionContent.Split(new char[] { '_' });
            int contentLength = content.Length;


            try
            {
                // The test is a substring match, so any last part that contains ".xml", in any
                // letter case, selects this form.
                if (content[contentLength - 1].ToUpper().IndexOf(".XML") > -1)
                {
                    fileName = content[0];
                    for (int i = 1; i < contentLength; i++)
                    {
                        fileName = fileName + "_" + content[i];
                    }
                    return;
                }
                else if (content[contentLength - 1].ToUpper().IndexOf("=") > -1)
                {
                    // Walks back from the last part, applying each KEY=value part until it reaches
                    // the first part that contains ".XML"; that part's index ends the file name.
                    // For "p.xml_W=300_H=200_T=0" this sets title 0, height 200 and width 300,
                    // then the name "p.xml".
                    for (int i = contentLength - 1; i >= 0; i--)
                    {
                        if (content[i].ToUpper().IndexOf(".XML") > -1)
                        {
                            fileName = content[0];
                            // When the XML part is the first part, the name is that part alone.
                            if (i < 1)
                            {
                                break;
                            }

                            for (int j = 1; j <= i; j++)
                            {
                                fileName = fileName + "_" + content[j];
                            }
                            break;
                        }

                        // A part that is neither the XML name nor of the form X=value stops the
                        // scan and leaves the file name empty. A one-character part throws here
                        // and falls into the catch.
                        if (content[i][1] != '=')
                        {
                            break;
                        }

                        // Keys are upper-cased, so "w=300" works like "W=300". U and V are
                        // accepted but ignored, and unknown keys are skipped.
                        switch (content[i].ToUpper()[0])
                        {
                            case 'U':
                                break;
                            case 'V':
                                break;
                            case 'W':
                                // Values given as W=, H=, X= and Y= are not scaled by the stretch
                                // here; the caller scales all forms.
                                width = Utility.FastIntParse(content[i].Substring(2));
                                break;
                            case 'H':
                                height = Utility.FastIntParse(content[i].Substring(2));
                                break;
                            case 'X':
                                left = Utility.FastIntParse(content[i].Substring(2));
                                break;
                            case 'Y':
                                top = Utility.FastIntParse(content[i].Substring(2));
                                break;
                            case 'T':
                                isShowTitle = Utility.FastIntParse(content[i].Substring(2));
                                break;
                            default:
                                break;
                        }
                    }

                }
                else
                {
                    // Example: the parts ["my","p.xml","300","200"] give width 300 and height 200,
                    // and joining parts 0 to 1 gives the name "my_p.xml".
                    width = Utility.IntParse(content[contentLength - 2]);
                    height = Utility.IntParse(content[contentLength - 1]);
                    fileName = content[0];
                    for (int i = 1; i < contentLength - 2; i++)
                    {
                        fileName = fileName + "_" + content[i];
                    }
                    return;
                }
            }
            catch
            {
                // The file name is not reset here. Each form assigns it only after the steps that
                // can throw, so it is still empty.
                width = 400;
                height = 400;
                left = 192;
                top = 100;
                isShowTitle = 1;
            }
        }

        public void OCB_CustomXml_Load_Page_With_Property(string XmlName)
        {
            string windowFileName = "";
            int window_width = 0;
            int window_height = 0;
            int window_left = 0;
            int window_top = 0;
            int window_isShowTitle = 0;
            getScreenParameter(XmlName, ref windowFileName, ref window_width, ref window_height,
                ref window_left, ref window_top, ref window_isShowTitle);
            // All three forms pass through ReLayout here, so the stretch applies once.
            this.Size = ReLayout.Size(window_width, window_height);
            this.Location = ReLayout.Point(window_left, window_top);
            // A flag of 0 hides the title bar; any other value shows it and sets the title from
            // the file name. OnResize runs in both cases so the browser refits the new client
            // area.
            if (window_isShowTitle == 0)
            {
                SetTitleBarVisible(false);
                OnResize(new EventArgs());
            }
            else
            {
                SetTitleBarVisible(true);
                OnResize(new EventArgs());
                string title = Disk.File.Name(windowFileName);
                this.PutTitleString(title);
            }
            // The file name is relative to the common AppData folder. An empty name from a failed
            // parse is passed on unchanged.
            OCB_CustomXml.LoadPage_OB_Extension(
                Paths.Res.RePath("\\Common\\AppData\\" + windowFileName), true);
        }
    }
}
