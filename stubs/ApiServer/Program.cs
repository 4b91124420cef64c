// Stand-in for the product's server and for the phone app, which cannot be had here. It answers
// every call that HttpParam makes, for real, from memory (regions from regions.json), and adds the
// phone's part: read an SMS code, scan and confirm a QR code. Every answer is {code, msg, data}:
// code 0 is success, else msg says why in Chinese.
using System.Text.Json.Nodes;

/// <summary>
/// Create maps each route through Post, which reads the form and runs the handler under one lock
/// shared by every route; an ApiError becomes an answer carrying its message. All state lives in
/// dictionaries captured by these closures, so each Create call starts afresh from the one seeded
/// teacher. Registration and reset need calls in order: /sms/send stores a six-digit code under
/// phone and type, /sms/verify swaps it for a one-time code tied to a uid, and the final call
/// consumes that. A QR code must be scanned and then confirmed from the phone within 60 seconds of
/// its creation.
/// </summary>
public static class ApiServer
{
    static readonly TimeSpan QrLife = TimeSpan.FromSeconds(60);

    class User
    {
        public long Uid;
        public string Phone, Password, Name;
        public bool Certified;
    }

    class QrCode
    {
        public DateTime Made = DateTime.UtcNow;
        public User Scanned;
        public string Token;
    }

    class ApiError(string message) : Exception(message);

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var regions = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "regions.json"))).AsArray();
        var gate = new object();
        var users = new Dictionary<string, User>();
        var smsCodes = new Dictionary<string, string>();
        var oneTimeCodes = new Dictionary<string, (long Uid, string Phone, string Type)>();
        var tokens = new Dictionary<string, User>();
        var qrCodes = new Dictionary<string, QrCode>();
        long nextUid = 10001;
        // The one certified teacher; a teacher who registers here is not certified yet.
        users["13800000000"] = new User { Uid = nextUid++, Phone = "13800000000", Password = "123456", Name = "李老师", Certified = true };

        void Post(string path, Func<IFormCollection, object> handler) => app.MapPost(path, async (HttpRequest request) =>
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
            lock (gate)
            {
                try { return Results.Json(new { code = 0, msg = "", data = handler(form) }); }
                catch (ApiError e) { return Results.Json(new { code = 1, msg = e.Message, data = (object)null }); }
            }
        });
        string NewToken(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return token;
        }
        User UserOf(string token) => tokens.TryGetValue(token, out var user) ? user : throw new ApiError("登录已失效,请重新登录");
        QrCode LiveQr(string uuid) => qrCodes.TryGetValue(uuid, out var qr) && qr.Token == null && DateTime.UtcNow - qr.Made < QrLife
            ? qr : throw new ApiError("二维码已失效");
        // A code checked by /sms/verify is good for one registration or reset of the same kind.
        (long Uid, string Phone) UseOneTimeCode(IFormCollection form, string type) =>
            oneTimeCodes.Remove(form["code"].ToString(), out var once) && once.Uid.ToString() == form["uid"] && once.Type == type
                ? (once.Uid, once.Phone) : throw new ApiError("验证已失效,请重新获取验证码");
        IEnumerable<JsonNode> Children(IEnumerable<JsonNode> list, string code, string key) =>
            list.FirstOrDefault(node => node["code"].ToString() == code)?[key].AsArray() ?? throw new ApiError("地区不存在");
        object Items(IEnumerable<JsonNode> list) => list.Select(node => new { code = (long)node["code"], name = (string)node["name"] });
        IEnumerable<JsonNode> AllCities() => regions.SelectMany(province => province["cities"].AsArray());

        Post("/sms/send", form =>
        {
            string phone = form["phone"], type = form["type"];
            if (type == "FORGET_PASSWORD" && !users.ContainsKey(phone))
                throw new ApiError("该手机号未注册");
            var code = Random.Shared.Next(100000, 1000000).ToString();
            smsCodes[phone + "/" + type] = code;
            Console.WriteLine($"[短信] {phone} {type} 验证码: {code}");
            return null;
        });
        Post("/sms/verify", form =>
        {
            string phone = form["phone"], key = phone + "/" + form["type"];
            if (!smsCodes.TryGetValue(key, out var sent) || sent != form["code"])
                throw new ApiError("验证码错误");
            smsCodes.Remove(key);
            var uid = users.TryGetValue(phone, out var user) ? user.Uid : nextUid++;
            var once = Guid.NewGuid().ToString("N");
            oneTimeCodes[once] = (uid, phone, form["type"]);
            return new { uid, code = once };
        });
        Post("/user/register", form =>
        {
            var (uid, phone) = UseOneTimeCode(form, "REGISTER");
            if (users.ContainsKey(phone))
                throw new ApiError("该手机号已注册");
            users[phone] = new User { Uid = uid, Phone = phone, Password = form["password"], Name = form["full_name"] };
            return new { phone };
        });
        Post("/user/reset_password", form =>
        {
            users[UseOneTimeCode(form, "FORGET_PASSWORD").Phone].Password = form["password"];
            return null;
        });
        Post("/user/login", form => users.TryGetValue(form["account"].ToString(), out var user) && user.Password == form["password"]
            ? new { token = NewToken(user) } : throw new ApiError("账号或密码错误"));
        Post("/user/info", form =>
        {
            var user = UserOf(form["token"]);
            return new { uid = user.Uid, phone = user.Phone, name = user.Name, certified = user.Certified };
        });
        Post("/region/province", form => Items(regions));
        Post("/region/city", form => Items(Children(regions, form["province_code"], "cities")));
        Post("/region/area", form => Items(Children(AllCities(), form["city_code"], "areas")));
        Post("/region/school", form => Items(Children(Children(AllCities(), form["city_code"], "areas"), form["area_code"], "schools")
            .Where(school => school["section"].ToString() == form["section"])));
        // Status 0: waiting, 1: scanned, 2: expired, 3: confirmed, with the token of the login.
        Post("/qrcode/create", form =>
        {
            var uuid = Guid.NewGuid().ToString("N");
            qrCodes[uuid] = new QrCode();
            return new { valid_uuid = uuid };
        });
        Post("/qrcode/check", form =>
        {
            if (!qrCodes.TryGetValue(form["uuid"].ToString(), out var qr))
                throw new ApiError("二维码不存在");
            var expired = qr.Token == null && DateTime.UtcNow - qr.Made >= QrLife;
            var info = qr.Scanned == null || expired ? null : new { name = qr.Scanned.Name, avatar_url = "" };
            return new
            {
                token = qr.Token == null ? null : new { token = qr.Token },
                qrcode_info = info,
                status = expired ? 2 : qr.Token != null ? 3 : info != null ? 1 : 0
            };
        });

        // The phone app's part.
        Post("/phone/sms", form => smsCodes.TryGetValue(form["phone"] + "/" + form["type"], out var code)
            ? code : throw new ApiError("没有待用的验证码"));
        Post("/phone/scan", form =>
        {
            LiveQr(form["uuid"]).Scanned = UserOf(form["token"]);
            return null;
        });
        Post("/phone/confirm", form =>
        {
            var user = UserOf(form["token"]);
            var qr = LiveQr(form["uuid"]);
            if (qr.Scanned != user)
                throw new ApiError("请先扫码");
            qr.Token = NewToken(user);
            return null;
        });
        return app;
    }
}
