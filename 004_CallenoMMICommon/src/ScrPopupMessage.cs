/*
 * Fixed-size white pop-up without a close button that shows status text in one label;
 * UpdateMessage replaces the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

public class ScrPopupMessage : Calleno.MMICommon.ScreenBase
{
    Label Lab_Message;

    public ScrPopupMessage()
    {
        CreateScreen();
    }

    void CreateScreen()
    {
        CloseButtonVisible = false;

        SetPopupbase(true);

        Lab_Message = new Label();
        Lab_Message.Location = ReLayout.Point(0, 0);
        Lab_Message.Size = ReLayout.Size(600, 216);
        Lab_Message.BackColor = Color.White;
        Lab_Message.ForeColor = Color.Black;
        Lab_Message.Font = new Font(Calleno.MMICommon.MMIConfig.DefAppFontType,
            12.0f * (float)Calleno.MMICommon.MMIConfig.ScreenStretch, FontStyle.Regular);


        this.BackColor = Color.White;
        // Before scaling, the client area is 600 by 194 (220 minus 26).
        this.ClientSize = ReLayout.Size(600, 220 - 26);

        this.Controls.Add(Lab_Message);
    }

    protected override void OnResize(EventArgs e)
    {
        Rectangle Rect = GetClientRect();
        if (Lab_Message != null)
        {
            // Places the label 10 scaled units from the left edge, with its top 20 scaled units
            // above the vertical middle, so short text sits near the centre.
            Lab_Message.Location = new Point(
                Rect.X + (int)(10 * Calleno.MMICommon.MMIConfig.ScreenStretch),
                Rect.Y + Rect.Height / 2 - (int)(20 * Calleno.MMICommon.MMIConfig.ScreenStretch));
            Lab_Message.Size = new Size(
                Rect.Width - (int)(10 * Calleno.MMICommon.MMIConfig.ScreenStretch), 
                Rect.Height + (int)(10 * Calleno.MMICommon.MMIConfig.ScreenStretch));

        }
        base.OnResize(e);
    }

    public void UpdateMessage(string MessageStr)
    {
        Lab_Message.Text = MessageStr;
        // Update repaints at once, so the new text appears even if the UI thread stays busy before
        // it returns to its message loop.
        this.Update();
    }
}
