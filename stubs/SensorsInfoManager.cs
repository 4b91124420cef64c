// Stand-in for the product's analytics (sensors) service, which is not rebuilt: an event is
// written to the trace log instead of being sent.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DalviTra.Manager
{
    public class SensorsInfoManager
    {
        public static SensorsInfoManager SensorsHelp { get; } = new SensorsInfoManager();

        public static Dictionary<string, object> GetLoginInfo(string type, bool success, string reason) =>
            new Dictionary<string, object> { ["event"] = "Login", ["login_type"] = type, ["is_success"] = success, ["fail_reason"] = reason };

        public void SendEvent(Dictionary<string, object> properties)
        {
            Trace.WriteLine("[sensors] " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
