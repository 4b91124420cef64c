/*
 * Tests that drive RegisterVM, ForgetVM, HttpHelper and TimerHelper against the server that
 * Support starts once. Each test runs inside OnUiThread, so the view models' callbacks run on one
 * pumped thread. Results that depend on a server reply are awaited with Until rather than read at
 * once. SMS codes are fetched from the server through Sms, and a raw HttpParam request is checked
 * through Call.
 */
using static DalviTra.Tests.Support;

namespace DalviTra.Tests
{
    public class RegisterVMTests
    {
        [Fact]
        public void TeacherRegistersAndThenLogsIn() => OnUiThread(async () =>
        {
            var vm = new RegisterVM();
            vm.Cleanup();
            vm.IsMath = true;
            vm.PhoneNumber.Text = "13922223333";
            vm.GetPhoneCode.Execute(null);
            // Until polls every 20 ms, up to 500 times (about 10 seconds), while OnUiThread keeps
            // running posted callbacks, so this alert can only appear once the reply has been
            // handled.
            await Until(() => vm.PhoneCode.Alert == "发送验证码成功");
            // Right after a successful send, the button is disabled and shows a countdown from 60
            // seconds.
            Assert.Equal((false, "60秒后重新获取"), (vm.PhoneCodeButton.IsEnabled, vm.PhoneCodeButton.Text));
            // This reads the code the server stored under this phone and "REGISTER", which
            // GetPhoneCode must have sent first.
            vm.PhoneCode.Text = await Sms("13922223333", SendCodeType.REGISTER);
            vm.FullName.Text = "王老师";
            vm.NewPassword1.Text = vm.NewPassword2.Text = "abc123";
            // Choose polls until the named item shows up in the list, so it also waits for the
            // list to be loaded.
            await Choose(vm.Province, "广东省", item => vm.SelectedProvince = item);
            // The lists are ordered by code, and a list's position is its item's Index.
            Assert.Equal(new[] { "江苏省", "广东省" }, vm.Province.Select(p => p.Name));
            // 广东省 is the second item in the list, so its Index is 1.
            Assert.Equal(1, vm.SelectedProvince.Index);
            await Choose(vm.City, "深圳市", item => vm.SelectedCity = item);
            await Choose(vm.Area, "南山区", item => vm.SelectedArea = item);
            await Choose(vm.School, "南山实验高级中学", item => vm.SelectedSchool = item);
            vm.UserRegister.Execute(null);
            // The success alert names the registered phone number.
            await Until(() => vm.HintMsg.Alert == "号码[13922223333]注册成功");
            // Call gives "ok" only when HttpHelper reaches its success callback, so logging in
            // with the new password shows the account was stored.
            Assert.Equal("ok", await Call(HttpParam.Login("13922223333", "abc123")));
        });

        [Fact]
        public void RegisterStopsAtTheFirstWrongField() => OnUiThread(async () =>
        {
            var vm = new RegisterVM();
            vm.Cleanup();
            vm.UserRegister.Execute(null);
            // The teacher type is checked before any other field, so nothing else is flagged yet.
            Assert.Equal("请先选择教师类型", vm.TeacherHint.Alert);
            vm.IsEnglish = true;
            // Each pair gives a phone and the alert it must produce: one that is empty, one with
            // too few digits, and one with 11 digits that is still refused.
            foreach (var (phone, alert) in new[] { ("", "手机号不能为空"), ("1391234", "请输入11位手机号"), ("12345678901", "输入的不是有效手机号") })
            {
                vm.PhoneNumber.Text = phone;
                vm.UserRegister.Execute(null);
                Assert.Equal(alert, vm.PhoneNumber.Alert);
            }
            vm.PhoneNumber.Text = "13933334444";
            vm.PhoneCode.Text = "123456";
            vm.FullName.Text = "赵老师";
            // "abc" has 3 characters, below the 6 to 12 that the alert asks for.
            vm.NewPassword1.Text = "abc";
            vm.UserRegister.Execute(null);
            Assert.Equal("密码长度不符合规范(最少6位最多12位)", vm.NewPassword1.Alert);
            vm.NewPassword1.Text = "abc123";
            vm.NewPassword2.Text = "abc124";
            vm.UserRegister.Execute(null);
            // A mismatched confirmation is cleared as well as flagged.
            Assert.Equal(("", "确认密码与密码不一致,请重新输入"), (vm.NewPassword2.Text, vm.NewPassword2.Alert));
            vm.NewPassword2.Text = "abc123";
            vm.UserRegister.Execute(null);
            // Once every typed field passes, the next field checked is the province.
            Assert.Equal("未选择省", vm.HintProvince.Alert);
            await Choose(vm.Province, "江苏省", item => vm.SelectedProvince = item);
            await Choose(vm.City, "苏州市", item => vm.SelectedCity = item);
            await Choose(vm.Area, "吴中区", item => vm.SelectedArea = item);
            // The test expects no school under 吴中区 for the chosen section. The view model reports
            // this both in HintSchool and by leaving the list empty.
            await Until(() => vm.HintSchool.Alert == "当前城市无可选学校");
            Assert.Empty(vm.School);
        });
    }

