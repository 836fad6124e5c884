namespace Calleno.MMICommon
{
    /// <summary>Shows a help page (CncHelpEventArgs) in the help window, modally.</summary>
    public static class HelpBox
    {
        public static void Show(ScreenBase.CncHelpEventArgs e)
        {
            using (Frm_Help help = new Frm_Help())
            {
                help.HelpNavigate(e);
                help.ShowDialog();
            }
        }
    }
}
