namespace Calleno.MMICommon.Dialog
{
    /// <summary>Focus order of the directory dialog's controls.</summary>
    public enum ECurrentEvent { EvFileList, EvDriverList, EvFileName, EvOkButton, EvCancelButton, EvCurrentEventCount }
}
