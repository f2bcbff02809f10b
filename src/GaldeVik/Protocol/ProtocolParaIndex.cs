/*
 * Maps each drive setting to a fixed 16-bit parameter address, used by the tool when reading and
 * writing settings. Addresses are grouped by their leading hex digit: 0x1xxx motor data, 0x2xxx
 * encoder, 0x3xxx brake, direction and current sampling, 0x4xxx current loop and filters, 0x5xxx
 * speed loop, 0x6xxx position loop and tuning, 0x7xxx digital I/O, 0x8xxx motion profiles, and
 * 0x9xxx and 0xAxxx mode, fault and version data. Every value is a const ushort, so it must fit 0
 * to 0xFFFF, and it is copied into calling code when that code is compiled. Callers must therefore
 * be rebuilt after any address changes.
 */
namespace GaldeVik.Protocol
{
    public static class ProtocolParaIndex
    {
        /// <summary>
        /// ModeParaIndex and CmdRepeatIndex sit in the 0x9xxx block with the fault records, not
        /// beside the other communication settings at 0x00xx and 0x01xx.
        /// </summary>
        public const ushort ModeParaIndex = 0x9001;
        public const ushort CmdChannelIndex = 0x0002;
        public const ushort NodeIndexIndex = 0x0102; //node index
        public const ushort CmdLanguageIndex = 0x0004;
        public const ushort CmdRepeatIndex = 0x9002; //Repeat send command flag
        /// <summary>
        /// The bus settings are at 0x0101, 0x0102 and 0x0104.
        /// </summary>
        public const ushort BusModeIndex = 0x0101;
        public const ushort FrameDeteEnableIndex = 0x0104;

        /// <summary>
        /// Motor identity uses 0x100x; the motor ratings below run without gaps from 0x1101 to
        /// 0x110C.
        /// </summary>
        public const ushort MotorBrandEEPInd = 0x1001;
        public const ushort MotorTypeIDEEPInd = 0x1002;
        /// <summary>
        /// The brake timings use 0x3002 to 0x3004 in the same 0x3xxx block as MotorDir (0x310B) and
        /// the current-sampling settings (0x310D, 0x310E).
        /// </summary>
        public const ushort BreakOpenDelayIndex = 0x3002;
        public const ushort BreakLockDelayIndex = 0x3003;//break lock delay
        public const ushort BreakTimeingIndex = 0x3004;//break effect timeout
        public const ushort MotorRPIndex = 0x1101;
        public const ushort MotorRCIndex = 0x1102;
        public const ushort MotorStaticCurrIndex = 0x1103;
        public const ushort MotorRSpeedIndex = 0x1104;
        public const ushort MotorMaxSpeedIndex = 0x1105;
        public const ushort MotorPolePairsIndex = 0x1106;
        public const ushort MotorTnIndex = 0x1107;
        public const ushort MotorResistorSInd = 0x1108;
        public const ushort MotorDIIndex = 0x1109;
        public const ushort MotorQIIndex = 0x110A;
        public const ushort MotorInertiaIndex = 0x110B;
        public const ushort MotorKeIndex = 0x110C;
        public const ushort MotorDir = 0x310B;
        /// <summary>
        /// The digital inputs run from 0x7001 to 0x7005, and EmergencyNO continues at 0x7006; the
        /// outputs start a separate run at 0x7101.
        /// </summary>
        public const ushort InputDI1 = 0x7001;
        public const ushort InputDI2 = 0x7002;
        public const ushort InputDI3 = 0x7003;
        public const ushort InputDI4 = 0x7004;
        public const ushort InputDI5 = 0x7005;
        public const ushort EmergencyNO = 0x7006;

        public const ushort OutputDO1 = 0x7101;
        public const ushort OutputDO2 = 0x7102;
        public const ushort OutputDO3 = 0x7103;
        public const ushort OutputDO4 = 0x7104;
        /// <summary>
        /// The encoder settings are in 0x20xx. EncoderFaultEnableIndex is in 0x21xx, and
        /// ResPolePairsIndex (0x2008) is declared after EncoderPosAngle (0x2007).
        /// </summary>
        public const ushort EncoderBrandIndex = 0x2001;
        public const ushort EncoderSingleResIndex = 0x2002;
        public const ushort EncoderMultiResIndex = 0x2003;
        public const ushort ABZEncoderPulseIndex = 0x2004;
        public const ushort FreDivPulseIndex = 0x2005;
        public const ushort EncoderPosAngle = 0x2007;
        public const ushort EncoderFaultEnableIndex = 0x2101;
        public const ushort ResPolePairsIndex = 0x2008;

