/*
 * Backs a teacher registration form: a phone number with an SMS code, a name, a password entered
 * twice, a teacher subject, and a province, city, area and high school picked from cascading lists
 * fetched over HTTP. Choosing a level clears every level below it through the setters and requests
 * the next list. The reply to that request fills the collection the combo box binds to.
 * UserRegister checks the fields in form order and stops with an alert on the first bad one; it
 * then verifies the SMS code and uses the uid and code from that reply in a second request that
 * creates the account. Cleanup reloads the provinces and replaces every input and hint model with
 * a fresh one.
 */
using fastJSON;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using DalviTra.Manager;
using DalviTra.Start;

namespace DalviTra
{
    public class RegisterVM : BaseVM
    {
        public RegisterVM() 
        {
            // The button model is handed to VerifyHelper.SendPhoneCode, which starts its countdown
            // only after a code has been sent.
            PhoneCodeButton = new ButtonForPhoneCodeModel();
        }

        #region 验证码按钮
        /// <summary>
        /// 获取验证码
        /// </summary>
        public ButtonForPhoneCodeModel PhoneCodeButton { get; set; }
        #endregion

        #region 获取验证码
        RelayCommand getPhoneCode;
		public RelayCommand GetPhoneCode
		{
			get
			{
				// Built on first read and reused, so bindings always see the same command
				// instance.
				return getPhoneCode ?? (getPhoneCode = new RelayCommand(GetPhoneCodeEvent));
			}
		}
		private void GetPhoneCodeEvent()
        {
            // Uses the REGISTER code type, the same type the code is later verified against. A
            // number that fails the mobile format check only gets an alert on PhoneNumber, and no
            // request is sent.
            VerifyHelper.SendPhoneCode(PhoneNumber, PhoneCode, PhoneCodeButton, SendCodeType.REGISTER);
        }
        #endregion

        #region 基本信息

        //省市区

        public ObservableCollection<ComboBoxWithHeaderItem> Province { get; set; } = new ObservableCollection<ComboBoxWithHeaderItem>();
        public ObservableCollection<ComboBoxWithHeaderItem> City { get; set; } = new ObservableCollection<ComboBoxWithHeaderItem>();
        public ObservableCollection<ComboBoxWithHeaderItem> Area { get; set; } = new ObservableCollection<ComboBoxWithHeaderItem>();
        public ObservableCollection<ComboBoxWithHeaderItem> School { get; set; } = new ObservableCollection<ComboBoxWithHeaderItem>();

        /// <summary>
        /// Each selection starts as an item from the parameterless constructor, not null;
        /// RefreshProvince later sets the province to null, which cascades down.
        /// </summary>
        private ComboBoxWithHeaderItem selectedProvince = new ComboBoxWithHeaderItem();
        private ComboBoxWithHeaderItem selectedCity = new ComboBoxWithHeaderItem();
        private ComboBoxWithHeaderItem selectedArea = new ComboBoxWithHeaderItem();
        private ComboBoxWithHeaderItem selectedSchool = new ComboBoxWithHeaderItem();
        public ComboBoxWithHeaderItem SelectedProvince
        {
            get => selectedProvince;
            set
            {
                selectedProvince = value;
                RaisePropertyChanged("SelectedProvince");
                // Setting the city to null runs its setter, which clears the area, which in turn
                // clears the school. One province change therefore empties all three lower levels
                // and their hints.
                SelectedCity = null;
                City.Clear();
                HintProvince.Cleanup();
                // A null choice stops after the clearing, with no request sent.
                if (selectedProvince == null) { return; }
                // Value is read back as the long code that the refresh methods stored when they
                // built each item.
                long code = (long)selectedProvince.Value;
                RefreshCity(code);
            }
        }
        public ComboBoxWithHeaderItem SelectedCity
        { 
            get => selectedCity;
            set
            {
                selectedCity = value;
                RaisePropertyChanged("SelectedCity");
                SelectedArea = null;
                Area.Clear();
                HintCity.Cleanup();
                if (selectedCity == null) { return; }
                long code = (long)selectedCity.Value;
                RefreshArea(code);
            }
        }
        public ComboBoxWithHeaderItem SelectedArea
        {
            get => selectedArea;
            set
            {
                selectedArea = value;
                RaisePropertyChanged("SelectedArea");
                SelectedSchool = null;
                School.Clear();
                HintArea.Cleanup();
                // The school request needs both codes, so it is sent only when a city and an area
                // are both chosen.
                if (selectedCity == null) { return; }
                if (selectedArea == null) { return; }
                long cityCode = (long)selectedCity.Value;
                long areaCode = (long)selectedArea.Value;
                RefreshSchool(cityCode, areaCode);
            }
        }
        public ComboBoxWithHeaderItem SelectedSchool
        {
            get => selectedSchool;
            set
            {
                selectedSchool = value;
                RaisePropertyChanged("SelectedSchool");
                // School is the last level, so only its own hint is cleared.
                HintSchool.Cleanup();
            }
        }

