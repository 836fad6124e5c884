/*
 * Computes the phase relation between a base spindle and a synchronized spindle, which CNC
 * parameters 4021 and 4022 select. SetDeltaAngle stores the current offset as a reference in
 * registry variables 10030 to 10032. getSyncStatus reports that reference and the live deviation
 * from it as text.
 */
using System;

namespace Calleno.MMICommon
{
    public class SpindleSync
    {
        public static void SetDeltaAngle()
        {
            if (Machine.Status.isNotReady)
                return;

            double basicPos = 0, syncPos = 0;
            getSyncPosition(ref basicPos, ref syncPos);

            // The sync position is negated when the two spindles' direction parameters differ.
            // Convert.ToInt32 rounds each value to the nearest integer.
            double deltaAngle = getSyncSign() * syncPos - basicPos;

            Calleno.OpenCNC.Cnc.RegistryVar[10030] = Convert.ToInt32(deltaAngle);
            Calleno.OpenCNC.Cnc.RegistryVar[10031] = Convert.ToInt32(basicPos);
            Calleno.OpenCNC.Cnc.RegistryVar[10032] = Convert.ToInt32(syncPos);
        }

        public static void getSyncStatus(ref string strDeltaAngle, ref string strDiffAngle)
        {
            double basicPos = 0, syncPos = 0;
            getSyncPosition(ref basicPos, ref syncPos);

            double deltaAngle = Calleno.OpenCNC.Cnc.RegistryVar[10030];

            int sign = getSyncSign();

            // Raw units are divided by 10 to the power of CtrlPrecision+1 and then wrapped into
            // the range -180 to 180. With precision 3, a raw difference of 1,900,000 gives 190,
            // which is shown as -170.000. The reference is shown divided by 1000.
            double fDiffAngle = (sign * syncPos - basicPos - deltaAngle) / Math.Pow(10, Machine.Param.CtrlPrecision + 1);
            while (fDiffAngle < -180) fDiffAngle += 360;
            while (fDiffAngle > 180) fDiffAngle -= 360;

            strDeltaAngle = (deltaAngle / 1000.0d).ToString("0.000");
            strDiffAngle = fDiffAngle.ToString("0.000");
        }

        private static int getSyncSign()
        {
            int basicSpdId = 0;
            int SyncSpdId = 0;
            int sign = 0;
            getSyncSpindleNum(ref basicSpdId, ref SyncSpdId, ref sign);
            return sign;
        }

        private static void getSyncPosition(ref double basicPos, ref double syncPos)
        {
            int basicSpdId = 0;
            int SyncSpdId = 0;
            int temp = 0;
            getSyncSpindleNum(ref basicSpdId, ref SyncSpdId, ref temp);

            int[] SpindlePostion = Calleno.OpenCNC.Cnc.PLC.RRegister.Dump(761, 6);

            // An ID of 0 leaves the position at 0; IDs 1 to 6 pick PLC R registers 761 to 766.
            if (basicSpdId > 0)
                basicPos = SpindlePostion[basicSpdId - 1];

            if (SyncSpdId > 0)
                syncPos = SpindlePostion[SyncSpdId - 1];
        }

        private static void getSyncSpindleNum(ref int basicSpdId, ref int syncSpdId, ref int sign)
        {
            basicSpdId = Calleno.OpenCNC.Cnc.Param[4021];
            syncSpdId = Calleno.OpenCNC.Cnc.Param[4022];

            int basicDirBit = Calleno.OpenCNC.Cnc.Param[1860 + basicSpdId];
            int SyncDirBit = Calleno.OpenCNC.Cnc.Param[1860 + syncSpdId];

            if (basicDirBit != SyncDirBit)
                sign = -1;
            else
                sign = 1;
        }
    }
}
