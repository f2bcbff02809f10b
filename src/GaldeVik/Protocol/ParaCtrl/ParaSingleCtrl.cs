/*
 * Reads and writes single drive parameters kept as ParaDef entries in a shared list. Each entry is
 * found by a linear scan for a fixed parameter index. Getters take the value already stored in the
 * entry. They fall back to a default when the index is missing, and some also fall back when the
 * parsed value is negative. Setters overwrite the entry's ParaValue text and then ask the parent
 * ParaControl to write that one entry, returning its result, or false when the index is not in the
 * list. Enumerated parameters are set by looking up display text in the entry's SubItemsDic[0] by
 * integer key, so the key must exist or the lookup throws KeyNotFoundException before anything is
 * written.
 */
using System;
using System.Collections.Generic;
using GaldeVik.GeneralService;

namespace GaldeVik.Protocol.ParaCtrl
{
    /// <summary>
    /// 参数单项调整操作类
    /// </summary>
    public class ParaSingleCtrl
    {
        /// <summary>
        /// Held by reference, not copied, so every setter edits the same ParaDef objects the caller
        /// holds, and entries added or removed elsewhere are seen on the next scan.
        /// </summary>
        List<ParaDef> internParaList;               //绑定UI作为数据源的ParaDef链表同一实例
        /// <summary>
        /// Performs the actual device write; every setter delegates to its WriteSingleParameter and
        /// returns that bool unchanged.
        /// </summary>
        ParaControl parentParaCtrl;                 //上级参数控制器

