/*
 * Decodes the login reply into an access level from the status byte at offset 3. Three codes map
 * to three levels, and any other byte means NotLogin. IsSuccess is true for exactly those three
 * codes. Neither value changes when CheckData rejects the frame.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：用户授权
    /// </summary>
    public class FbkLogin : ProtocolFeedback
    {
        /// <summary>
        /// 登陆反馈
        /// </summary>
        private byte isSuccess = 0;
        public bool IsSuccess
        {
            // This tests the same three codes that the switch in Interpret maps, so a code added
            // to one place must also be added to the other.
            get { return (isSuccess == 0xff||isSuccess==0xef||isSuccess==0xaa); }
        }

        /// <summary>
        /// 登陆权限等级
        /// </summary>
        private AuthorityLevel curUserLevel = AuthorityLevel.NotLogin;
        public AuthorityLevel CurUserLevel
        {
            get { return curUserLevel; }
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                if (!CheckData(data, 0x60))
                {
                    return false;
                }
                fucCode = data[0];
                isSuccess = data[3];
                // 0xFF gives operation level, 0xEF administrator level and 0xAA manufacturer
                // level. For example, 0x00 gives NotLogin with IsSuccess false.
                switch (isSuccess)
                {
                    case 0xff:
                        curUserLevel = AuthorityLevel.OperationLevel;
                        break;
                    case 0xef:
                        curUserLevel = AuthorityLevel.AdministratorLevel;
                        break;
                    case 0xaa:
                        curUserLevel = AuthorityLevel.ManufacturerLevel;
                        break;
                    default:
                        curUserLevel = AuthorityLevel.NotLogin;
                        break;
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}