        /// <summary>
        /// The velocity profile uses 0x800x and the position profile uses 0x810x, each ordered
        /// speed, acceleration, deceleration.
        /// </summary>
        public const ushort VelTypeIndex = 0x8001;
        public const ushort VelAccIndex = 0x8002;
        public const ushort VelDecIndex = 0x8003;

        public const ushort PosVelocityIndex = 0x8101;
        public const ushort PosAccIndex = 0x8102;
        public const ushort PosDecIndex = 0x8103;
        /// <summary>
        /// The position-loop gains are at 0x6001, 0x6002 and 0x6004. The lag-error and limit
        /// settings follow at 0x600B to 0x600F.
        /// </summary>
        public const ushort PosKpre = 0x6002;
        public const ushort PosKp = 0x6001;
        public const ushort PosKp2 = 0x6004;
        public const ushort PosLagErrEn = 0x600B;
        public const ushort PosLagErrThreshold = 0x600C;
        public const ushort PosLimitEn = 0x600D;
        public const ushort PosLimitMax = 0x600E;
        public const ushort PosLimitMin = 0x600F;

        /// <summary>
        /// The speed-loop gains start at 0x5001, the second gain set at 0x5004, and the limit and
        /// lag checks at 0x5012.
        /// </summary>
        public const ushort VelLimitMax = 0x5012;
        public const ushort VelLimitMin = 0x5013;
        public const ushort VelKp = 0x5001;
        public const ushort VelTi = 0x5002;

        public const ushort VelKp2 = 0x5004;
        public const ushort VelTi2 = 0x5005;

        public const ushort VelLagThreshold = 0x5014;
        public const ushort VelLagErrFilterTm = 0x5015;

        public const ushort VelOverflowThreshold = 0x5016;
        public const ushort VelOverflowFilterTm = 0x5017;
        public const ushort VelOverflowCheckEn = 0x5018;


        public const ushort CurrKp = 0x4001;
        public const ushort CurrTi = 0x4002;
        /// <summary>
        /// TorqForwardEn is in the speed-loop block (0x5010), not beside CurrKp and CurrTi at
        /// 0x400x.
        /// </summary>
        public const ushort TorqForwardEn = 0x5010;
        public const ushort TorqSetMax = 0x4009;
        public const ushort TorqSetMin = 0x400A;

        /// <summary>
        /// paraTime1 and paraTime2 hold the same addresses as TorqSetMax and TorqSetMin, so an
        /// access through either name reaches the same drive parameter.
        /// </summary>
        public const ushort paraTime1 = 0x4009;
        public const ushort paraTime2 = 0x400A;

        /// <summary>
        /// The fault-record entries are consecutive, from 0x9118 to 0x911A.
        /// </summary>
        public const ushort FaultSaveSel = 0x9118;
        public const ushort FaultCode = 0x9119;
        public const ushort FaultTime = 0x911A;
        public const ushort CurrentFrqIndex = 0x310D; //current sampling frequency
        public const ushort CurrentAdjustModeIndex = 0x310E;

        //software version
        public const ushort VersionSoftW = 0xA00B;
        //hardware version
        public const ushort VersionHardW = 0xA00C;

        public const ushort TorqSpeedLimitIndex = 0x400E;//Speed limit during torque control
        /// <summary>
        /// TorqFeedForCoef and TorqFeedForFilter have the same values as
        /// TorqueFeedforwardCoefficient and TorqueFeedforwardFilteringTime further down.
        /// </summary>
        public const ushort TorqFeedForCoef = 0x500E;//Torque feedforward coefficient
        public const ushort TorqFeedForFilter = 0x500F;//Torque feedforward filter time
        /// <summary>
        /// The tuning addresses in 0x63xx hold inertia and stiffness data. The gain-adjustment mode
        /// settings are in 0x64xx.
        /// </summary>
        public const ushort InertiaRatio = 0x6301; //Load inertia ratio
        public const ushort FeedForFilter = 0x6003;//Speed feedforward filter time
        public const ushort SmoothTimeC = 0x6013;//Position command smoothing time constant
        public const ushort StiffnessIndex = 0x6302; //stiffness index
        public const ushort TuneModeSetIndex = 0x6401;//Gain adjustment mode setting
        public const ushort IntertiaSwitch = 0x6304; // Load inertia ratio switch
        public const ushort InteriaResult = 0x6307;//Load inertia identification result



