/*
 * One stiffness preset: the gains written when the user picks a stiffness level. Frequencies and
 * integral times marked in tenths are shown multiplied by 0.1.
 */
namespace GaldeVik.GeneralService
{
    public class StiffnessInfo
    {
        /// <summary>Position loop gain 1, in tenths.</summary>
        public ushort u16PosFreq { get; set; }
        /// <summary>Position loop gain 2, as shown.</summary>
        public ushort u16PosFreq2 { get; set; }
        /// <summary>Speed loop gain 1, in tenths.</summary>
        public ushort u16SpdFreq { get; set; }
        /// <summary>Speed loop integral time 1, in tenths.</summary>
        public ushort u16SpdTi { get; set; }
        /// <summary>Speed loop gain 2, in tenths.</summary>
        public ushort u16SpdFreq2 { get; set; }
        /// <summary>Speed loop integral time 2, in tenths.</summary>
        public ushort u16SpdTi2 { get; set; }
        public ushort u16Filter1 { get; set; }
        public ushort u16Filter2 { get; set; }
    }
}
