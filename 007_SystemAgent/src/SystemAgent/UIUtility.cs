using System.Drawing;

namespace SystemAgent
{
    /// <summary>
    /// Fonts and colours shared by the wizard pages.
    /// </summary>
    public class UIUtility
    {
        public class _Font
        {
            public static readonly Font Arial_11 = new Font("Arial", 11F, FontStyle.Regular);
            public static readonly Font Arial_12 = new Font("Arial", 12F, FontStyle.Regular);
            public static readonly Font Arial_12B = new Font("Arial", 12F, FontStyle.Bold);
            public static readonly Font Arial_14 = new Font("Arial", 14F, FontStyle.Regular);
        }

        public class _Color
        {
            public static readonly Color PageBack = Color.FromArgb(220, 220, 220);
        }
    }
}

namespace SystemAgent.UI
{
    /// <summary>
    /// Some pages name the utility as UI.UIUtility.
    /// </summary>
    public class UIUtility : SystemAgent.UIUtility
    {
    }
}
