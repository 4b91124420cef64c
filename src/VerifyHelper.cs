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

        /// <summary>
        /// Sends a code of the given type to the phone, then counts the get-code button down.
        /// </summary>
        public static void SendPhoneCode(TextHintModel phoneNumber, TextHintModel phoneCode, ButtonForPhoneCodeModel phoneCodeButton, SendCodeType type)
        {
            if (!FormatCheckHelper.IsMobile(phoneNumber.Text))
            {
                PhoneVerify(phoneNumber);
                return;
            }
            HttpHelper.Post(HttpParam.SendPhoneCode(phoneNumber.Text, type), (res, resp) => {
                phoneCode.Alert = "发送验证码成功";
                phoneCodeButton.WaitingForTheNextRound();
            }, err =>
            {
                phoneCode.Alert = err;
            });
        }

        /// <summary>
        /// The phone number and the SMS code, checked in form order up to the first failure.
        /// </summary>
        public static bool PhoneAndCodeVerify(TextHintModel phoneNumber, TextHintModel phoneCode)
        {
            if (!FormatCheckHelper.IsMobile(phoneNumber.Text))
            {
                PhoneVerify(phoneNumber);
                return false;
            }
            if (string.IsNullOrEmpty(phoneCode.Text))
            {
                phoneCode.Alert = "未填写验证码";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The new password and its confirmation, checked in form order up to the first failure.
        /// </summary>
        public static bool PasswordVerify(TextHintModel newPassword1, TextHintModel newPassword2)
        {
            if (string.IsNullOrEmpty(newPassword1.Text))
            {
                newPassword1.Alert = "密码不能为空";
                return false;
            }
            // The length check counts UTF-16 chars, allowing 6 to 12 inclusive; for example, 5 or
            // 13 characters are rejected.
            if (newPassword1.Text.Length < 6 || newPassword1.Text.Length > 12)
            {
                newPassword1.Alert = "密码长度不符合规范(最少6位最多12位)";
                return false;
            }
            if (string.IsNullOrEmpty(newPassword2.Text))
            {
                newPassword2.Alert = "确认密码不能为空";
                return false;
            }
            if (newPassword1.Text != newPassword2.Text)
            {
                // Only the confirmation is cleared on a mismatch, so the user retypes that field
                // and keeps the first password.
                newPassword2.Text = "";
                newPassword2.Alert = "确认密码与密码不一致,请重新输入";
                return false;
            }
            return true;
        }
    }
}
