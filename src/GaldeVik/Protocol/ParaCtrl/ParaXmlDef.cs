/*
 * One entry of the XML file saved beside a parameter CSV: the parameter number and its option
 * label tables, one list of "key:text" labels per table.
 */
using System.Collections.Generic;

namespace GaldeVik.Protocol.ParaCtrl
{
    public class ParaXmlDef
    {
        public ushort ind;
        public List<List<string>> SubItems;
    }
}
