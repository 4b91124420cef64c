using DalviTra.Manager;

namespace DalviTra
{
    public static class VerifyHelper
    {
        /// <summary>
        /// Only called after IsMobile has failed, so it always sets an alert explaining why.
        /// </summary>
        public static void PhoneVerify(TextHintModel phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber.Text))
            {
                phoneNumber.Alert = "手机号不能为空";
                return;
            }
            if (phoneNumber.Text.Length != 11)
            {
                phoneNumber.Alert = "请输入11位手机号";
                return;
            }
            phoneNumber.Alert = "输入的不是有效手机号";
        }
    }
}