        public ParaSingleCtrl(ParaControl paraCtrl, List<ParaDef> list)
        {
            // Neither argument is checked: a null list makes every getter and setter throw at its
            // first foreach, while a null parent only fails once a setter has found its entry.
            internParaList = list;
            parentParaCtrl = paraCtrl;
        }
        //获取当前伺服的CMD通道
        public CMDChannel GetServoCMDChannel()
        {
            // Fallback when entry 0x0002 is absent or GetParaIntValue gives a negative number; the
            // scan stops at the first match, so a later duplicate of the index is never read.
            CMDChannel result = CMDChannel.PCMonitorCH;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x0002)
                {
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        // The cast accepts any non-negative integer, so a stored 7 with no
                        // matching CMDChannel member still comes back as (CMDChannel)7.
                        result = (CMDChannel)tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //获取当前伺服的操作模式
        public OperationMode GetServoOperationMode()
        {
            // Same lookup as the channel getter, with PositionMode returned for a missing entry or
            // a negative value.
            OperationMode result = OperationMode.PositionMode;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x9001)
                {
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        // As with the channel, any non-negative number is cast without checking
                        // that OperationMode defines it.
                        result = (OperationMode)tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //转矩给定速度限制
        public int GetTorqSpeedLimit()
        {
            // 0 covers a missing entry, a negative value and a stored 0 alike, so a caller cannot
            // tell these cases apart from the result.
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x400E)
                {
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //设置转矩给定速度限制
        public bool SetTorqSpeedLimit(int spdLimit)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x400E)
                {
                    // The entry's text is replaced before the write and is not restored when
                    // WriteSingleParameter returns false, so the list then holds a value the drive
                    // may not have accepted.
                    item.ParaValue = spdLimit.ToString();

                    // Returning inside the loop means only the first entry with this index is
                    // written; the false on the last line means the index was not in the list at
                    // all.
                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //速度模式：获取给定类型
        public string GetVelocityType()
        {
            // Gives the display text of entry 0x8001 rather than its integer key; an empty string
            // means the entry is missing.
            string velType = "";
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8001)
                {
                    velType = item.ParaValue;
                    break;
                }
            }
            return velType;
        }
        //获取当前速度给定类型子项集合
        //返回的字典对象是ParaDef类中的一个属性，其中包含所有子项对应的值和值描述
        public Dictionary<int, string> GetVelocityTypeItems()
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8001)
                {
                    Dictionary<int, string> subItems = new Dictionary<int, string>();
                    // The dictionary returned is the entry's own SubItemsDic[0] instance, so a
                    // caller that changes it changes the ParaDef; null comes back when 0x8001 is
                    // absent.
                    subItems = item.SubItemsDic[0];
                    return subItems;
                }
            }
            return null;
        }
        //速度模式：设置给定类型
        public bool SetVelocityType(int velType)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8001)
                {
                    // velType is a key into the sub-item dictionary and the text found there is
                    // stored, not the number; a missing key throws before the write is attempted.
                    item.ParaValue = item.SubItemsDic[0][velType];

                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //速度模式：获取给定加速度
        public int GetVelocityAcc()
        {
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8002)
                {
                    // Same pattern as the other integer getters: first match only, with negatives
                    // replaced by 0.
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //速度模式：设置给定加速度
        public bool SetVelocityAcc(int velAcc)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8002)
                {
                    // The value is stored as decimal text; the console lines below only echo the
                    // outcome, which the returned bool also carries.
                    item.ParaValue = velAcc.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入速度模式的加速度！");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入速度模的加速度失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //速度模式：获取给定减速度
        public int GetVelocityDec()
        {
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8003)
                {
                    // Returns 0 both for a missing 0x8003 entry and for a negative value.
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //速度模式：设置给定减速度
        public bool SetVelocityDec(int velDec)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8003)
                {
                    // Written through the same single-parameter path as the acceleration; on
                    // failure the new text stays in the list.
                    item.ParaValue = velDec.ToString();

                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //位置模式：速度
        public int GetPosVel()
        {
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8101)
                {
                    // First match only, with negatives and a missing entry both giving 0.
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //位置模式：设置速度
        public bool SetPosVel(int posVel)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8101)
                {
                    // If the write fails the entry keeps the new speed text, and the next
                    // GetPosVel returns that unwritten value.
                    item.ParaValue = posVel.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入位置模式的速度！");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入位置模式的速度失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //位置模式：加速度
        public int GetPosAcc()
        {
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8102)
                {
                    // Same fallback rules as the position speed getter.
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //位置模式：设置加速度
        public bool SetPosAcc(int posAcc)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8102)
                {
                    // Same order as the other setters: the text is changed first, then the single
                    // write is attempted.
                    item.ParaValue = posAcc.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入位置模式的加速度！");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入位置模式的加速度失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //位置模式：减速度
        public int GetPosDec()
        {
            int result = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8103)
                {
                    // A missing 0x8103 entry, a negative value and a stored 0 all give 0.
                    int tmpVal = item.GetParaIntValue();
                    if (tmpVal > -1)
                    {
                        result = tmpVal;
                    }
                    break;
                }
            }
            return result;
        }
        //位置模式：设置减速度
        public bool SetPosDec(int posDec)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x8103)
                {
                    // Returns the write result directly, without the console messages the
                    // acceleration setter prints.
                    item.ParaValue = posDec.ToString();

                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //设置伺服的CMD通道
        public bool SetServoCMDChannel(CMDChannel cmdChannel)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x0002)
                {
                    // The enum's numeric value is the dictionary key, so CMDChannel members must
                    // share their numbers with the keys of SubItemsDic[0]; a member equal to 2
                    // stores the text held under key 2.
                    int tmpInt = (int)cmdChannel;

                    item.ParaValue = item.SubItemsDic[0][tmpInt];

                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //设置伺服的操作模式
        public bool SetServoOperationMode(OperationMode optMode)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x9001)
                {
                    // OperationMode values must likewise match the sub-item keys, or the lookup
                    // below throws KeyNotFoundException.
                    int tmpInt = (int)optMode;

                    item.ParaValue = item.SubItemsDic[0][tmpInt];

                    return parentParaCtrl.WriteSingleParameter(item);  //写入单参数
                }
            }
            return false;
        }
        //设置伺服的CMD语言
        public bool SetServoCMDLanguage()
        {
            int tmpInt;

            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x0004)
                {
                    // Only the exact string "en-US" selects key 1; any other setting, including
                    // null, selects key 0.
                    if (ConfigurationProcess.ConfigurationSoftware.Language == "en-US")
                    {
                        tmpInt = 1;
                    }
                    else
                    {
                        tmpInt = 0;
                    }
                        // The stored value is the sub-item text for the chosen key, so the
                        // dictionary must hold both 0 and 1 for every language setting to work.
                        item.ParaValue = item.SubItemsDic[0][tmpInt];

                        if(parentParaCtrl.WriteSingleParameter(item))
                        {
                            Console.WriteLine("成功写入语言类型！");
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("写入语言类型失败！");
                            return false;
                        }                         //写入单参数
                }
            }
            return false;
        }
        //国产伺服设置调谐模式
        public bool SetServoTuneMode(int index)
        {
            int tmpInt;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6401)
                {
                    // index is used unchanged as the sub-item key; an index missing from
                    // SubItemsDic[0] throws and nothing is written.
                    tmpInt = index;

                    item.ParaValue = item.SubItemsDic[0][tmpInt];

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入单参数调整模式");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入单参数调整模式失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服在线惯量辨识开关指令
        public bool SetServoInteriaSwitch(int index)
        {

            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6304)
                {

                    // Unlike the tuning-mode setter, this stores the number itself as text with no
                    // dictionary lookup, so any int reaches the write unchecked.
                    item.ParaValue = index.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功发送惯量辨识指令");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("发送惯量辨识指令失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服增益调整联动开关使能
        public bool SetServoGainAdLinkSwitch(int index)
        {
            int tmpInt;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6402)
                {
                    tmpInt = index;

                    // Same key rule as the tuning mode: index must be a key of the entry's
                    // sub-item dictionary.
                    item.ParaValue = item.SubItemsDic[0][tmpInt];

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功开启增益调整联动开关");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("开启增益调整联动开关失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服获取增益调整联动开关使能状态
        public string GetGainLinkSwitch()
        {
            string LinkSwitch = "";
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6402)
                {
                    // No break here, so the loop runs to the end and returns the text of the last
                    // 0x6402 entry, or an empty string when there is none.
                    LinkSwitch = item.ParaValue;
                }
            }
            return LinkSwitch;
        }
        //国产伺服发送惯量辨识后获取惯量比
        public string GetInteriaResult()
        {
            string result = "";
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6307)
                {
                    // Returns the stored text of 0x6307 as is, empty when absent; no number
                    // conversion is attempted, so the caller does the parsing.
                    result = item.ParaValue;
                    break;
                }
            }
            return result;
        }
        //国产伺服的惯量比
        public bool SetServoInteriaRatio(int index)
        {

            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6301)
                {

                    // Stored as plain integer text; GetInteriaRatio reads the same entry back as
                    // unparsed text.
                    item.ParaValue =index.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入惯量比");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入惯量比失败！");
                        return false;
                    }
                }
            }
            return false;
            
        }
        //国产伺服获取惯量比
        public string GetInteriaRatio()
        {
            string result = "";
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6301)
                {
                    // Gives the current text of 0x6301, including a value set by
                    // SetServoInteriaRatio even if that write failed.
                    result = item.ParaValue;
                    break;
                }
            }
            return result;
        }
        //国产伺服的刚性值
        public bool SetServoStiffness(int index)
        {

            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6302)
                {

                    // Plain integer text with no range check; the write result is the only sign of
                    // rejection.
                    item.ParaValue = index.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入刚性值");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入刚性值失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服的重力力矩
        public bool SetServoGravityTorque(double index)
        {

            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x501E)
                {

                    // double.ToString() uses the current culture, so under a culture with a comma
                    // decimal separator 1.5 becomes "1,5", and that exact text is what gets
                    // written; the same holds for every double setter below.
                    item.ParaValue = index.ToString();

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入重力矩");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入重力矩失败！");
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 往复运动下发软限位最小值
        /// </summary>
        /// <param name="index">下发时的最小值</param>
        /// <returns></returns>
        public bool SetMinRange (int index)
        {
            foreach(ParaDef item in internParaList)
            {
                if(item.ParaIndex.paraInd == 0x6407)
                {
                    // The minimum is written on its own; nothing here compares it with the maximum
                    // set by SetMaxRange.
                    item.ParaValue = index.ToString();


                    if(parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入软限位最小值");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入软限位最小值失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 往复运动下发软限位最大值
        /// </summary>
        /// <param name="index">下发时最大值</param>
        /// <returns></returns>
        public bool SetMaxRange (int index)
        {
            foreach(ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6406)
                {
                    // Integer text only, with no relation enforced against the minimum.
                    item.ParaValue = index.ToString();


                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入软限位最大值");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入软限位最大值失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 往复运动下发自调整模式
        /// </summary>
        /// <param name="index">下发时的自调整值</param>
        /// <returns></returns>
        public bool SetAutoAdjust (int index)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6404)
                {
                    // Writes the number as text; SetAdjustMode instead looks up sub-item text, and
                    // the two use different indexes.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter (item))
                    {
                        Console.WriteLine("成功写入自调整模式");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入自调整模式失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 往复运动下发方向
        /// </summary>
        /// <param name="index">下发时的方向标识为：默认0，反方向1</param>
        /// <returns></returns>
        public bool SetRunDirection (int index)
        {
            foreach(ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6405)
                {
                    // The direction flag must be a key of SubItemsDic[0]; the stored value is the
                    // text under that key, not the flag itself.
                    item.ParaValue = item.SubItemsDic[0][index];

                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入运行方向");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入运行方向失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 往复运动下发运行圈数
        /// </summary>
        /// <param name="index">下发时要运行的圈数</param>
        /// <returns></returns>
        public bool SetRunCycleTimes(int index)
        {
            foreach(ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6406)
                {
                    // The cycle count goes through the same single-parameter write as the other
                    // setters and is not limited here.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入运行圈数");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入运行圈数失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 往复运动下发最大运行速度
        /// </summary>
        /// <param name="index">下发时的最大运行速度</param>
        /// <returns></returns>
        public bool SetRunMaxSpeed (int index)
        {
            foreach(ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6408)
                {
                    // Integer text with no bound; the drive's reply via WriteSingleParameter
                    // decides the outcome.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入最大运行速度");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入最大运行速度失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服位置范围
        public bool SetPosRange(int index)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x600A)
                {
                    // Stored as integer text; the log line records only success or failure.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入位置到达范围");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入位置到达范围失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服设置自调整模式
        public bool SetAdjustMode(int index)
        {
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6403)
                {
                    // index selects sub-item text, and the console message logs the numeric index
                    // rather than the stored text.
                    item.ParaValue = item.SubItemsDic[0][index];
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入自调整模式："+index.ToString());
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入自调整模式失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服读取自调整模式
        public string GetAdjustMode()
        {
            string adjustMode="";
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6403)
                {
                    // Returns the sub-item text, not the key, so comparing it with a value passed
                    // to SetAdjustMode requires mapping back through the dictionary.
                    adjustMode = item.ParaValue;
                    break;
                }
            }
            return adjustMode;
        }

        //国产伺服获取增量编码器线数
        public int GetEncNum()
        {
            // No break and no negative check: the result is whatever GetParaIntValue gives for the
            // last 0x2002 entry, negatives included, or 0 when absent.
            int encoderNum = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x2002)
                {
                    encoderNum = item.GetParaIntValue();
                }
            }
            return encoderNum;
        }
        //获取电子齿轮比分子
        public int GetElectroicGearsMolecule()
        {
            int gearsMolecule = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6015)
                {
                    // Same last-match rule as the encoder getter; 0 when the entry is missing.
                    gearsMolecule = item.GetParaIntValue();
                }
            }
            return gearsMolecule;
        }
        //获取电子齿轮比分母
        public int GetElectroicGearsDenominator()
        {
            // A missing denominator entry returns 0, so a caller forming numerator/denominator
            // must handle zero, e.g. 10000/0 with integers throws DivideByZeroException.
            int gearsDenominator = 0;
            foreach (ParaDef item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6016)
                {
                    gearsDenominator = item.GetParaIntValue();
                }
            }
            return gearsDenominator;
        }
        /// <summary>
        /// 设置振动检测
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetVibrationDetectionSwitch(int index)
        {
            int tmpInt;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4104)
                {
                    tmpInt = index;


                    // The switch state is stored as sub-item text; an index that is not a key
                    // throws before the write.
                    item.ParaValue = item.SubItemsDic[0][tmpInt];
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功开启振动检测开关");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("开启振动检测开关失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public bool SetDetectThreshold(double index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4103)
                {

                    // Formatted with the current culture like the other double setters.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入检出阈值");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入检出阈值失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public bool SetFirstNotchFre(int index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4107)
                {

                    // Integer text, written on its own without touching the width or depth
                    // entries.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第一陷波器频率");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第一陷波器频率失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public int GetFirstNotchFre()
        {
            int firstNotchFre = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4107)
                {
                    // Last match wins, and GetParaIntValue's result is returned without a negative
                    // check.
                    firstNotchFre = item.GetParaIntValue();
                }
            }
            return firstNotchFre;
        }
        public bool SetFirstNotchWidth(double index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4108)
                {
                    // Current-culture formatting applies to the width just as to the threshold.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第一陷波器宽度");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第一陷波器宽度失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public double GetFirstNotchWidth()
        {
            double firstNotchWidth = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4108)
                {
                    firstNotchWidth = Convert.ToDouble(item.ParaValue);

                }
            }
            return firstNotchWidth;
        }
        public bool SetFirstNotchDepth(int index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4109)
                {

                    // Written alone; frequency and width need their own calls.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第一陷波器深度");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第一陷波器深度失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public int GetFirstNotchDepth()
        {
            int firstNotchDepth = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x4109)
                {
                    // Convert.ToInt32 throws FormatException on text such as "2.5" or "", unlike
                    // the frequency getter, which goes through GetParaIntValue.
                    firstNotchDepth = Convert.ToInt32(item.ParaValue);

                }
            }
            return firstNotchDepth;
        }
        public bool SetSecondNotchFre(int index)
        {

            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410A)
                {

                    // Same pattern as the first notch frequency, on the second filter's index.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第2陷波器频率");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第2陷波器频率失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public int GetSecondNotchFre()
        {
            int secondNotchFre = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410A)
                {
                    // Last match wins; 0 when 0x410A is missing.
                    secondNotchFre = item.GetParaIntValue();
                }
            }
            return secondNotchFre;
        }
        public bool SetSecondNotchWidth(double index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410B)
                {

                    // Current-culture text, so the decimal separator depends on the machine's
                    // settings.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第2陷波器宽度");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第2陷波器宽度失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public double GetSecondtNotchWidth()
        {
            double secondNotchWidth = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410B)
                {
                    // Same parsing rules and exceptions as the first notch width getter.
                    secondNotchWidth = Convert.ToDouble(item.ParaValue);

                }
            }
            return secondNotchWidth;
        }
        public bool SetSecondNotchDepth(int index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410C)
                {

                    // Integer text for the second notch depth.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入第2陷波器深度");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入第2陷波器深度失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        public int GetSecondNotchDepth()
        {
            int secondNotchDepth = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x410C)
                {
                    // Throws for non-integer text just as the first depth getter does.
                    secondNotchDepth = Convert.ToInt32(item.ParaValue);

                }
            }
            return secondNotchDepth;
        }
        //国产伺服中频抑制开关
        public bool SetMediumSupSwitch(int index)
        {
            int tmpInt;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x5109)
                {
                    tmpInt = index;


                    // Key lookup as for the other on/off switches; both states must exist in the
                    // dictionary.
                    item.ParaValue = item.SubItemsDic[0][tmpInt];
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功开启中频抑振开关");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("开启中频抑振开关失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        //国产伺服中频抑制频率
        public bool SetMediumFre(int index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x510A)
                {

                    // Written as integer text with no range check.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入中频抑振频率");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入中频抑振频率失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        public int GetMediumFre()
        {
            int result = 0;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x510A)
                {
                    // Convert.ToInt32 on the raw text: "" or decimal text throws, null gives 0.
                    result = Convert.ToInt32(item.ParaValue);
                }
            }
            return result;
        }
        public bool SetMediumGain(int index)
        {
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x510C)
                {

                    // Gain goes out as integer text through the single write.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入中频抑振增益");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入中频抑振增益失败！");
                        return false;
                    }
                }
            }
            return false;
        }
        //国产伺服低频抑制频率
        public bool SetLowFre(double index)
        {

            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6215)
                {

                    // A double formatted with the current culture, unlike the integer
                    // medium-frequency setter.
                    item.ParaValue = index.ToString();
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功写入低频抑振频率");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("写入低频抑振频率失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        //国产伺服低频抑制开关
        public bool SetLowSwitch(int index)
        {
            int tmpInt;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x6210)
                {
                    tmpInt = index;


                    // index selects the switch text; a missing key throws before the write.
                    item.ParaValue = item.SubItemsDic[0][tmpInt];
                    if (parentParaCtrl.WriteSingleParameter(item))
                    {
                        Console.WriteLine("成功开启低频抑振开关");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("开启低频抑振开关失败！");
                        return false;
                    }

                }
            }
            return false;
        }
        //国产伺服使能往复运动
        public bool SetServoRepeatMode()
        {
            int tmpInt;
            foreach (var item in internParaList)
            {
                if (item.ParaIndex.paraInd == 0x9002)
                {
                    // Only repeatflag equal to 1 picks key 1; every other value, including 2,
                    // picks key 0.
                    if (GaldeVik.MainWindow.GlobalVariables.repeatflag == 1)
                    {
                        tmpInt = 1;
                    }
                    else
                    {
                        tmpInt = 0;
                    }
                        // Stores the dictionary text for the chosen key, so SubItemsDic[0] must
                        // contain both 0 and 1.
                        item.ParaValue = item.SubItemsDic[0][tmpInt];

                        if(parentParaCtrl.WriteSingleParameter(item))
                        {
                            Console.WriteLine("成功使能往复运动！");
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("使能往复运动失败！");
                            return false;
                        }                         //写入单参数
                }
            }
            return false;
        }
    }
}