        /// <summary>
        /// Each level has a hint model: the registration checks write its alert, and the matching
        /// setter clears it when a new choice is made.
        /// </summary>
        private TextHintModel hintProvince = new TextHintModel();
        public TextHintModel HintProvince
        {
            get => hintProvince;
            set
            {
                hintProvince = value;
                RaisePropertyChanged("HintProvince");
            }
        }
        private TextHintModel hintCity = new TextHintModel();
        public TextHintModel HintCity
        {
            get => hintCity;
            set
            {
                hintCity = value;
                RaisePropertyChanged("HintCity");
            }
        }
        private TextHintModel hintArea = new TextHintModel();
        public TextHintModel HintArea
        {
            get => hintArea;
            set
            {
                hintArea = value;
                RaisePropertyChanged("HintArea");
            }
        }
        private TextHintModel hintSchool = new TextHintModel();
        public TextHintModel HintSchool
        {
            get => hintSchool;
            set
            {
                hintSchool = value;
                RaisePropertyChanged("HintSchool");
            }
        }

        /// <summary>
        /// 刷新省份
        /// </summary>
        public void RefreshProvince()
        {
            // The reply is a JSON array of code and name pairs, sorted by code, and each item gets
            // its sorted position as Index. For example, codes 320000 and 110000 become Index 0
            // for 110000 and Index 1 for 320000.
            HttpHelper.Post(HttpParam.GetProvinceInfo(), (res, resp) =>
            {
                var items = JSON.ToObject<JsonItem[]>(res).OrderBy(t => t.code).ToList();
                Province.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Province.Add(new ComboBoxWithHeaderItem(i, item.name, item.code));
                }
            }, TipManager.Tips);
            // This runs right after the request is sent, before its reply, and clears the whole
            // chain. The province list itself is refilled only when the reply arrives.
            SelectedProvince = null;
        }
        private void RefreshCity(long code)
        {
            HttpHelper.Post(HttpParam.GetCityInfo(code), (res, resp) =>
            {
                // Replies may come in any order: one for a province no longer chosen is dropped, and
                // so for areas and schools.
                if ((long?)selectedProvince?.Value != code) { return; }
                var items = JSON.ToObject<JsonItem[]>(res).OrderBy(t => t.code).ToList();
                City.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    City.Add(new ComboBoxWithHeaderItem(i, item.name, item.code));
                }
            }, TipManager.Tips);
        }
        private void RefreshArea(long code)
        {
            HttpHelper.Post(HttpParam.GetAreaInfo(code), (res, resp) =>
            {
                // A reply is kept only if the city code it was asked for is still the chosen
                // city's code.
                if ((long?)selectedCity?.Value != code) { return; }
                var items = JSON.ToObject<JsonItem[]>(res).OrderBy(t => t.code).ToList();
                Area.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Area.Add(new ComboBoxWithHeaderItem(i, item.name, item.code));
                }
            }, TipManager.Tips);
        }
        private void RefreshSchool(long cityCode, long areaCode)
        {
            HttpHelper.Post(HttpParam.GetSchoolInfo(cityCode, areaCode, SchoolSectionType.HighSchool), (res, resp) =>
            {
                // Only the area code is compared, so the reply is kept whenever the chosen area
                // still has the code that was asked for.
                if ((long?)selectedArea?.Value != areaCode) { return; }
                var items = JSON.ToObject<JsonItem[]>(res).OrderBy(t => t.code).ToList();
                // An empty reply leaves School empty and puts a message on the school hint.
                if (items.Count == 0)
                {
                    HintSchool.Alert = "当前城市无可选学校";
                }
                School.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    School.Add(new ComboBoxWithHeaderItem(i, item.name, item.code));
                }
            }, TipManager.Tips);
        }


        /// <summary>
        /// Each subject flag writes TeacherHint.Entity only when set to true. Clearing a flag
        /// leaves the subject as it was, so the last flag set to true decides the subject.
        /// </summary>
        private bool isEnglish;
		public bool IsEnglish
		{
			get => isEnglish;
            set
            {
                isEnglish = value;
                if (value)
                {
                    TeacherHint.Entity = UserSubject.ENGLISH;
                }
                RaisePropertyChanged("IsEnglish");
            }
		}
        private bool isChinese;
		public bool IsChinese
		{
			get => isChinese;
            set
            {
                isChinese = value;
                if (value)
                {
                    TeacherHint.Entity = UserSubject.CHINESE;
                }
                RaisePropertyChanged("IsChinese");
            }
		}
        private bool isMath;
        public bool IsMath
		{
			get => isMath;
            set
            {
                isMath = value;
                if (value)
                {
                    TeacherHint.Entity = UserSubject.MATHS;
                }
                RaisePropertyChanged("IsMath");
            }
		}
        /// <summary>
        /// Entity stays null until a subject flag is set, and registration is refused while it has
        /// no value.
        /// </summary>
        private EntityHintModel<UserSubject?> teacherHint = new EntityHintModel<UserSubject?>();
        public EntityHintModel<UserSubject?> TeacherHint 
        {
            get => teacherHint;
            set
            {
                teacherHint = value;
                RaisePropertyChanged("TeacherHint");
            }
        }
		/// <summary>
		/// Each input is a TextHintModel: the user edits its Text, and the checks write to its
		/// Alert. The setters raise change so that the new instances made by Cleanup rebind.
		/// </summary>
		private TextHintModel phoneNumber = new TextHintModel();
		public TextHintModel PhoneNumber
		{
			get => phoneNumber;
			set
			{
				phoneNumber = value;
				RaisePropertyChanged("PhoneNumber");
			}
		}
		private TextHintModel phoneCode = new TextHintModel();
		public TextHintModel PhoneCode
		{
			get => phoneCode;
			set
			{
				phoneCode = value;
				RaisePropertyChanged("PhoneCode");
			}
		}
		private TextHintModel newPassword1 = new TextHintModel();
		public TextHintModel NewPassword1
		{
			get => newPassword1;
			set
			{
				newPassword1 = value;
				RaisePropertyChanged("NewPassword1");
			}
		}
		private TextHintModel newPassword2 = new TextHintModel();
		public TextHintModel NewPassword2
		{
			get => newPassword2;
			set
			{
				newPassword2 = value;
				RaisePropertyChanged("NewPassword2");
			}
		}
		private TextHintModel fullName = new TextHintModel();
		public TextHintModel FullName
		{
			get => fullName;
			set
			{
				fullName = value;
				RaisePropertyChanged("FullName");
			}
		}
		/// <summary>
		/// Receives the outcome message of the account request, success or failure.
		/// </summary>
		private TextHintModel hintMsg = new TextHintModel();
		public TextHintModel HintMsg
		{
			get => hintMsg;
			set
			{
				hintMsg = value;
				RaisePropertyChanged("HintMsg");
			}
		}
		#endregion

		#region 操作命令
        /// <summary>
        /// Shared with the login screen, so going back is handled by LoginVM.
        /// </summary>
        public RelayCommand BackCommand => LoginVM.Instance.BackCommand;

		RelayCommand userRegister;
		public RelayCommand UserRegister
		{
			get
			{
				return userRegister ?? (userRegister = new RelayCommand(UserRegisterEvent));
			}
		}
		private void UserRegisterEvent()
		{
            // Checks stop at the first failure, leaving an alert only on the field at fault. The
            // order is subject, phone and code, name, password pair, then province, city, area and
            // school.
            if (!TeacherHint.Entity.HasValue)
            {
                TeacherHint.Alert = "请先选择教师类型";
                return;
            }
            if (!VerifyHelper.PhoneAndCodeVerify(PhoneNumber, PhoneCode))
                return;
            if (string.IsNullOrEmpty(FullName.Text))
            {
                FullName.Alert = "姓名不能为空";
                return;
            }
            if (!VerifyHelper.PasswordVerify(NewPassword1, NewPassword2))
                return;
            // Both null and an item with Index -1 count as no choice.
            if (SelectedProvince == null || SelectedProvince.Index == -1)
            {
                HintProvince.Alert = "未选择省";
                return;
            }
            if (SelectedCity == null || SelectedCity.Index == -1)
            {
                HintCity.Alert = "未选择市";
                return;
            }
            if (SelectedArea == null || SelectedArea.Index == -1)
            {
                HintArea.Alert = "未选择区";
                return;
            }
            if (SelectedSchool == null || SelectedSchool.Index == -1)
            {
                HintSchool.Alert = "未选择学校";
                return;
            }
            // The form is read when the button is pressed, so changing a combo box while the code
            // is checked neither changes what is sent nor meets a cleared selection.
            string password = NewPassword1.Text;
            UserSubject subject = TeacherHint.Entity.Value;
            string fullName = FullName.Text;
            long provinceCode = (long)SelectedProvince.Value;
            string provinceName = SelectedProvince.Name;
            long cityCode = (long)SelectedCity.Value;
            string cityName = SelectedCity.Name;
            long areaCode = (long)SelectedArea.Value;
            string areaName = SelectedArea.Name;
            long schoolCode = (long)SelectedSchool.Value;
            string schoolName = SelectedSchool.Name;
            // Two chained requests: the SMS code is verified first, and its reply supplies the uid
            // and code for the account request.
            HttpHelper.Post(HttpParam.VerifyPhoneCode(
                PhoneNumber.Text, PhoneCode.Text, SendCodeType.REGISTER), (res, resp) =>
                {
                    var json = JSON.ToObject<Dictionary<string, object>>(res);
                    //成功验证后直接使用code注册
                    long uid = long.Parse(json["uid"].ToString());
                    string code = json["code"].ToString();
                    HttpHelper.Post(HttpParam.RegisterAccount(
                        uid, code, password,
                        subject,
                        fullName,
                        provinceCode,
                        provinceName,
                        cityCode,
                        cityName,
                        areaCode,
                        areaName,
                        schoolCode,
                        schoolName,
                        SchoolSectionType.HighSchool
                        ), (regMsg, regResp) =>
                        {
                            var regJson = JSON.ToObject<Dictionary<string, object>>(regMsg);
                            // The phone number in the success message comes from the server reply,
                            // not from the form.
                            var phone = regJson["phone"];
                            //注册成功
                            HintMsg.AlertDelay($"号码[{phone}]注册成功", 1000);
                        }, err =>
                        {
                            HintMsg.AlertDelay("注册失败:"+err, 1000);
                        });
                }, err => PhoneCode.Alert = err);
		}
		#endregion

		public override void Cleanup()
		{

			// Reloading the provinces also nulls the province selection, which clears the city,
			// area and school through the setters.
			RefreshProvince();
            // The flags are cleared before TeacherHint is replaced, so the fresh model starts with
            // no subject.
            IsEnglish = false;
            IsChinese = false;
            IsMath = false;
            TeacherHint = new EntityHintModel<UserSubject?>();
			// Fresh models empty every field and alert, and each setter raises change so the bound
			// view picks up the new instance.
			PhoneNumber = new TextHintModel();
			PhoneCode = new TextHintModel();
			NewPassword1 = new TextHintModel();
			NewPassword2 = new TextHintModel();
			FullName = new TextHintModel();
			HintMsg = new TextHintModel();

            HintProvince = new TextHintModel();
            HintCity = new TextHintModel();
            HintArea = new TextHintModel();
            HintSchool = new TextHintModel();
        }

        /// <summary>
        /// The shape of each element in the province, city, area and school replies; the property
        /// names match the JSON keys.
        /// </summary>
        public class JsonItem
        {
            public long code { get; set; }
            public string name { get; set; }
        }
    }
}
