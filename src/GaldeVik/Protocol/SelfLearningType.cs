/*
 * Lists the drive's run and self-learning modes. Because no member has an explicit value, they
 * number from NormalRun = 0 to SquareWaveRun = 12, and reordering the members renumbers them.
 */
namespace GaldeVik.Protocol
{
    public enum SelfLearningType
    {
        NormalRun,
        EncoderMicroZeroCorrection,
        EncoderDiffZeroCorrection,
        EncoderWriteInCorrection,
        MotorPolarPairs,
        SampleResistanceCorrection,
        EncoderDiffZeroCorrection2,
        EncoderWriteInCorrection2,
        SinFrequencyScanning,
        AccDecFrequencyScanning,
        IncrementEncoder,
        SinCmdRun,
        SquareWaveRun,
    }
}
