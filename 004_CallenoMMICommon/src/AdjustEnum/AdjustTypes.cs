/*
 * The adjustment kinds, and the states passed to ConfirmResult callbacks.
 */
namespace Calleno.MMICommon.AdjustEnum
{
    public enum EAdjustType { NotSupport, SpindleAccDec, SpindlePositioning, SpindleTapping, BallBar }

    public enum EAdjustState { AD_SUCCESS, AD_FAIL, AD_ABORT }
}
