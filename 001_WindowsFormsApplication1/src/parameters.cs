namespace WindowsFormsApplication1
{
    // One machine parameter of the PC tool's grid: its CNC parameter number and legal range.
    public class parameters
    {
        public int M_param;
        private int min, max;

        public parameters(int seq, int paramNo, int def, int min, int max, string desc)
        {
            M_param = paramNo;
            this.min = min;
            this.max = max;
        }

        // > 0 when the value lies outside [min, max]
        public int isillegal(int value)
        {
            return value < min || value > max ? 1 : 0;
        }
    }
}
