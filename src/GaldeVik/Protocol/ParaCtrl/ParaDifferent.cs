/*
 * Holds one row of a parameter comparison view as display strings. The two-parameter constructor
 * takes index and name from the first parameter and puts its value beside the second one's; the
 * single-parameter constructor puts the default value beside the current value.
 */
using GaldeVik.GeneralService;
using static GaldeVik.MainWindow;

namespace GaldeVik.Protocol.ParaCtrl
{
    public class ParaDifferent
    {
        public string ParaIndexCompare { get; set; }

        public string ParaNameCompare { get; set; }

        public string ParaValueCompare { get; set; }

        public string ParaValueCompDiff { get; set; }

        public ParaDifferent(ParaDef para1, ParaDef para2)
        {
            this.ParaIndexCompare = para1.ParaIndex.ParaIndexStr;
            this.ParaNameCompare = para1.ParaName;
            this.ParaValueCompare = para1.ParaValue;
            this.ParaValueCompDiff = para2.ParaValue;
        }
        public ParaDifferent(ParaDef para1)
        {
            this.ParaIndexCompare = para1.ParaIndex.ParaIndexStr;
            this.ParaNameCompare = para1.ParaName;
            this.ParaValueCompare = para1.DefaultValue.ToString();
            this.ParaValueCompDiff = para1.ParaValue;
        }
    }
}
