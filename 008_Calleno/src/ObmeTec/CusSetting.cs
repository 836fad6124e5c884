/*
 * Gives fixed splash settings: white for Back, black for any other colour type, and one fixed logo
 * path.
 */
using System.Drawing;

namespace ObmeTec
{
    /// <summary>
    /// The splash screen's colours and logo.
    /// </summary>
    public class CusSetting
    {
        public enum ClrType { Back, EnableLbl }

        public static Color getColor(ClrType type)
        {
            return (type == ClrType.Back) ? Color.White : Color.Black;
        }

        public static string getLogoFileName()
        {
            return @"\DiskC\Shared\Dotnet\Logo.bmp";
        }
    }
}
