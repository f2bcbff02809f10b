/*
 * Sorts parameters into categories read from the configuration. Each category holds a set of
 * hexadecimal group numbers, and a parameter joins the first category whose numbers include its
 * group number. GroupDefList is shared static state: InitGroupInfo fills it once, ResetSubParaList
 * empties every category before a reload, and AddParaToList then files each parameter and stamps
 * it with the category description.
 */
using GaldeVik.GeneralService;
using System;
using System.Collections.Generic;
using System.Linq;
namespace GaldeVik.Protocol.ParaCtrl
{
    public class GroupDef
    {
        public string GroupName;

        public string GroupDiscription;

        /// <summary>
        /// Group numbers parsed from the comma-separated index text; isInThisGroup tests a
        /// parameter's group number against this array.
        /// </summary>
        private ushort[] GroupID;

        public List<ParaDef> subParas;

        public static List<GroupDef> GroupDefList = new List<GroupDef>();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pGT"></param>
        public GroupDef(GeneralService.ParaGroupType pGT)
            : this(pGT.Discription, pGT.Name, pGT.Index)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gDiscrip"></param>
        /// <param name="gName"></param>
        /// <param name="indStr"></param>
        public GroupDef(string gDiscrip, string gName, string indStr)
        {
            GroupName = gName;
            GroupDiscription = gDiscrip;
            // Each piece is parsed as base 16, so "0A,10" gives {10, 16}; a piece that is not
            // valid hexadecimal makes Convert.ToUInt16 throw out of the constructor.
            string[] groupIDString = indStr.Split(',');
            GroupID = new ushort[groupIDString.Length];
            for (int i = 0; i < groupIDString.Length; i++)
            {
                GroupID[i] = Convert.ToUInt16(groupIDString[i], 16);
            }
            subParas = new List<ParaDef>();//初始化
        }

        /// <summary>
        /// 从设置文件里读分类列表
        /// </summary>
        public static bool InitGroupInfo()
        {
            // Builds the list only while it is null or empty, so later calls keep the categories
            // from the first call; the method always returns true.
            if (GroupDefList == null || GroupDefList.Count == 0)
            {
                for (int i = 0; i < ConfigurationProcess.ConfigInfoInstance.ParaGroupItems.Count; i++)
                {
                    GroupDef gd = new GroupDef(ConfigurationProcess.ConfigInfoInstance.ParaGroupItems[i]);
                    GroupDefList.Add(gd);
                }
            }
            return true;
        }
        /// <summary>
        /// 复位所有分类子参数
        /// </summary>
        public static void ResetSubParaList()
        {

            // Keeps the category objects but drops their members, so the next load can refile
            // parameters without leftovers from the previous one.
            foreach (GroupDef _group in GroupDefList)
            {
                if (_group.subParas != null)
                {
                    _group.subParas.Clear();
                }
                else
                {
                    _group.subParas = new List<ParaDef>();
                }
            }
        }
        /// <summary>
        /// 把该参数归到该参数所属的分组
        /// </summary>
        /// <param name="para"></param>
        public static bool AddParaToList(ref ParaDef para)
        {
            // Categories are tried in configuration order and the first match wins, even if a
            // later category lists the same group number; a parameter that matches none keeps its
            // previous category text and false is returned.
            foreach (GroupDef _group in GroupDefList)
            {
                if (_group.subParas == null)
                {
                    _group.subParas = new List<ParaDef>();
                }
                if (isInThisGroup(para.ParaIndex, _group))
                {
                    // Skips the add when the list already holds this parameter, so refiling the
                    // same object does not duplicate it.
                    if (!_group.subParas.Contains(para))
                    {
                        _group.subParas.Add(para);
                    }
                    para.GroupCatogary = _group.GroupDiscription;
                    return true;
                }
            }
            return false;
        }

        private static bool isInThisGroup(GroupParaIndex ind, GroupDef group)
        {
            if (group.GroupID.Contains(ind.groupInd))
            {
                return true;
            }
            return false;
        }
    }
}
