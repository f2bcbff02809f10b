/*
 * The user level the pages compare each parameter's safety level with. It starts as NotLogin; the
 * login handler sets it from the login reply (feedbackData.fb_Login.CurUserLevel).
 */
namespace GaldeVik.Protocol
{
    public class UserLevelManager
    {
        public AuthorityLevel CurUserLevel { get; set; } = AuthorityLevel.NotLogin;
    }
}
