/*
 * Parameter numbers and option keys the pages and ParaSingleCtrl compare with. Numbers come from
 * ProtocolParaIndex and the pages' own literals. CP_Visual_* keep the -7/-8 keys the stiffness
 * summary uses. The members no file fixes get negative keys, which match no parameter, so their
 * boxes stay unlinked. CMDChannel and OperationMode values are the option keys of parameters 0x0002
 * and 0x9001 (SubItemsDic[0][(int)value]); nothing in the program fixes them, so they are to be
 * checked against a drive.
 */
namespace GaldeVik.Protocol.ParaCtrl
{
    public enum CMDChannel { PCMonitorCH }

    public enum OperationMode { PositionMode, VelocityMode, TorqueMode }

    /// <summary>
    /// Parameters of the gain adjustment page.
    /// </summary>
    public enum EParaInd
    {
        AutotuneLevel = ProtocolParaIndex.AdjustSetSet,
        PositionRange = ProtocolParaIndex.PosRange,
        StiffnessRatio = ProtocolParaIndex.StiffnessIndex,
        InteriaRatio = ProtocolParaIndex.InertiaRatio,
        GravityTorque = ProtocolParaIndex.GravityCompensation,
        DetectThreshold = ProtocolParaIndex.DetectionThreshold,
    }

    /// <summary>
    /// Parameters of the quick setting pages.
    /// </summary>
    public enum eParaIndex
    {
        CmdChannel = ProtocolParaIndex.CmdChannelIndex,
        CtrlMode = ProtocolParaIndex.ModeParaIndex,
        SelBus = ProtocolParaIndex.BusModeIndex,
        IDNum = ProtocolParaIndex.NodeIndexIndex,
        FrameLostEn = ProtocolParaIndex.FrameDeteEnableIndex,

        PP_Gn11_PosFreq = ProtocolParaIndex.PosKp,
        PP_Gn21_PosFreq = ProtocolParaIndex.PosKp2,
        PV_Gn11_VelFreq = ProtocolParaIndex.VelKp,
        PV_Gn12_VelTi = ProtocolParaIndex.VelTi,
        PV_Gn21_VelFreq = ProtocolParaIndex.VelKp2,
        PV_Gn22_VelTi = ProtocolParaIndex.VelTi2,
        CP_Visual_TargetPos = -7,
        CP_Visual_PosErr = -8,

        TC_Gn13_ItVelFreq = ProtocolParaIndex.CurrKp,
        TC_Gn14_ItVelTi = ProtocolParaIndex.CurrTi,
        TC_IncLim_Max = ProtocolParaIndex.TorqSetMax,
        TC_IncLim_Min = ProtocolParaIndex.TorqSetMin,

        VelCtrl_VFF_SpeedMax = ProtocolParaIndex.VelLimitMax,
        VelCtrl_VFF_SpeedMin = ProtocolParaIndex.VelLimitMin,
        VelCtrl_ABS_MotSpeed = ProtocolParaIndex.MotorMaxSpeedIndex,
        VC_VelLag_Threshold = ProtocolParaIndex.VelLagThreshold,
        VC_VelLag_ErrorFilterTime = ProtocolParaIndex.VelLagErrFilterTm,
        VC_VelOver_Threshold = ProtocolParaIndex.VelOverflowThreshold,
        VC_VelOver_FilterTime = ProtocolParaIndex.VelOverflowFilterTm,
        VC_PosLag_Enable = ProtocolParaIndex.PosLagErrEn,
        VC_PosLag_ErrorFilter = ProtocolParaIndex.PosLagErrThreshold,
        VC_InertiaIDRatio = ProtocolParaIndex.InertiaRatio,

        TorqCtrl = -1,
        VC_VelLag_Enable = -2,
        VC_Fil_SpeedFF = -3,
        VC_Fil_FC_SpeedFF = -4,
        VC_FIL_SpeedFB = -5,
        VC_Fil_FC_SpeedFB = -6,
    }
}
