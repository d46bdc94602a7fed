// Stand-in for the back-end server, which cannot be had.
// It answers exactly the calls NewRestHelper makes: POST /api/{call} with a JSON object of arguments,
// answering {Status, Message, Data, Count} (Status 1 = success, else Message says why), plus GET /head/{id}
// for the face photos it stores. Data lives in memory (DataStore), seeded from seed.json beside it.
// Run: dotnet run --project stubs/Server   (listens on 127.0.0.1, port from appsettings.json)
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Models.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Callator.Huiwu.Server
{
    public static class Program
    {
        public static void Main(string[] args) => ServerHost.Create(DataStore.Load(), null, args).Run();
    }

    public static class ServerHost
    {
        /// <summary>Builds the stand-in; port null = the "Port" setting (default 5080), 0 = any free port.</summary>
        public static WebApplication Create(DataStore store, int? port, string[] args = null)
        {
            var builder = WebApplication.CreateBuilder(args ?? new string[0]);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port ?? app.Configuration.GetValue("Port", 5080)}");

            app.MapPost("/api/{call}", async (string call, HttpContext ctx) =>
            {
                if (!Calls.TryGetValue(call, out var handler)) return Results.NotFound();
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var a = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                object result;
                lock (store)
                {
                    store.Host = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                    store.Token = ctx.Request.Headers["token"];
                    store.User = store.Session(store.Token);
                    result = store.User == null && call != "Login" && call != "GetNewestVersion"
                        ? DataStore.Fail("登录已失效，请重新登录！")
                        : handler(store, a);
                }
                return Results.Content(JsonConvert.SerializeObject(result), "application/json");
            });
            app.MapGet("/head/{id}", (string id) =>
            {
                lock (store)
                    return store.Faces.TryGetValue(id, out var b64) ? Results.Bytes(Convert.FromBase64String(b64), "image/jpeg") : Results.NotFound();
            });
            return app;
        }

        static string S(JObject a, string name) => (string)a[name];
        static int I(JObject a, string name) => (int?)a[name] ?? 0;
        static bool B(JObject a, string name) => (bool?)a[name] ?? false;

        /// <summary>One entry per NewRestHelper call: the argument names are the ones it sends.</summary>
        static readonly Dictionary<string, Func<DataStore, JObject, object>> Calls = new()
        {
            ["Login"] = (s, a) => s.Login(S(a, "account"), S(a, "password")),
            ["Logout"] = (s, a) => s.Logout(s.Token),
            ["Meetings"] = (s, a) => s.Meetings(I(a, "status")),
            ["AddMeeting"] = (s, a) => s.AddMeeting(a.ToObject<ActivityDto>()),
            ["GetAttachedItems"] = (s, a) => s.GetAttachedItems(S(a, "meetingId")),
            ["GetMeetingFields"] = (s, a) => s.GetMeetingFields(S(a, "meetingId")),
            ["GetMeetingAuthority"] = (s, a) => s.GetMeetingAuthority(S(a, "meetingId"), S(a, "code")),
            ["GetMeetingQrCodes"] = (s, a) => s.GetMeetingQrCodes(S(a, "meetingId")),
            ["GetSignerList"] = (s, a) => s.GetSignerList(S(a, "meetingId"), S(a, "keyword"), I(a, "pageIndex"), I(a, "pageSize")),
            ["GetNewestVersion"] = (s, a) => s.GetNewestVersion(),
            ["GetSignPointList"] = (s, a) => s.GetSignPointList(S(a, "meetingId"), S(a, "userId")),
            ["SearchGuestByKeyWord"] = (s, a) => s.SearchGuestByKeyWord(S(a, "meetingId"), S(a, "signerDropId"), S(a, "keyword"),
                S(a, "phone"), S(a, "name"), S(a, "job"), S(a, "company")),
            ["EnrollSign"] = (s, a) => s.EnrollSign(S(a, "meetingId"), S(a, "enrollId"), S(a, "userId"), S(a, "signerDropId")),
            ["UpdatePrintStatus"] = (s, a) => s.UpdatePrintStatus(S(a, "enrollId")),
            ["GetSignedPageList"] = (s, a) => s.GetSignedPageList(S(a, "userId"), S(a, "meetingId"), S(a, "signerDropId")),
            ["GetMeetingSignStaticInfo"] = (s, a) => s.GetMeetingSignStaticInfo(S(a, "userId"), S(a, "meetingId")),
            ["EnrollWriteRfid"] = (s, a) => s.EnrollWriteRfid(S(a, "enrollId"), S(a, "rfid"), S(a, "meetingId"), S(a, "signerDropId"), B(a, "isSign"), S(a, "userId")),
            ["GetEnrolList"] = (s, a) => s.GetEnrolList(a.ToObject<EnrollListSearchDto>()),
            ["GetEnrolById"] = (s, a) => s.GetEnrolById(S(a, "enrollId")),
            ["EditEnroll"] = (s, a) => s.EditEnroll(a.ToObject<EnrollShowDto>()),
            ["AddGuest"] = (s, a) => s.AddGuest(a.ToObject<InsertEnrollDto>()),
            ["MoveEnrollsGroup"] = (s, a) => s.MoveEnrollsGroup(S(a, "groupId"), a["enrollIds"]?.ToObject<List<string>>()),
            ["GetGroupList"] = (s, a) => s.GetGroupList(S(a, "meetingId"), S(a, "signerDropId")),
            ["GetTicketList"] = (s, a) => s.GetTicketList(S(a, "meetingId"), S(a, "signerDropId")),
            ["GetMeetingCardList"] = (s, a) => s.GetMeetingCardList(S(a, "meetingId")),
            ["EditMeetingCard"] = (s, a) => s.EditMeetingCard(a.ToObject<Meeting_Participate_Card>()),
            ["DeleteMeetingCard"] = (s, a) => s.DeleteMeetingCard(I(a, "id")),
            ["GetPrintModeSetting"] = (s, a) => s.GetPrintModeSetting(),
            ["GetPrintPageSetting"] = (s, a) => s.GetPrintPageSetting(),
            ["ExcelDownLoad"] = (s, a) => s.ExcelDownLoad(S(a, "meetingId")),
            ["ExcelCheck"] = (s, a) => s.ExcelCheck(S(a, "meetingId"), S(a, "fileBase64"), S(a, "groupId"), S(a, "ticketId")),
            ["UpLoadExcelCheck"] = (s, a) => s.UpLoadExcelCheck(S(a, "meetingId"), S(a, "cacheKey")),
            ["FaceRegister"] = (s, a) => s.FaceRegister(S(a, "meetingId"), S(a, "enrollId"), S(a, "signerDropId"), S(a, "image64"), B(a, "isSign")),
            ["FaceRecognise"] = (s, a) => s.FaceRecognise(S(a, "meetingId"), S(a, "signerDropId"), S(a, "image64")),
            ["GetExpansion"] = (s, a) => s.GetExpansion(S(a, "meetingId"), I(a, "type")),
            ["UpdateExpansion"] = (s, a) => s.UpdateExpansion(a.ToObject<Meeting_Expansion_Screen>()),
        };
    }
}
