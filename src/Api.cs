using System;
using System.Collections.Generic;
using System.Net.Http;
using DalviTra.Start;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalviTra
{
    public enum SendCodeType { REGISTER, FORGET_PASSWORD }
    public enum UserSubject { ENGLISH, CHINESE, MATHS }
    public enum SchoolSectionType { HighSchool }

    public class TokenModel
    {
        public string token { get; set; }
    }

    public class UserModel
    {
        /// <summary>
        /// The teacher's certification is done.
        /// </summary>
        public bool certified { get; set; }
    }

    /// <summary>
    /// One call to the server: its path under GlobalConfig.ApiHost and its form fields.
    /// </summary>
    public class HttpParam
    {
        public string Path { get; }
        public Dictionary<string, string> Form { get; } = new Dictionary<string, string>();

        HttpParam(string path, params object[] namesAndValues)
        {
            Path = path;
            for (int i = 0; i < namesAndValues.Length; i += 2)
                Form[(string)namesAndValues[i]] = namesAndValues[i + 1]?.ToString();
        }

        public static HttpParam SendPhoneCode(string phone, SendCodeType type) =>
            new HttpParam("sms/send", "phone", phone, "type", type);
        public static HttpParam VerifyPhoneCode(string phone, string code, SendCodeType type) =>
            new HttpParam("sms/verify", "phone", phone, "code", code, "type", type);
        public static HttpParam RegisterAccount(long uid, string code, string password, UserSubject subject, string fullName,
            long provinceCode, string provinceName, long cityCode, string cityName, long areaCode, string areaName,
            long schoolCode, string schoolName, SchoolSectionType section) =>
            new HttpParam("user/register", "uid", uid, "code", code, "password", password, "subject", subject,
                "full_name", fullName, "province_code", provinceCode, "province_name", provinceName,
                "city_code", cityCode, "city_name", cityName, "area_code", areaCode, "area_name", areaName,
                "school_code", schoolCode, "school_name", schoolName, "section", section);
        public static HttpParam ResetPassword(long uid, string code, string password) =>
            new HttpParam("user/reset_password", "uid", uid, "code", code, "password", password);
        public static HttpParam Login(string account, string password) =>
            new HttpParam("user/login", "account", account, "password", password);
        public static HttpParam GetUserInfo() => new HttpParam("user/info", "token", UserInfo.Token?.token);
        public static HttpParam GetProvinceInfo() => new HttpParam("region/province");
        public static HttpParam GetCityInfo(long provinceCode) => new HttpParam("region/city", "province_code", provinceCode);
        public static HttpParam GetAreaInfo(long cityCode) => new HttpParam("region/area", "city_code", cityCode);
        public static HttpParam GetSchoolInfo(long cityCode, long areaCode, SchoolSectionType section) =>
            new HttpParam("region/school", "city_code", cityCode, "area_code", areaCode, "section", section);
        public static HttpParam GetCodeImage() => new HttpParam("qrcode/create");
        public static HttpParam CheckIfScan(string uuid) => new HttpParam("qrcode/check", "uuid", uuid);
    }

    /// <summary>
    /// The server's answer: {code, msg, data}, where code 0 is success.
    /// </summary>
    public class HttpResult
    {
        public int code { get; set; }
        public string msg { get; set; }
        public JToken data { get; set; }

        public T GetData<T>() => data.ToObject<T>();
    }

    public static class HttpHelper
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts the call's form. Code 0 reaches success with data as JSON text; another code
        /// reaches fail with the server's msg, and a network error with its own message. Both
        /// come back on the caller's SynchronizationContext, so on the UI thread under WPF.
        /// </summary>
        public static async void Post(HttpParam param, Action<string, HttpResult> success, Action<string> fail)
        {
            HttpResult result;
            try
            {
                var reply = await client.PostAsync(GlobalConfig.ApiHost + param.Path, new FormUrlEncodedContent(param.Form));
                result = JsonConvert.DeserializeObject<HttpResult>(await reply.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                fail?.Invoke(e.Message);
                return;
            }
            if (result.code == 0)
                success?.Invoke(result.data?.ToString(Formatting.None), result);
            else
                fail?.Invoke(result.msg);
        }
    }
}

namespace DalviTra.Start
{
    public static class GlobalConfig
    {
        public const string ProductName = "DalviTra";

        /// <summary>
        /// The server: the environment variable DALVITRA_API, else the stand-in on this machine.
        /// </summary>
        public static string ApiHost =>
            (Environment.GetEnvironmentVariable("DALVITRA_API") ?? "http://127.0.0.1:5080/").TrimEnd('/') + "/";
    }

    public static class UserInfo
    {
        /// <summary>
        /// The logged-in user's token; HttpParam sends it where the server needs the user.
        /// </summary>
        public static TokenModel Token { get; set; }
    }
}
