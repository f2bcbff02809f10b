/*
 * One parameter group of the configuration: its description, name and the comma-separated hex
 * group numbers (the high byte of a parameter index) that belong to it, e.g. "10,11".
 */
namespace GaldeVik.GeneralService
{
    public class ParaGroupType
    {
        public string Discription { get; set; }
        public string Name { get; set; }
        public string Index { get; set; }
    }
}
