/*
 * Holds ten status-word flags as separate bools. As a struct it is copied on assignment, and every
 * flag defaults to false.
 */
namespace GaldeVik.Protocol
{
    public struct StatusWd
    {
        public bool Forward;//Forward
        public bool Backward;//Backward
        public bool Enable;
        public bool Error;
        public bool Selflearn;
        public bool PosCtrl;
        public bool VelCtrl;
        public bool TorqCtrl;
        public bool Emergency;
        public bool SaveParaNotToE2;

    }
}
