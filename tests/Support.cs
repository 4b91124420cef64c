using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using DalviTra;
using Newtonsoft.Json.Linq;

// The tests share the server and the DALVITRA_API setting, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTra.Tests
{
    /// <summary>
    /// The stand-in server, started once on a free loopback port, and what the tests ask of it.
    /// </summary>
    static class Support
    {
        public static readonly string Api = FreeUrl();
        static readonly HttpClient http = new HttpClient();

        static Support()
        {
            ApiServer.Create(new[] { "--urls", Api }).StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("DALVITRA_API", Api);
        }

        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// The SMS code that the server sent, read as the phone stand-in reads it.
        /// </summary>
        public static async Task<string> Sms(string phone, SendCodeType type)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["phone"] = phone, ["type"] = type.ToString() });
            var reply = await http.PostAsync(Api + "phone/sms", form);
            return (string)JObject.Parse(await reply.Content.ReadAsStringAsync())["data"];
        }

        /// <summary>
        /// A call through HttpHelper: "ok", or the message that reached fail.
        /// </summary>
        public static Task<string> Call(HttpParam param)
        {
            var done = new TaskCompletionSource<string>();
            HttpHelper.Post(param, (data, result) => done.SetResult("ok"), done.SetResult);
            return done.Task;
        }

        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        public static async Task Choose(ObservableCollection<ComboBoxWithHeaderItem> list, string name, Action<ComboBoxWithHeaderItem> select)
        {
            await Until(() => list.Any(item => item.Name == name));
            select(list.First(item => item.Name == name));
        }

        /// <summary>
        /// Runs a test as the view models run under WPF: every callback on one thread.
        /// </summary>
        public static void OnUiThread(Func<Task> test)
        {
            var ui = new UiContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                _ = Api;
                var task = test();
                while (!task.IsCompleted)
                    if (ui.Queue.TryTake(out var work, 20))
                        work.callback(work.state);
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        class UiContext : SynchronizationContext
        {
            public readonly BlockingCollection<(SendOrPostCallback callback, object state)> Queue = new();

            public override void Post(SendOrPostCallback callback, object state) => Queue.Add((callback, state));
        }
    }
}
