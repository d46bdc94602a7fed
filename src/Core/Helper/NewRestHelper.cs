/*
 * Sends every server call as a blocking JSON POST through one shared HttpClient and turns the JSON
 * reply into HttpResult types. Post is the one path all calls take; Call, Call<T> and CallList
 * wrap it, and the public methods mostly pick the call name and pack their arguments into an
 * anonymous object. State lives on the instance: BaseUrl comes from configuration on first use,
 * and the token saved by a successful Login is sent as a header with each later request until
 * Logout clears it. Several getters replace missing Data with empty lists or objects so callers
 * can skip null checks.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Models.Entities;
using Newtonsoft.Json;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 服务器接口: every call is a POST of its arguments as JSON to {server_url}api/{call}; the answer is
    /// {Status, Message, Data, Count} (Status 1 = success, else Message). A time-out throws
    /// WebOutTimeException, a network failure NetErrorException.
    /// </summary>
    public class NewRestHelper
    {
        /// <summary>
        /// The login token and base address belong to this shared object; a separately created
        /// instance starts without a token.
        /// </summary>
        public static NewRestHelper Instance { get; } = new NewRestHelper();

        /// <summary>
        /// Static, so all instances reuse one client; its 30-second timeout is what Post reports as
        /// WebOutTimeException.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private string _baseUrl;

        /// <summary>服务器地址, 默认取配置 server_url</summary>
        public string BaseUrl
        {
            // Read from configuration once and cached; assigning null makes the next read consult
            // configuration again.
            get => _baseUrl ?? (_baseUrl = ConfigHelper.Read<string>("server_url"));
            set => _baseUrl = value;
        }

        /// <summary>登录后服务器发的令牌, 之后每次请求带上</summary>
        public string Token { get; private set; }

        #region 通用请求

        /// <summary>
        /// Blocks the calling thread until the reply is read, for up to the timeout. The new()
        /// constraint lets an empty reply still yield a T that carries a message.
        /// </summary>
        private T Post<T>(string call, object args) where T : HttpResult, new()
        {
            // TrimEnd makes a base of "x/" or "x" both give "x/api/Login"; null arguments are sent
            // as the empty object {}.
            var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl.TrimEnd('/') + "/api/" + call)
            {
                Content = new StringContent(JsonConvert.SerializeObject(args ?? new { }), Encoding.UTF8, "application/json")
            };
            // No token header is sent before login or after logout.
            if (Token != null) request.Headers.Add("token", Token);
            HttpResponseMessage response;
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception instead of an
                // AggregateException, so the catch clauses below can match it.
                response = Client.SendAsync(request).GetAwaiter().GetResult();
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient reports its own timeout as a cancelled task.
                throw new WebOutTimeException("请求服务器超时，请检查网络！", ex);
            }
            catch (HttpRequestException ex)
            {
                throw new NetErrorException("网络异常，无法连接服务器！", ex);
            }
            // Disposing releases the connection, also when the status check below throws.
            using (response)
            {
                // A non-success status throws before the body is read, so error bodies are never
                // parsed.
                if (!response.IsSuccessStatusCode)
                    throw new NetErrorException($"服务器异常({(int)response.StatusCode})！");
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // An empty body or the text null deserializes to null; the caller then gets a
                // fresh result holding this message rather than a null reference.
                return JsonConvert.DeserializeObject<T>(body) ?? new T { Message = "服务器无返回数据！" };
            }
        }

        /// <summary>
        /// Server-side failures come back in Status and Message; only transport failures throw.
        /// </summary>
        private HttpResult Call(string call, object args) => Post<HttpResult>(call, args);

        /// <summary>
        /// Data is whatever the reply's Data field deserializes to, and may be null.
        /// </summary>
        private HttpResult<T> Call<T>(string call, object args) => Post<HttpResult<T>>(call, args);

        /// <summary>失败或无数据时返回空列表, 不返回 null</summary>
        private List<T> CallList<T>(string call, object args) => Call<List<T>>(call, args).Data ?? new List<T>();

        #endregion

        #region 登录与活动

        /// <summary>
        /// Adds the Token field that the login reply carries next to Data; it is private, so
        /// callers only see HttpResult&lt;UserInfoDto&gt;.
        /// </summary>
        private class LoginResult : HttpResult<UserInfoDto>
        {
            public string Token { get; set; }
        }

        /// <summary>登录, 成功时保存令牌</summary>
        public HttpResult<UserInfoDto> Login(string account, string password)
        {
            var result = Post<LoginResult>("Login", new { account, password });
            // A failed login leaves any earlier token in place.
            if (result.Status == 1) Token = result.Token;
            return result;
        }

        /// <summary>退出登录, 丢弃令牌 (网络异常也照样退出)</summary>
        public void Logout()
        {
            // Only network and timeout errors are swallowed; any other exception propagates and
            // the token below stays set.
            try { Call("Logout", null); }
            catch (Exception ex) when (ex is NetErrorException || ex is WebOutTimeException) { }
            // Cleared after the call so the Logout request itself still carries the token.
            Token = null;
        }

        /// <summary>用户可见的活动; status 1 = 未结束的</summary>
        public List<ActivityDto> Meetings(string userId, int roleType, int status)
            => CallList<ActivityDto>("Meetings", new { userId, roleType, status });

        /// <summary>
        /// The DTO is posted whole, its properties becoming the request fields; EditEnroll,
        /// AddGuest, EditMeetingCard, UpdateExpansion and GetEnrolList do the same.
        /// </summary>
        public HttpResult AddMeeting(ActivityDto activity) => Call("AddMeeting", activity);

        /// <summary>
        /// Missing Data becomes an empty DTO, so callers can read its members without a null check.
        /// </summary>
        public AttachedItemsDto GetAttachedItems(string meetingId)
            => Call<AttachedItemsDto>("GetAttachedItems", new { meetingId }).Data ?? new AttachedItemsDto();

        /// <summary>
        /// The whole result is returned so callers can show Message when Status is not 1.
        /// </summary>
        public HttpResult<List<FieldsRequest>> GetMeetingFields(string meetingId)
            => Call<List<FieldsRequest>>("GetMeetingFields", new { meetingId });

        /// <summary>
        /// Returns Data as is, so the result is null when the call fails or carries no data.
        /// </summary>
        public MeetingAuthorityDto GetMeetingAuthority(string meetingId, string code)
            => Call<MeetingAuthorityDto>("GetMeetingAuthority", new { meetingId, code }).Data;

        /// <summary>活动报名二维码</summary>
        public List<MeetingQrCodeDto> GetMeetingQrCodes(string meetingId)
            => CallList<MeetingQrCodeDto>("GetMeetingQrCodes", new { meetingId });

        /// <summary>活动的签到人账号, 分页 (pageIndex 从 1 开始), keyword 匹配姓名/账号/手机</summary>
        public HttpResultWithCount<List<UserInfoDto>> GetSignerList(string meetingId, string keyword, int pageIndex, int pageSize)
            => Post<HttpResultWithCount<List<UserInfoDto>>>("GetSignerList", new { meetingId, keyword, pageIndex, pageSize });

        /// <summary>最新的程序版本</summary>
        public VersionDto GetNewestVersion() => Call<VersionDto>("GetNewestVersion", null).Data;

        #endregion

        #region 签到

        /// <summary>
        /// CallList turns failure or missing data into an empty list.
        /// </summary>
        public List<SignPointDto> GetSignPointList(string meetingId, string userId, int roleType)
            => CallList<SignPointDto>("GetSignPointList", new { meetingId, userId, roleType });

        /// <summary>
        /// 检索参会者: 有 keyword 时按关键字 (签到码、RFID、证件号、手机或尾号4位、姓名), 否则按 phone/name/job/company 表单.
        /// Count = 命中总数, Data 最多 5 条 (不为 null), 每条带本签到点的 Jurisdiction/SignInPoint.
        /// </summary>
        public HttpResultWithCount<List<EnrollDetailDto>> SearchGuestByKeyWord(int type, string meetingId, int roleType, string userId, string signerDropId, string keyword,
            string phone = null, string name = null, string job = null, string company = null)
        {
            // Post is used directly to get the counted result type HttpResultWithCount.
            var result = Post<HttpResultWithCount<List<EnrollDetailDto>>>("SearchGuestByKeyWord",
                new { type, meetingId, roleType, userId, signerDropId, keyword, phone, name, job, company });
            // Only Data is patched; Status, Message and Count are returned as received.
            if (result.Data == null) result.Data = new List<EnrollDetailDto>();
            return result;
        }

        public HttpResult<EnrollResultDto> EnrollSign(string meetingId, string enrollId, int roleType, string userId, string signerDropId)
            => Call<EnrollResultDto>("EnrollSign", new { meetingId, enrollId, roleType, userId, signerDropId });

        /// <summary>打印次数加 1</summary>
        public HttpResult UpdatePrintStatus(string enrollId) => Call("UpdatePrintStatus", new { enrollId });

        /// <summary>本签到点最近签到的来宾 (Count = 签到总数)</summary>
        public HttpResultWithCount<List<SignerEnrollRightDto>> GetSignedPageList(string userId, string meetingId, int roleType, string signerDropId)
        {
            // Same pattern as SearchGuestByKeyWord: a counted result whose null Data is replaced
            // by an empty list.
            var result = Post<HttpResultWithCount<List<SignerEnrollRightDto>>>("GetSignedPageList", new { userId, meetingId, roleType, signerDropId });
            if (result.Data == null) result.Data = new List<SignerEnrollRightDto>();
            return result;
        }

        /// <summary>
        /// A missing statistics object becomes a default one.
        /// </summary>
        public MeetingSignStaticDto GetMeetingSignStaticInfo(string userId, string meetingId, int roleType, string signerDropId)
            => Call<MeetingSignStaticDto>("GetMeetingSignStaticInfo", new { userId, meetingId, roleType, signerDropId }).Data ?? new MeetingSignStaticDto();

        /// <summary>绑定 RFID 卡, isSign 时同时签到</summary>
        public HttpResult EnrollWriteRfid(string enrollId, string rfid, string meetingId, string signerDropId, bool isSign, int roleType, string userId)
            => Call("EnrollWriteRfid", new { enrollId, rfid, meetingId, signerDropId, isSign, roleType, userId });

        #endregion

        #region 参会者

        /// <summary>
        /// Unlike the two searches above, a null Data here is passed through unchanged.
        /// </summary>
        public HttpResultWithCount<List<EnrollDetailDto>> GetEnrolList(EnrollListSearchDto query)
            => Post<HttpResultWithCount<List<EnrollDetailDto>>>("GetEnrolList", query);

        /// <summary>参会者详情, 找不到时返回空记录 (不返回 null)</summary>
        public EnrollDetailDto GetEnrolById(string enrollId)
            => Call<EnrollDetailDto>("GetEnrolById", new { enrollId }).Data ?? new EnrollDetailDto { Signer_Code = "" };

        public HttpResult EditEnroll(EnrollShowDto enroll) => Call("EditEnroll", enroll);

        public HttpResult AddGuest(InsertEnrollDto enroll) => Call("AddGuest", enroll);

        /// <summary>
        /// One request carries the target group and the whole id list.
        /// </summary>
        public HttpResult MoveEnrollsGroup(string groupId, List<string> enrollIds)
            => Call("MoveEnrollsGroup", new { groupId, enrollIds });

        /// <summary>活动分组; 给出签到点时只含该点可签的组</summary>
        public List<MeetingGuestGroupDto> GetGroupList(string meetingId, string signerDropId = null)
            => CallList<MeetingGuestGroupDto>("GetGroupList", new { meetingId, signerDropId });

        /// <summary>活动票种; 给出签到点时只含该点售卖的票种</summary>
        public List<MeetingTicketDto> GetTicketList(string meetingId, string signerDropId = null)
            => CallList<MeetingTicketDto>("GetTicketList", new { meetingId, signerDropId });

        #endregion

        #region 参会证

        public List<Meeting_Participate_Card> GetMeetingCardList(string meetingId)
            => CallList<Meeting_Participate_Card>("GetMeetingCardList", new { meetingId });

        /// <summary>保存参会证样式: Id 为空或不存在时新增</summary>
        public HttpResult EditMeetingCard(Meeting_Participate_Card card) => Call("EditMeetingCard", card);

        public HttpResult DeleteMeetingCard(int id) => Call("DeleteMeetingCard", new { id });

        /// <summary>
        /// Calls without arguments post {}, because Post substitutes an empty object for null.
        /// </summary>
        public List<PrintMode> GetPrintModeSetting() => CallList<PrintMode>("GetPrintModeSetting", null);

        public List<PrintPageDto> GetPrintPageSetting() => CallList<PrintPageDto>("GetPrintPageSetting", null);

        #endregion

        #region Excel 导入

        /// <summary>导入模板的列 (活动报名表单字段)</summary>
        public List<NewEnroll_Col> ExcelDownLoad(string meetingId) => CallList<NewEnroll_Col>("ExcelDownLoad", new { meetingId });

        /// <summary>检查整个 Excel 文件 (base64), 通过后服务器缓存数据并返回缓存键</summary>
        public HttpResult<ExcelCheckCach> ExcelCheck(string meetingId, string fileBase64, string groupId, string ticketId)
            => Call<ExcelCheckCach>("ExcelCheck", new { meetingId, fileBase64, groupId, ticketId });

        /// <summary>把检查通过的缓存数据导入为参会者</summary>
        public HttpResult UpLoadExcelCheck(string meetingId, string cacheKey) => Call("UpLoadExcelCheck", new { meetingId, cacheKey });

        #endregion

        #region 人脸

        /// <summary>注册人脸 (替换旧的), isSign 时同时签到</summary>
        public HttpResult<EnrollDetailDto> FaceRegister(string meetingId, string enrollId, string signerDropId, string image64, bool isSign, bool isCover)
            => Call<EnrollDetailDto>("FaceRegister", new { meetingId, enrollId, signerDropId, image64, isSign, isCover });

        /// <summary>人脸识别: Data[0] 为匹配的参会者, 无匹配时 Data 为空</summary>
        public HttpResult<List<EnrollDetailDto>> FaceRecognise(string meetingId, string signerDropId, int roleType, string image64)
            => Call<List<EnrollDetailDto>>("FaceRecognise", new { meetingId, signerDropId, roleType, image64 });

        #endregion

        #region 扩展屏

        /// <summary>扩展屏样式, 未保存过时为默认样式</summary>
        public HttpResult<Meeting_Expansion_Screen> GetExpansion(string meetingId, int type)
            => Call<Meeting_Expansion_Screen>("GetExpansion", new { meetingId, type });

        /// <summary>
        /// The entity is posted whole, including its content JSON string.
        /// </summary>
        public HttpResult UpdateExpansion(Meeting_Expansion_Screen screen) => Call("UpdateExpansion", screen);

        #endregion
    }
}
