/*
 * A plain property bag for one motor type: brand and type ids with their names, plus integer motor
 * ratings. It has no logic and keeps each value exactly as set.
 */
namespace GaldeVik.ProtocolUpLayer.Protocol
{
    public class MotorInfo
    {
        public int brandID { get; set; }
        public string brandName { get; set; }
        public int typeId { get; set; }
        public string typdeName { get; set; }
        public int MotoPe { get; set; }
        public int MotoIe { get; set; }
        public int MotoIs { get; set; }
        public int MotoRpm { get; set; }
        public int MotoRpmMax { get; set; }
        public int MotoPn { get; set; }
        public int MotoRs { get; set; }
        public int MotoLd { get; set; }
        public int MotoLq { get; set; }
        public int MotoInertia { get; set; }
        public int MotoKe { get; set; }
        public int MotoTn { get; set; }
    }
}
