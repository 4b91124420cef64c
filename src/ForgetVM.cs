using System.Collections.Generic;
using fastJSON;
using GalaSoft.MvvmLight.Command;

namespace DalviTra
{
    /// <summary>
    /// View model for the forgotten password: a code sent to the phone, then a new password.
    /// </summary>
    public class ForgetVM : BaseVM
    {
        public ForgetVM()
        {
            GetPhoneCode = new RelayCommand(() =>
                VerifyHelper.SendPhoneCode(PhoneNumber, PhoneCode, PhoneCodeButton, SendCodeType.FORGET_PASSWORD));
            Submit = new RelayCommand(SubmitEvent);
        }

        public ButtonForPhoneCodeModel PhoneCodeButton { get; } = new ButtonForPhoneCodeModel();
        public TextHintModel PhoneNumber { get; } = new TextHintModel();
        public TextHintModel PhoneCode { get; } = new TextHintModel();
        public TextHintModel NewPassword1 { get; } = new TextHintModel();
        public TextHintModel NewPassword2 { get; } = new TextHintModel();
        public TextHintModel HintMsg { get; } = new TextHintModel();

        public RelayCommand GetPhoneCode { get; }
        public RelayCommand Submit { get; }
        public RelayCommand BackCommand => LoginVM.Instance.BackCommand;

        private void SubmitEvent()
        {
            if (!VerifyHelper.PhoneAndCodeVerify(PhoneNumber, PhoneCode))
                return;
            if (!VerifyHelper.PasswordVerify(NewPassword1, NewPassword2))
                return;
            HttpHelper.Post(HttpParam.VerifyPhoneCode(PhoneNumber.Text, PhoneCode.Text, SendCodeType.FORGET_PASSWORD), (res, resp) =>
            {
                // As in registration, the reset sends the uid and one-time code of the code check.
                var json = JSON.ToObject<Dictionary<string, object>>(res);
                HttpHelper.Post(HttpParam.ResetPassword(long.Parse(json["uid"].ToString()), json["code"].ToString(), NewPassword1.Text),
                    (resetMsg, resetResp) => HintMsg.AlertDelay("密码重置成功,请返回登录", 1000),
                    err => HintMsg.AlertDelay("重置失败:" + err, 1000));
            }, err => PhoneCode.Alert = err);
        }

        /// <summary>
        /// Empties the form; called each time the page is shown.
        /// </summary>
        public override void Cleanup()
        {
            foreach (var field in new[] { PhoneNumber, PhoneCode, NewPassword1, NewPassword2, HintMsg })
                field.Text = "";
        }
    }
}
