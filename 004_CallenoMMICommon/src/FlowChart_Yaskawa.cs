/*
 * Specialises FlowChart for one servo vendor's auto-tuning sequence. The constructor queues four
 * steps in order: axis select, limit setting, mode setting and result. Each step names a screen
 * XML, a Fenu, its parameters and return values, and the actions it runs. ExecuteAction handles
 * four vendor actions itself and passes every other action to the base class. StartTun checks with
 * the QueryStartTun callback, switches to auto mode, shows the next step and writes the start
 * command to the servo. CTimerEvent then polls the servo's sequence monitor until it reads 1;
 * StopAutoTuning finally masks three servo registers, reports the status bits and shows the result
 * screen.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    internal class FlowChart_Yaskawa : FlowChart
    {
        /// <summary>
        /// Single-bit flags. StopAutoTuning tests the same bit positions 1 to 4 of the servo status
        /// word directly, and a value of exactly 0x01 means normal completion.
        /// </summary>
        private enum TuningStatus
        {
            NORMAL = 0x01,
            TUNING_FAIL = 0x02,
            OPERATION_ERROR = 0x04,
            INTERRUPT_BY_ABNORMAL = 0x08,
            INERTIA_ESTIMATE_ERROR = 0x10
        }

        /// <summary>
        /// StartTun reads the entry at m_nStep + 1 and its strUsedRetList, so reordering these
        /// steps changes which screen and return values it shows.
        /// </summary>
        public FlowChart_Yaskawa()
        {
            // AT_Step is a value type (its fields are assigned without new), so each Add stores a
            // separate copy, and reusing this local does not disturb earlier entries.
            Calleno.MMICommon.FlowChart.AT_Step tSustep;

            //------------------------- Axis Select Step : define used parameter-------------------------
            tSustep.strScr = "AutoTuning_Home.xml";
            tSustep.strFenu = "ST_AutoTuning_Home";
            tSustep.strParamList = new string[1] { "P1" };
            tSustep.strUsedRetList = null;
            tSustep.strActionList = new string[1] { "CheckAxis" };
            tSustep.nState = Calleno.MMICommon.FlowChart.AT_State.SetAxis;
            m_tStepList.Add(tSustep);

            //------------------------- Set Limit Step : define used parameter --------------------------
            tSustep.strScr = "AutoTuning_SetLimit.xml";
            tSustep.strFenu = "ST_AutoTuning_Limit";
            // The limit step edits P2 to P5. QueryActionParamList splits them into the pairs P2/P4
            // and P3/P5 for the actions SetLimit1 and SetLimit2.
            tSustep.strParamList = new string[4] { "P2", "P3", "P4", "P5" };
            tSustep.strUsedRetList = new string[1] { "R1" };
            tSustep.strActionList = new string[2] { "SetLimit", "CheckLimit" };
            tSustep.nState = Calleno.MMICommon.FlowChart.AT_State.SetLimit;
            m_tStepList.Add(tSustep);

            //---------------------- Move Setting Step : define used parameter ---------------------------
            tSustep.strScr = "AutoTuning_SetMode_1000.xml";
            tSustep.strFenu = "ST_AutoTuning_Mode";
            tSustep.strParamList = new string[2] { "P6", "P7" };
            tSustep.strUsedRetList = new string[3] { "R1", "R3", "R5" };
            // Actions run in this order: both tuning settings are written, then the stroke, then
            // the start position is checked, and only then does tuning start.
            tSustep.strActionList = new string[6] { "WriteType", "WriteMode", "WriteImpulse", "CheckStartPosition", "StartTun", "CheckTunStatus" };
            tSustep.nState = Calleno.MMICommon.FlowChart.AT_State.SetMode;
            m_tStepList.Add(tSustep);

            //---------------------- Move Result Step : define used return value ---------------------------
            tSustep.strScr = "AutoTuning_Result_1000.xml";
            tSustep.strFenu = "ST_AutoTuning_Result";
            // The result step has no parameters or actions; it only displays the return values R1,
            // R3 and R5.
            tSustep.strParamList = null;
            tSustep.strUsedRetList = new string[3] { "R1", "R3", "R5" };
            tSustep.strActionList = null;
            tSustep.nState = Calleno.MMICommon.FlowChart.AT_State.Tunning;
            m_tStepList.Add(tSustep);
        }

        /// <summary>
        /// Only SetLimit1 and SetLimit2 have parameter subsets here; any other action name returns
        /// null.
        /// </summary>
        public override string[] QueryActionParamList(string strAction)
        {
            string[] strParamList = null;

            switch (strAction)
            {
                case "SetLimit1":
                    strParamList = new string[2] { "P2", "P4" };
                    break;
                case "SetLimit2":
                    strParamList = new string[2] { "P3", "P5" };
                    break;
            }

            return strParamList;
        }
        //=================================================================================
        public override Calleno.MMICommon.FlowChart.ErrCode ExecuteAction(string strAction)
        {
            // Every branch of the switch assigns tErrCode, so this initial value is never
            // returned.
            Calleno.MMICommon.FlowChart.ErrCode tErrCode = Calleno.MMICommon.FlowChart.ErrCode.NoSupportAction;

            switch (strAction)
            {
                case "WriteType":
                    //----------------- Write Tunning Type -----------------------
                    tErrCode = WriteData("P6", "Tunning-Type");
                    break;
                case "WriteMode":
                    //------------------ Write Tunning Mode ------------------------
                    tErrCode = WriteData("P7", "Tunning-Mode");
                    break;
                case "WriteImpulse":
                    tErrCode = WriteImpulse();
                    break;
                case "CheckStartPosition":
                    tErrCode = CheckStartPosition();
                    break;
                default:
                    tErrCode = base.ExecuteAction(strAction);
                    break;
            }

            return tErrCode;
        }
        //=================================================================================

        private Calleno.MMICommon.FlowChart.ErrCode WriteImpulse()
        {
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            int nCurResult = (int)GetResultData(2);         //-*- get current decimal point number
            double dCurPosition = Convert.ToDouble(GetParameterData(2));    //-*- get current position
            double dStrokePosition = Convert.ToDouble(GetParameterData(3)); //-*- get stroke position
            double dLimitLength = (double)GetResultData(4);                 //-*- get limit length 
            double dPosPoTime = (double)GetResultData(6);                   //-*- get scan time 
            double dStroke = 0;

            // AxisID from the serial-servo axis info indexes the Machine tables below, while
            // nCurAxis is only the parameter value used to look it up.
            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);
            int nAxisNum = CurAxis.AxisID;

            // The sign of the stroke follows MotionReverse. Example: current position 100 and
            // stroke position 40 give 60 when the axis is not reversed, and -60 when it is.
            if (Machine.Param.MotionReverse[nAxisNum] != 0)
            {
                dStroke = dStrokePosition - dCurPosition;
            }
            else
            {
                dStroke = dCurPosition - dStrokePosition;
            }

            // For rotation axes the linear stroke is replaced. The difference (dLimitLength -
            // dPosPoTime) is truncated by the cast before the division. The count is moved by one:
            // 5 becomes 4, and -5 becomes -4. MotorCircleToScrewDistance then converts it back to
            // a distance.
            if (Machine.Axis.isRotation(nAxisNum))
            {
                int nActualValue = (int)(dLimitLength - dPosPoTime) / (Machine.Axis.Resolution(nAxisNum) * Machine.Axis.FeedbackMultiple(nAxisNum));
                if (nActualValue > 0)
                {
                    nActualValue -= 1;
                }
                else
                {
                    nActualValue += 1;
                }

                dStroke = MotorCircleToScrewDistance(nActualValue, nAxisNum);
            }

            // Scales the stroke to servo units. Example: stroke 60, pitch 10000, 3 decimals,
            // resolution 2500, multiple 4, teeth ratio 1 and gear ratio 1 give 60 / 10 × 2500 × 4
            // = 60000.
            dStroke = (dStroke / (Machine.Axis.Pitch(nAxisNum) / Math.Pow(10, nCurResult))) * Machine.Axis.Resolution(nAxisNum) * Machine.Axis.FeedbackMultiple(nAxisNum) / Machine.Axis.TeethRatio(nAxisNum) * ReadGearRatio(CurAxis);

            // Diameter-type axes receive half the computed stroke.
            if (Machine.Axis.isDiameterType(nAxisNum))
            {
                dStroke = 0.5 * dStroke;
            }

            // When the vendor has no Tunning-STROKE command, nothing is written and the result is
            // NoSupportServo. Convert.ToInt32 rounds the stroke to the nearest integer, with ties
            // to even.
            TunningCommand pCommand = ServoCmdInfo.FindFuncCmd(CurAxis.VendorID, "Tunning-STROKE");
            if (pCommand != null)
            {
                if (!Machine.SerialServo.WriteData(CurAxis.PortID, pCommand.Index, pCommand.SubIndex, Convert.ToInt32(dStroke)))
                {
                    ShowMessageBox.Show("ERROR: Write ServoData\r\n Index = " + pCommand.Index + ", Subindex = " + pCommand.SubIndex);
                    return Calleno.MMICommon.FlowChart.ErrCode.WriteServo;
                }
            }
            else
            {
                return Calleno.MMICommon.FlowChart.ErrCode.NoSupportServo;
            }

            return Calleno.MMICommon.FlowChart.ErrCode.Success;
        }

        /// <summary>
        /// Returns N / D read from the servo when the vendor defines both electronic gear ratio
        /// commands. Otherwise it returns 1 and reads nothing.
        /// </summary>
        private double ReadGearRatio(Machine.SerialServo.AxisInfo CurAxis)
        {
            TunningCommand CmdN, CmdD;
            bool bIsExistN = ServoCmdInfo.FindSpecialCmd(CurAxis.VendorID, "Electronic Gear Ratio (N)", out CmdN);
            bool bIsExistD = ServoCmdInfo.FindSpecialCmd(CurAxis.VendorID, "Electronic Gear Ratio (D)", out CmdD);
            if (bIsExistN)
            {
                if (bIsExistD)
                {
                    int nResultN = 1;
                    int nResultD = 1;

                    Machine.SerialServo.ReadData(CurAxis.PortID, CmdN.Index, CmdN.SubIndex, ref nResultN);
                    Machine.SerialServo.ReadData(CurAxis.PortID, CmdD.Index, CmdD.SubIndex, ref nResultD);

                    return ((double)nResultN / (double)nResultD);
                }
            }

            return 1;
        }

        public override Calleno.MMICommon.FlowChart.ErrCode StartTun()
        {
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);

            Calleno.MMICommon.FlowChart.ErrCode eStatus = Calleno.MMICommon.FlowChart.ErrCode.Success;

            // A false answer from the QueryStartTun callback returns UserAbort without touching
            // the servo.
            bool bResult = m_StateCallFunc(Calleno.MMICommon.FlowChart.AT_State.QueryStartTun, (int)GetParameterData(1), "", "", null);

            if (bResult)
            {
                //------------------------- Switch to Auto Mode -----------------------------------------
                eStatus = SwitchToAutoMode();
                // A failed switch to auto mode returns its error before any screen change or servo
                // write.
                if (eStatus != Calleno.MMICommon.FlowChart.ErrCode.Success)
                {
                    return eStatus;
                }

                //----------------------------- UI Operating ----------------------------------------------
                Calleno.MMICommon.FlowChart.AT_ResultInfo[] strResult = new Calleno.MMICommon.FlowChart.AT_ResultInfo[m_tStepList[m_nStep + 1].strUsedRetList.Length];
                for (int i = 0; i < m_tStepList[m_nStep + 1].strUsedRetList.Length; i++)
                {
                    strResult[i].Name = m_tStepList[m_nStep + 1].strUsedRetList[i];
                    strResult[i].Data = GetData(m_tStepList[m_nStep + 1].strUsedRetList[i]);
                }
                m_StateCallFunc(Calleno.MMICommon.FlowChart.AT_State.StartTun, (int)GetParameterData(1), m_tStepList[m_nStep + 1].strScr, m_tStepList[m_nStep + 1].strFenu, strResult);

                //------------------------ Servo Command : Start Tun -------------------------------------
                TunningCommand pCommand;
                pCommand = ServoCmdInfo.FindFuncCmd(CurAxis.VendorID, "Tunning-Operation");
                // Writing 0x04 to the Tunning-Operation command is the start request. If the write
                // fails, AbortAutoTuning runs first and shows its own message and the result
                // screen, and then the error box below appears.
                if (!Machine.SerialServo.WriteData(CurAxis.PortID, pCommand.Index, pCommand.SubIndex, 0x04))
                {
                    AbortAutoTuning();
                    ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + CurAxis.VendorID + ", State : StartTun");
                    return Calleno.MMICommon.FlowChart.ErrCode.WriteServo;
                }
            }
            else
            {
                return Calleno.MMICommon.FlowChart.ErrCode.UserAbort;
            }

            // On the success path eStatus still holds Success from SwitchToAutoMode.
            return eStatus;
        }

        /// <summary>
        /// 這裏查詢的回傳值不是0x01，則會即時顯示當前執行的狀態（顯示一次）
        /// 只有當查詢到正確的回傳值（0x01）時，才會關閉此timer，並做停止Auto Tuning(StopAutoTuning())的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            //-------- timer event 
            int nData = 0;
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);

            TunningCommand pCommand;
            pCommand = ServoCmdInfo.FindFuncCmd(CurAxis.VendorID, "Tunning-Monitor Sequence");
            Machine.SerialServo.ReadData(CurAxis.PortID, pCommand.Index, pCommand.SubIndex, ref nData);
            // Only the low byte is compared, so for example 0x0301 counts as 0x01.
            nData &= 0xFF;

            if (nData != 0x01)
            {
                //-------- Show Flow Chart (re-show) -------------------------
                m_StateCallFunc(Calleno.MMICommon.FlowChart.AT_State.Tunning, (int)GetParameterData(1), "", "", null);
            }
            else
            {
                StopAutoTuning();
            }
        }

        public override void StopAutoTuning()
        {
            // m_OCB_Timer is disabled first so that no further ticks arrive while this method
            // blocks.
            m_OCB_Timer.Enabled = false;
            int nData = 0;
            int nValue = 0;
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);

            // Blocks the calling thread for 1.5 seconds before the register reads.
            System.Threading.Thread.Sleep(1500);
            // Three read-mask-write passes keep only the masked bits in subindex 0x02 of three
            // registers. Example: 0x1234 & 0x1110 = 0x1010.
            Machine.SerialServo.ReadData(CurAxis.PortID, 0x2140, 0x02, ref nData);
            nData &= 0x1110;
            Machine.SerialServo.WriteData(CurAxis.PortID, 0x2140, 0x02, nData);

            Machine.SerialServo.ReadData(CurAxis.PortID, 0x2160, 0x02, ref nData);
            nData &= 0x1110;
            Machine.SerialServo.WriteData(CurAxis.PortID, 0x2160, 0x02, nData);

            Machine.SerialServo.ReadData(CurAxis.PortID, 0x2408, 0x02, ref nData);
            nData &= 0x0111;
            Machine.SerialServo.WriteData(CurAxis.PortID, 0x2408, 0x02, nData);

            // nValue is the tuning status word that decides the message below.
            Machine.SerialServo.ReadData(CurAxis.PortID, 0x5096, 0x02, ref nValue);
            // When the PLC SBit[0] reads 255, the CNC is reset before the outcome is reported.
            if (Cnc.PLC.SBit[0] == 255)
            {
                Calleno.OpenCNC.Cnc.ResetCNC();
            }

            // Only exactly 0x01 counts as success. For example, 0x03 falls into the error branch
            // and lists only TuningFail, because bit 0 is not examined there.
            if (nValue == 0x01)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            }
            else
            {
                string strErrMsg = "";
                int nFlag = 0;
                // Each set bit from 1 to 4 adds one line, so several failures can be listed
                // together. Example: 0x0A sets bits 1 and 3 and lists TuningFail and
                // InterruptByAbnormal. The restart notice is always appended.
                for (int j = 1; j < 5; j++)
                {
                    nFlag = nValue & (1 << j);
                    if (nFlag > 0)
                    {
                        switch (j)
                        {
                            case 1:
                                strErrMsg += ResMap.Lookup("MMI::AutoTuning::MSG::TuningFail") + "\n";
                                break;
                            case 2:
                                strErrMsg += ResMap.Lookup("MMI::AutoTuning::MSG::OperationErr") + "\n";
                                break;
                            case 3:
                                strErrMsg += ResMap.Lookup("MMI::AutoTuning::MSG::InterruptByAbnormal") + "\n";
                                break;
                            case 4:
                                strErrMsg += ResMap.Lookup("MMI::AutoTuning::MSG::InertiaEstimateErr") + "\n";
                                break;
                        }
                    }
                }

                strErrMsg += ResMap.Lookup("MMI::AutoTuning::MSG::RestartSystem");
                ShowMessageBox.Show(strErrMsg);
            }

            //-------- Show Flow Chart (result) -------------------------
            m_StateCallFunc(Calleno.MMICommon.FlowChart.AT_State.Result, (int)GetParameterData(1), "", "", null);
        }

        /// <summary>
        /// Stops the timer and writes 0 to register 0x5000, subindex 0x02. It then waits 1.5
        /// seconds, reports the abort and shows the result screen. StartTun calls it when the start
        /// command cannot be written.
        /// </summary>
        public override void AbortAutoTuning()
        {
            m_OCB_Timer.Enabled = false;
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);

            Machine.SerialServo.WriteData(CurAxis.PortID, 0x5000, 0x02, 0);

            System.Threading.Thread.Sleep(1500);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));

            //-------- Show Flow Chart (result) -------------------------
            m_StateCallFunc(Calleno.MMICommon.FlowChart.AT_State.Result, (int)GetParameterData(1), "", "", null);
        }

        /// <summary>
        /// Confirms the axis is at the start position (parameter 3) before tuning begins. The same
        /// message and LimitLength code are used for both failures.
        /// </summary>
        private Calleno.MMICommon.FlowChart.ErrCode CheckStartPosition()
        {
            int nCurAxis = (int)GetParameterData(1);        //-*- get current axis
            int nCurResult = (int)GetResultData(2);         //-*- get current decimal point number
            double dStartPosition = Convert.ToDouble(GetParameterData(3));  //-*- get start position (limit 2)
            double dLimitLength = (double)GetResultData(6);                 //-*- get scan time 

            Machine.SerialServo.AxisInfo CurAxis = Machine.SerialServo.GetAxisInfo(nCurAxis);
            int nAxisNum = CurAxis.AxisID;

            // Example: State 123456 with 3 decimals gives 123.456. A start position of 124.0 is
            // 0.544 away and passes, while 125.0 is 1.544 away and fails.
            double dCurPos = Cnc.State[101 + nAxisNum] / Math.Pow(10, nCurResult);
            double dIsRotary = Cnc.DebugVar.Dump(304 + nAxisNum, 1)[0];
            double dScanError = 1;

            // Rotation axes also need the debug value at 304 + axis to equal dLimitLength exactly,
            // as a double comparison.
            if (Machine.Axis.isRotation(nAxisNum))
            {
                if (dIsRotary != dLimitLength)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckAxisPos"));
                    return Calleno.MMICommon.FlowChart.ErrCode.LimitLength;
                }
            }

            if (Math.Abs(dCurPos - dStartPosition) > dScanError)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckAxisPos"));
                return Calleno.MMICommon.FlowChart.ErrCode.LimitLength;
            }

            return Calleno.MMICommon.FlowChart.ErrCode.Success;
        }
    }
}