        public const ushort GainAdLinkSwitch = 0x6402;//Gain adjustment association switch
        //notch filter
        public const ushort TorTime = 0x4101;//Filter time constant of current command
        public const ushort GravityCompensation = 0x501E;//Gravity load compensation value
        public const ushort ViscosityCompensation = 0x5024;//Viscosity compensation value
        public const ushort TorTime2 = 0x4102;
        /// <summary>
        /// Each notch filter uses three consecutive addresses in the order frequency, width, depth.
        /// The first notch starts at 0x4107, so the fourth starts at 0x4107 + 3×3 = 0x4110.
        /// </summary>
        public const ushort ThirdNotchFrequency = 0x410D;
        public const ushort ThirdNotchWidth = 0x410E;
        public const ushort ThirdNotchDeepth = 0x410F;
        public const ushort FourthNotchFrequency = 0x4110;
        public const ushort FourthNotchWidth = 0x4111;
        public const ushort FourthNotchDeepth = 0x4112;
        public const ushort PseudoDifferentialCoefficient = 0x5007;//pseudo differential coefficient
        //Torque feedforward
        public const ushort TorqueFeedforwardCoefficient = 0x500E;//Torque feedforward coefficient
        public const ushort TorqueFeedforwardFilteringTime = 0x500F;//Torque feedforward filtering time

        //2nd gain adjustment

        public const ushort SecondGainModeSet = 0x6310;//second gain adjustment method setting
        public const ushort GainSwitchCondition = 0x6311;
        public const ushort GainSwitchDelayTime = 0x6312;//Gain switching delay time
        public const ushort GainSwitchLevel = 0x6313;
        public const ushort GainSwitchDelay = 0x6314;
        public const ushort PosGainSwitchTime = 0x6315;//Position gain switching time

        //self-tuning of servo gain

        public const ushort MaxRange = 0x6406;
        public const ushort MinRange = 0x6407;
        public const ushort AdjustSetSet = 0x6404;//auto tune set
        public const ushort RunDir = 0x6405;
        public const ushort RunCycleTimes = 0x6406;
        /// <summary>
        /// PosRange belongs to the 0x600x position-loop block, although it is listed with the
        /// auto-tune settings.
        /// </summary>
        public const ushort PosRange = 0x600A;
        public const ushort AdjustMaxSpeed = 0x6408;
        public const ushort AutoAdjustMode = 0x6403;//auto tune mode

        // encoder 
        public const ushort EncoNum = 0x2002;

        /// <summary>
        /// The numerator and denominator sit at the adjacent addresses 0x6015 and 0x6016.
        /// </summary>
        public const ushort ElectroicGearsMo = 0x6015;//electronic gear molecule
        public const ushort ElectroicGearDeno = 0x6016;//electronic gear denominator


        /// <summary>
        /// Vibration detection occupies 0x4103 to 0x4106, directly before the first notch at
        /// 0x4107.
        /// </summary>
        public const ushort VibrationDetection = 0x4104;
        public const ushort DetectionThreshold = 0x4103;//Vibration detection threshold
        public const ushort VibrationFre1 = 0x4105;  // vibration frequency
        public const ushort VibrationFre2 = 0x4106;

        public const ushort FirstNotchFre = 0x4107;//First notch frequency
        public const ushort FirstNotchWidth = 0x4108;//First notch width
        public const ushort FirstNotchDepth = 0x4109;//First notch depth

        /// <summary>
        /// Lower-case hex digits give the same number, so 0x410a is 0x410A, right after
        /// FirstNotchDepth.
        /// </summary>
        public const ushort SecondNotchFre = 0x410a;//Second notch frequency
        public const ushort SecondNotchWidth = 0x410b;//Second notch width
        public const ushort SecondNotchDepth = 0x410c;//Second notch depth




        public const ushort MediumFreVibrationSuppression = 0x5109;//Medium frequency vibration suppression selection


        /// <summary>
        /// The suppression frequency is at 0x510A and the gain at 0x510C.
        /// </summary>
        public const ushort MediumFreVibSupFre = 0x510A;//Medium frequency vibration suppression frequency
        public const ushort MediumFreVibSupGain = 0x510C;//Medium frequency vibration suppression gain

        public const ushort LowFreVibrationSuppression = 0x6210;//low frequency vibration suppression
        /// <summary>
        /// The low-frequency frequency is at 0x6215, five addresses after its selection at 0x6210.
        /// </summary>
        public const ushort LowFreVibSupFre = 0x6215;//low frequency vibration suppression frequency

    }
}