    public class ForgetVMTests
    {
        [Fact]
        public void SeededTeacherResetsThePassword() => OnUiThread(async () =>
        {
            var vm = new ForgetVM();
            vm.PhoneNumber.Text = "13800000000";
            vm.GetPhoneCode.Execute(null);
            await Until(() => vm.PhoneCode.Alert == "发送验证码成功");
            vm.PhoneCode.Text = await Sms("13800000000", SendCodeType.FORGET_PASSWORD);
            vm.NewPassword1.Text = vm.NewPassword2.Text = "new123";
            vm.Submit.Execute(null);
            await Until(() => vm.HintMsg.Alert == "密码重置成功,请返回登录");
            // After the reset, the old password is refused and the server's message reaches fail
            // unchanged.
            Assert.Equal("账号或密码错误", await Call(HttpParam.Login("13800000000", "123456")));
            Assert.Equal("ok", await Call(HttpParam.Login("13800000000", "new123")));
        });

        [Fact]
        public void ResetShowsWhyItCannotGoOn() => OnUiThread(async () =>
        {
            var vm = new ForgetVM();
            vm.PhoneNumber.Text = "13955556666";
            vm.GetPhoneCode.Execute(null);
            // The server refuses to send a reset code to an unregistered number. No countdown
            // starts, so the button stays enabled.
            await Until(() => vm.PhoneCode.Alert == "该手机号未注册");
            Assert.True(vm.PhoneCodeButton.IsEnabled);
            vm.PhoneNumber.Text = "13800000000";
            vm.Submit.Execute(null);
            // Submit stops at the empty code field and makes no server call.
            Assert.Equal("未填写验证码", vm.PhoneCode.Alert);
            vm.PhoneCode.Text = "000000";
            vm.NewPassword1.Text = vm.NewPassword2.Text = "new456";
            vm.Submit.Execute(null);
            // Generated codes run from 100000 to 999999, so "000000" never matches and /sms/verify
            // answers 验证码错误.
            await Until(() => vm.PhoneCode.Alert == "验证码错误");
            vm.Cleanup();
            // Cleanup empties both the text and the alert of every field.
            Assert.All(new[] { vm.PhoneNumber, vm.PhoneCode, vm.NewPassword1, vm.NewPassword2 }, field => Assert.Equal("", field.Text + field.Alert));
        });
    }

    public class HelperTests
    {
        [Fact]
        public void HttpHelperFailsWithTheServerMessageOrTheNetworkError() => OnUiThread(async () =>
        {
            Assert.Equal("账号或密码错误", await Call(HttpParam.Login("13800000000", "wrong")));
            // FreeUrl releases the port it finds, so nothing listens at this address. The next
            // call can only fail with a network error, provided HttpHelper reads DALVITRA_API on
            // each call.
            Environment.SetEnvironmentVariable("DALVITRA_API", FreeUrl());
            try
            {
                Assert.NotEqual("ok", await Call(HttpParam.GetProvinceInfo()));
            }
            finally
            {
                // The setting is restored even when the assertion fails, so the tests that run
                // after this one reach the server again.
                Environment.SetEnvironmentVariable("DALVITRA_API", Api);
            }
        });

        [Fact]
        public void KeyedDelayIsDroppedOrReplaced() => OnUiThread(async () =>
        {
            var ran = new List<string>();
            TimerHelper.Deley(50, () => ran.Add("cancelled"), "first");
            // Cancelling by key drops the pending "first" action before it runs.
            TimerHelper.CancelDelay("first");
            TimerHelper.Deley(50, () => ran.Add("replaced"), "second");
            // Reusing the key "second" replaces the earlier 50 ms action, so only "latest" should
            // run under that key.
            TimerHelper.Deley(60, () => ran.Add("latest"), "second");
            // A delay with no key is not affected by the keyed ones.
            TimerHelper.Deley(10, () => ran.Add("plain"));
            await Until(() => ran.Contains("latest"));
            // The extra 100 ms gives any action that was not dropped time to run, so a wrongly
            // kept one would show up in the list.
            await Task.Delay(100);
            // "plain" (10 ms) runs before "latest" (60 ms), so the list is sorted before
            // comparing.
            Assert.Equal(new[] { "latest", "plain" }, ran.OrderBy(name => name));
        });
    }
}
