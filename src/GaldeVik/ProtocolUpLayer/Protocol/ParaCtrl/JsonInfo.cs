/*
 * Holds a title and a Base64 logo image string, with no behaviour.
 */
namespace GaldeVik.ProtocolUpLayer.Protocol.ParaCtrl
{
    public class JsonInfo
    {
        public string Title { get; set; }
        public string LogoImageBase64 { get; set; }
    }
}
