// Stand-in for the back-end server, which cannot be had: the data and the work of each call.
// Everything is kept in memory, loaded from seed.json (Reset() reloads it).
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using SixLabors.ImageSharp.Processing;

namespace Callator.Huiwu.Server
{
    #region 种子数据的形状 (seed.json)

    public class Seed
    {
        public List<Account> Users { get; set; }
        public List<MeetingData> Meetings { get; set; }
        public List<PrintMode> PrintModes { get; set; }
        public List<PrintPageDto> PrintPages { get; set; }
        public VersionDto Version { get; set; }
        /// <summary>新活动的报名表单字段</summary>
        public List<FieldsRequest> DefaultFields { get; set; }
        /// <summary>默认扩展屏样式: ExpansionDto 页 (Type 0 欢迎页, Type 1 签到页)</summary>
        public JArray DefaultExpansion { get; set; }
    }

    public class Account
    {
        public UserInfoDto User { get; set; }
        public string Password { get; set; }
    }

    public class MeetingData
    {
        public ActivityDto Meeting { get; set; }
        /// <summary>开始/结束日期相对今天的天数</summary>
        public int[] Days { get; set; }
        public AttachedItemsDto Attached { get; set; }
        /// <summary>已开通的功能代码 (如 signer_drop)</summary>
        public List<string> Authorities { get; set; } = new();
        public List<FieldsRequest> Fields { get; set; } = new();
        public List<MeetingGuestGroupDto> Groups { get; set; } = new();
        public List<MeetingTicketDto> Tickets { get; set; } = new();
        public List<PointData> Points { get; set; } = new();
        public List<EnrollDetailDto> Enrolls { get; set; } = new();
        public List<Meeting_Participate_Card> Cards { get; set; } = new();
    }

    public class PointData
    {
        public SignPointDto Point { get; set; }
        /// <summary>签到时间段: 开始/结束相对当前的小时数</summary>
        public double[] Hours { get; set; }
        /// <summary>该点可签到的分组 Id</summary>
        public List<string> Groups { get; set; } = new();
        /// <summary>该点 (报名点) 售卖的票种 Id</summary>
        public List<string> Tickets { get; set; } = new();
        /// <summary>分配到该点的签到人 Id</summary>
        public List<string> Users { get; set; } = new();
    }

    public record SignRecord(string MeetingId, string EnrollId, string PointId, string UserId, DateTime Time);

    #endregion

    public class DataStore
    {
        private readonly string _seedJson;
        public Seed Data { get; private set; }
        public List<SignRecord> Signs { get; } = new();
        /// <summary>人脸: 参会者 Id → 注册的照片 (base64)</summary>
        public Dictionary<string, string> Faces { get; } = new();
        private readonly Dictionary<string, Meeting_Expansion_Screen> _screens = new();
        private readonly Dictionary<string, (string MeetingId, List<EnrollDetailDto> Rows)> _excelCache = new();
        private readonly Dictionary<string, UserInfoDto> _sessions = new();

        /// <summary>本次请求的地址 (拼头像 URL) 与登录用户, set per request by the router</summary>
        public string Host { get; set; }
        public UserInfoDto User { get; set; }
        public string Token { get; set; }

        public DataStore(string seedJson)
        {
            _seedJson = seedJson;
            Reset();
        }

        public static DataStore Load() => new(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));

        /// <summary>回到种子数据 (会话保留)</summary>
        public void Reset()
        {
            Data = JsonConvert.DeserializeObject<Seed>(_seedJson);
            Signs.Clear(); Faces.Clear(); _screens.Clear(); _excelCache.Clear();
            var today = DateTime.Today;
            foreach (var m in Data.Meetings)
            {
                m.Meeting.Begin_Date = today.AddDays(m.Days[0]);
                m.Meeting.End_Date = today.AddDays(m.Days[1]);
                foreach (var p in m.Points)
                {
                    p.Point.Begin_Time = DateTime.Now.AddHours(p.Hours[0]);
                    p.Point.End_Time = DateTime.Now.AddHours(p.Hours[1]);
                }
                // 已签到的种子数据: 记一条在第一个签到点的签到
                foreach (var e in m.Enrolls.Where(e => e.Signer_Number > 0))
                {
                    e.Signer_Time ??= DateTime.Now.AddHours(-1);
                    Signs.Add(new SignRecord(Key(m.Meeting.Id), Key(e.Id), m.Points.FirstOrDefault()?.Point.Signer_Drop_Id, Data.Users[0].User.Id, e.Signer_Time.Value));
                }
            }
        }

        #region 工具

        public static HttpResult Fail(string message) => new() { Status = 0, Message = message };
        public static HttpResult Ok(string message = "操作成功") => new() { Status = 1, Message = message };
        public static HttpResult<T> Ok<T>(T data) => new() { Status = 1, Message = "操作成功", Data = data };
        public static HttpResult<T> Fail<T>(string message) => new() { Status = 0, Message = message };
        static string Key(object id) => id?.ToString();
        static T Clone<T>(T x) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(x));
        /// <summary>第 index 页 (从 1 开始); size 0 = 全部</summary>
        static List<T> Page<T>(List<T> list, int index, int size)
            => size > 0 ? list.Skip((Math.Max(index, 1) - 1) * size).Take(size).ToList() : list;
        static bool Has(string s) => !string.IsNullOrWhiteSpace(s);
        static int NextId(IEnumerable<object> ids) => ids.Select(i => int.TryParse(Key(i), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;

        MeetingData Meeting(string id) => Data.Meetings.FirstOrDefault(m => Key(m.Meeting.Id) == id);
        MeetingData MeetingOf(EnrollDetailDto e) => Data.Meetings.First(m => m.Enrolls.Contains(e));
        EnrollDetailDto Enroll(string id) => Data.Meetings.SelectMany(m => m.Enrolls).FirstOrDefault(e => Key(e.Id) == id);
        PointData Point(MeetingData m, string id) => m?.Points.FirstOrDefault(p => Key(p.Point.Signer_Drop_Id) == id);
        bool IsManager => User?.Role_Type == 1;

        public UserInfoDto Session(string token) => token != null && _sessions.TryGetValue(token, out var u) ? u : null;

        /// <summary>参会者在签到点的权限: Jurisdiction 1 = 该点可签此人所在分组</summary>
        EnrollDetailDto WithRight(MeetingData m, EnrollDetailDto e, string pointId)
        {
            var copy = Clone(e);
            var point = Point(m, pointId);
            copy.Jurisdiction = point == null || point.Groups.Contains(Key(e.Group_Id)) ? 1 : 0;
            copy.SignInPoint = copy.Jurisdiction == 1 ? "" : $"该签到点没有权限对【{e.Group_Name}】组的来宾进行签到！";
            return copy;
        }

        /// <summary>签到名次 (按首次签到先后) 与签到总人数</summary>
        EnrollResultDto Order(string meetingId, string enrollId)
        {
            var order = Signs.Where(s => s.MeetingId == meetingId).OrderBy(s => s.Time).Select(s => s.EnrollId).Distinct().ToList();
            return new EnrollResultDto { Number = order.IndexOf(enrollId) + 1, TotalNumber = order.Count };
        }

        /// <summary>签到: 权限、签到结束时间检查, 记录并计数; 提前开启与重复签到由程序自己把关</summary>
        HttpResult<EnrollResultDto> Sign(MeetingData m, EnrollDetailDto e, string pointId, string userId)
        {
            var point = Point(m, pointId);
            if (Has(pointId) && point == null) return Fail<EnrollResultDto>("签到点不存在！");
            var right = WithRight(m, e, pointId);
            if (right.Jurisdiction != 1) return Fail<EnrollResultDto>(right.SignInPoint);
            if (!IsManager && point != null && DateTime.Now > point.Point.End_Time)
                return Fail<EnrollResultDto>("当前不在该签到点的签到时间内！");
            var meetingId = Key(m.Meeting.Id);
            Signs.Add(new SignRecord(meetingId, Key(e.Id), pointId, userId, DateTime.Now));
            e.Signer_Number = (e.Signer_Number ?? 0) + 1;
            e.Signer_Time ??= DateTime.Now;
            return Ok(Order(meetingId, Key(e.Id)));
        }

        void SetGroup(MeetingData m, EnrollDetailDto e, string groupId)
        {
            var g = m.Groups.FirstOrDefault(x => Key(x.Id) == groupId);
            e.Group_Id = g?.Id; e.Group_Name = g?.Name; e.Group_Code = g?.Code;
        }

        void SetTicket(MeetingData m, EnrollDetailDto e, string ticketId)
        {
            var t = m.Tickets.FirstOrDefault(x => Key(x.Id) == ticketId);
            e.Ticket_Product_Id = Key(t?.Id); e.Ticket_Product_Name = t?.Ticket_Name;
        }

        /// <summary>新参会者: 编号与签到码</summary>
        EnrollDetailDto NewEnroll(MeetingData m)
        {
            var id = NextId(Data.Meetings.SelectMany(x => x.Enrolls).Select(x => (object)x.Id));
            return new EnrollDetailDto { Id = id, Meeting_Id = m.Meeting.Id, Signer_Code = $"{m.Meeting.Id}-{id:D4}", Audit_Status = 2, Is_Available = true, Signer_Number = 0 };
        }

        string PhoneTaken(MeetingData m, string phone, string exceptId)
            => m.Enrolls.FirstOrDefault(x => x.Phone == phone && Key(x.Id) != exceptId)?.User_Name;

        void SetFace(EnrollDetailDto e, string image64)
        {
            Faces[Key(e.Id)] = image64;
            e.Is_Face_Registered = true;
            e.Head = $"{Host}/head/{e.Id}";
        }

        #endregion

        #region 登录与活动

        /// <summary>Login: 密码检查, 发令牌</summary>
        public object Login(string account, string password)
        {
            var a = Data.Users.FirstOrDefault(u => u.User.Account_Name == account);
            if (a == null || a.Password != password) return Fail("账号或密码错误！");
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = a.User;
            return new { Status = 1, Message = "登录成功", Data = a.User, Token = token };
        }

        public HttpResult Logout(string token)
        {
            _sessions.Remove(token ?? "");
            return Ok();
        }

        /// <summary>管理员看全部活动, 签到人只看分配了签到点的活动; status 1 = 未结束</summary>
        public HttpResult<List<ActivityDto>> Meetings(int status)
            => Ok(Data.Meetings.Where(m => IsManager || m.Points.Any(p => p.Users.Contains(Key(User.Id))))
                .Where(m => status != 1 || m.Meeting.End_Date >= DateTime.Today)
                .Select(m => m.Meeting).ToList());

        public HttpResult AddMeeting(ActivityDto a)
        {
            if (!IsManager) return Fail("只有管理员可以创建活动！");
            if (!Has(a?.Meeting_Name)) return Fail("活动名称不能为空！");
            if (a.End_Date < a.Begin_Date) return Fail("结束时间不能早于开始时间！");
            a.Id = NextId(Data.Meetings.Select(m => (object)m.Meeting.Id)).ToString();
            Data.Meetings.Add(new MeetingData
            {
                Meeting = a,
                Attached = new AttachedItemsDto(),
                Authorities = new() { "signer_drop" },
                Fields = Clone(Data.DefaultFields),
            });
            return Ok();
        }

        public HttpResult<AttachedItemsDto> GetAttachedItems(string meetingId)
            => Meeting(meetingId) is { } m ? Ok(m.Attached) : Fail<AttachedItemsDto>("活动不存在！");

        public HttpResult<List<FieldsRequest>> GetMeetingFields(string meetingId)
            => Meeting(meetingId) is { } m ? Ok(m.Fields) : Fail<List<FieldsRequest>>("活动不存在！");

        public HttpResult<MeetingAuthorityDto> GetMeetingAuthority(string meetingId, string code)
            => Meeting(meetingId) is { } m ? Ok(new MeetingAuthorityDto { Is_Enabled = m.Authorities.Contains(code) }) : Fail<MeetingAuthorityDto>("活动不存在！");

        /// <summary>报名二维码: 每个分组一个报名入口</summary>
        public HttpResult<List<MeetingQrCodeDto>> GetMeetingQrCodes(string meetingId)
            => Meeting(meetingId) is { } m
                ? Ok(m.Groups.Select(g => new MeetingQrCodeDto { name = $"{m.Meeting.Meeting_Name}-{g.Name}报名", qr_code = $"{Host}/enroll/{meetingId}?group={g.Id}" }).ToList())
                : Fail<List<MeetingQrCodeDto>>("活动不存在！");

        /// <summary>活动的签到人 (分配到其签到点的账号), 可检索, 分页</summary>
        public HttpResultWithCount<List<UserInfoDto>> GetSignerList(string meetingId, string keyword, int pageIndex, int pageSize)
        {
            var m = Meeting(meetingId);
            if (m == null) return new() { Message = "活动不存在！" };
            var ids = m.Points.SelectMany(p => p.Users).ToHashSet();
            var list = Data.Users.Select(u => u.User).Where(u => u.Role_Type != 1 && ids.Contains(Key(u.Id)))
                .Where(u => !Has(keyword) || $"{u.Name}|{u.Account_Name}|{u.Phone}".Contains(keyword)).ToList();
            return new() { Status = 1, Count = list.Count, Data = Page(list, pageIndex, pageSize) };
        }

        public HttpResult<VersionDto> GetNewestVersion() => Ok(Data.Version);

        #endregion

        #region 签到

        /// <summary>管理员得全部签到点, 签到人只得分配给他的</summary>
        public HttpResult<List<SignPointDto>> GetSignPointList(string meetingId, string userId)
            => Meeting(meetingId) is { } m
                ? Ok(m.Points.Where(p => IsManager || p.Users.Contains(userId)).Select(p => p.Point).ToList())
                : Fail<List<SignPointDto>>("活动不存在！");

        /// <summary>
        /// 检索: 有关键字时按关键字 (签到码/RFID/证件号/手机/手机尾号4位/姓名) 精确匹配, 否则按表单 (手机/姓名/职务/公司, 包含匹配).
        /// (type 是签到模式或 1/2, 两种都会带关键字, 所以不据它区分.) 最多 5 条, Count = 命中总数.
        /// </summary>
        public HttpResultWithCount<List<EnrollDetailDto>> SearchGuestByKeyWord(string meetingId, string pointId, string keyword,
            string phone, string name, string job, string company)
        {
            var m = Meeting(meetingId);
            if (m == null) return new() { Message = "活动不存在！" };
            IEnumerable<EnrollDetailDto> hits;
            bool Like(string value, string part) => !Has(part) || (value ?? "").Contains(part.Trim());
            if (Has(keyword))
            {
                var k = keyword.Trim();
                hits = m.Enrolls.Where(e => e.Signer_Code == k || e.RFID == k || e.Card_Id == k || e.Phone == k || e.User_Name == k
                    || (k.Length == 4 && k.All(char.IsDigit) && (e.Phone ?? "").EndsWith(k)));
            }
            else if (Has(phone) || Has(name) || Has(job) || Has(company))
                hits = m.Enrolls.Where(e => Like(e.Phone, phone) && Like(e.User_Name, name) && Like(e.Position, job) && Like(e.Company, company));
            else
                return new() { Message = "请输入检索条件！" };
            var list = hits.Where(e => e.Audit_Status == 2).ToList();
            if (list.Count == 0) return new() { Status = 1, Message = "未检索到信息", Data = new() };
            return new() { Status = 1, Count = list.Count, Data = list.Take(5).Select(e => WithRight(m, e, pointId)).ToList() };
        }

        public HttpResult<EnrollResultDto> EnrollSign(string meetingId, string enrollId, string userId, string pointId)
        {
            var m = Meeting(meetingId);
            var e = m?.Enrolls.FirstOrDefault(x => Key(x.Id) == enrollId);
            return e == null ? Fail<EnrollResultDto>("未找到该参会者！") : Sign(m, e, pointId, userId);
        }

        public HttpResult UpdatePrintStatus(string enrollId)
        {
            var e = Enroll(enrollId);
            if (e == null) return Fail("未找到该参会者！");
            e.Print_Status++;
            return Ok();
        }

        /// <summary>本签到点 (签到人: 本人在本点) 的签到记录, 最新在前; Count = 记录总数</summary>
        public HttpResultWithCount<List<SignerEnrollRightDto>> GetSignedPageList(string userId, string meetingId, string pointId)
        {
            var m = Meeting(meetingId);
            if (m == null) return new() { Message = "活动不存在！" };
            var rows = Signs.Where(s => s.MeetingId == meetingId && s.PointId == pointId && (IsManager || s.UserId == userId))
                .OrderByDescending(s => s.Time).ToList();
            return new()
            {
                Status = 1, Count = rows.Count,
                Data = rows.Take(20).Select(s => (s, e: m.Enrolls.FirstOrDefault(x => Key(x.Id) == s.EnrollId))).Where(x => x.e != null)
                    .Select(x => new SignerEnrollRightDto { User_Name = x.e.User_Name, Company = x.e.Company, Group_Name = x.e.Group_Name, SignInTime = x.s.Time }).ToList()
            };
        }

        public HttpResult<MeetingSignStaticDto> GetMeetingSignStaticInfo(string userId, string meetingId)
        {
            var m = Meeting(meetingId);
            if (m == null) return Fail<MeetingSignStaticDto>("活动不存在！");
            var signs = Signs.Where(s => s.MeetingId == meetingId).ToList();
            return Ok(new MeetingSignStaticDto
            {
                WillNumber = m.Enrolls.Count(e => e.Audit_Status == 2),
                TheAccountSignInNumber = signs.Where(s => s.UserId == userId).Select(s => s.EnrollId).Distinct().Count(),
                SignInNumber = signs.Select(s => s.EnrollId).Distinct().Count(),
            });
        }

        /// <summary>绑定 (或换绑) RFID 卡; isSign 时同时签到</summary>
        public HttpResult EnrollWriteRfid(string enrollId, string rfid, string meetingId, string pointId, bool isSign, string userId)
        {
            var m = Meeting(meetingId);
            var e = m?.Enrolls.FirstOrDefault(x => Key(x.Id) == enrollId);
            if (e == null) return Fail("未找到该参会者！");
            if (!Has(rfid)) return Fail("卡号不能为空！");
            var holder = m.Enrolls.FirstOrDefault(x => x.RFID == rfid && x != e);
            if (holder != null) return Fail($"该卡已绑定参会者【{holder.User_Name}】！");
            if (isSign)
            {
                var right = WithRight(m, e, pointId);
                if (right.Jurisdiction != 1) return Fail(right.SignInPoint);
            }
            e.RFID = rfid;
            if (isSign && !Signs.Any(s => s.EnrollId == enrollId && s.PointId == pointId))
            {
                var signed = Sign(m, e, pointId, userId);
                if (signed.Status != 1) return Fail("绑卡成功，签到失败：" + signed.Message);
            }
            return Ok();
        }

        #endregion

        #region 参会者

        /// <summary>参会者列表: 签到/打印/绑卡状态 (-1 不限), 分组, 票种, 关键字, 签到时间段, 审核状态, 分页 (从 1 开始)</summary>
        public HttpResultWithCount<List<EnrollDetailDto>> GetEnrolList(EnrollListSearchDto q)
        {
            var m = Meeting(Key(q.MeetingId));
            if (m == null) return new() { Message = "活动不存在！" };
            var k = q.KeyWord?.Trim();
            var list = m.Enrolls.Where(e =>
                (q.SignStatus == -1 || (e.Signer_Number > 0) == (q.SignStatus == 1))
                && (q.PrintStatus == -1 || (e.Print_Status > 0) == (q.PrintStatus == 1))
                && (q.CardBindStatus == -1 || Has(e.RFID) == (q.CardBindStatus == 1))
                && (!Has(q.Group_Id) || Key(e.Group_Id) == q.Group_Id)
                && (!Has(q.Ticket_Product_Id) || e.Ticket_Product_Id == q.Ticket_Product_Id)
                && (!Has(k) || (e.User_Name ?? "").Contains(k) || (e.Phone ?? "").Contains(k) || (e.Signer_Code ?? "").Contains(k))
                && (q.SingerStartTime == null || e.Signer_Time >= q.SingerStartTime)
                && (q.SingerEndTime == null || e.Signer_Time <= q.SingerEndTime)
                && (q.Audit_Status <= 0 || e.Audit_Status == q.Audit_Status)).ToList();
            return new() { Status = 1, Count = list.Count, Data = Page(list, q.PageIndex, q.PageSize) };
        }

        public HttpResult<EnrollDetailDto> GetEnrolById(string enrollId)
            => Enroll(enrollId) is { } e ? Ok(e) : Fail<EnrollDetailDto>("未找到该参会者！");

        /// <summary>修改参会者: 基本信息、分组、票种、签到次数 (0 = 取消签到)、打印次数; HeadImage64 非空时换人脸照片</summary>
        public HttpResult EditEnroll(EnrollShowDto d)
        {
            var e = Enroll(d.id);
            if (e == null) return Fail("未找到该参会者！");
            var m = MeetingOf(e);
            if (!Has(d.Name) || !Has(d.Phone)) return Fail("姓名和手机号不能为空！");
            if (PhoneTaken(m, d.Phone, d.id) is { } other) return Fail($"手机号已被参会者【{other}】使用！");
            e.User_Name = d.Name; e.Phone = d.Phone; e.Card_Id = d.Card_Id; e.Company = d.Company; e.Position = d.Position; e.Seat_Num = d.Seat_Num;
            SetGroup(m, e, d.group_id);
            if (m.Attached.Is_SaleTicket) SetTicket(m, e, d.Ticket_Product_Id);
            e.Print_Status = d.print_state;
            var count = d.sign_state ?? 0;
            if (count == 0) { Signs.RemoveAll(s => s.EnrollId == d.id); e.Signer_Time = null; }
            else if (!Signs.Any(s => s.EnrollId == d.id)) { Signs.Add(new SignRecord(Key(m.Meeting.Id), d.id, null, Key(User.Id), DateTime.Now)); e.Signer_Time = DateTime.Now; }
            e.Signer_Number = count;
            if (Has(d.HeadImage64)) SetFace(e, d.HeadImage64);
            return Ok();
        }

        /// <summary>现场添加参会者 (head 非空时注册人脸)</summary>
        public HttpResult AddGuest(InsertEnrollDto d)
        {
            var m = Meeting(Key(d.Meeting_Id));
            if (m == null) return Fail("活动不存在！");
            if (!Has(d.User_Name) || !Has(d.Phone)) return Fail("姓名和手机号不能为空！");
            if (PhoneTaken(m, d.Phone, null) is { } other) return Fail($"手机号已被参会者【{other}】使用！");
            var e = NewEnroll(m);
            e.User_Name = d.User_Name; e.Phone = d.Phone; e.Company = d.Company; e.Position = d.Position; e.Card_Id = d.Card_Id; e.Source = d.Source;
            SetGroup(m, e, Key(d.Group_Id));
            SetTicket(m, e, Key(d.Ticket_Product_Id));
            m.Enrolls.Add(e);
            if (Has(d.head)) SetFace(e, d.head);
            return Ok();
        }

        public HttpResult MoveEnrollsGroup(string groupId, List<string> enrollIds)
        {
            if (enrollIds == null || enrollIds.Count == 0) return Fail("请选择参会者！");
            var list = enrollIds.Select(Enroll).ToList();
            if (list.Any(e => e == null)) return Fail("未找到参会者！");
            var m = MeetingOf(list[0]);
            if (!m.Groups.Any(g => Key(g.Id) == groupId)) return Fail("分组不存在！");
            list.ForEach(e => SetGroup(m, e, groupId));
            return Ok();
        }

        public HttpResult<List<MeetingGuestGroupDto>> GetGroupList(string meetingId, string pointId)
        {
            var m = Meeting(meetingId);
            if (m == null) return Fail<List<MeetingGuestGroupDto>>("活动不存在！");
            var point = Point(m, pointId);
            return Ok(m.Groups.Where(g => point == null || point.Groups.Contains(Key(g.Id))).ToList());
        }

        public HttpResult<List<MeetingTicketDto>> GetTicketList(string meetingId, string pointId)
        {
            var m = Meeting(meetingId);
            if (m == null) return Fail<List<MeetingTicketDto>>("活动不存在！");
            var point = Point(m, pointId);
            return Ok(m.Tickets.Where(t => point == null || point.Tickets.Contains(Key(t.Id))).ToList());
        }

        #endregion

        #region 参会证

        public HttpResult<List<Meeting_Participate_Card>> GetMeetingCardList(string meetingId)
            => Meeting(meetingId) is { } m ? Ok(m.Cards.Where(c => !c.Is_Del).ToList()) : Fail<List<Meeting_Participate_Card>>("活动不存在！");

        /// <summary>保存参会证样式: Id 为空或未知时新增; 设为默认时取消其它默认</summary>
        public HttpResult EditMeetingCard(Meeting_Participate_Card c)
        {
            var m = Meeting(Key(c.Meeting_Id));
            if (m == null) return Fail("活动不存在！");
            if (!Has(c.Card_Content)) return Fail("参会证样式内容不能为空！");
            var old = m.Cards.FirstOrDefault(x => Has(Key(c.Id)) && Key(x.Id) == Key(c.Id) && !x.Is_Del);
            if (old == null)
            {
                c.Id = NextId(Data.Meetings.SelectMany(x => x.Cards).Select(x => (object)x.Id));
                c.Create_Date = DateTime.Now;
                m.Cards.Add(old = c);
            }
            else
            {
                old.Card_Content = c.Card_Content; old.Is_Default = c.Is_Default; old.Meeting_Group_Code = c.Meeting_Group_Code; old.Ticket_Id = c.Ticket_Id;
            }
            if (old.Is_Default) m.Cards.Where(x => x != old).ToList().ForEach(x => x.Is_Default = false);
            return Ok();
        }

        public HttpResult DeleteMeetingCard(int id)
        {
            var c = Data.Meetings.SelectMany(m => m.Cards).FirstOrDefault(x => x.Id == id && !x.Is_Del);
            if (c == null) return Fail("参会证样式不存在！");
            if (c.Is_Default) return Fail("默认参会证样式不能删除！");
            c.Is_Del = true;
            return Ok();
        }

        public HttpResult<List<PrintMode>> GetPrintModeSetting() => Ok(Data.PrintModes);

        public HttpResult<List<PrintPageDto>> GetPrintPageSetting() => Ok(Data.PrintPages);

        #endregion

        #region Excel 导入

        /// <summary>导入模板的列: 活动的报名字段 (图片除外)</summary>
        public HttpResult<List<NewEnroll_Col>> ExcelDownLoad(string meetingId)
            => Meeting(meetingId) is { } m ? Ok(TemplateFields(m).Select(f => new NewEnroll_Col { Title = f.Title }).ToList()) : Fail<List<NewEnroll_Col>>("活动不存在！");

        static IEnumerable<FieldsRequest> TemplateFields(MeetingData m) => m.Fields.Where(f => f.Type != FiledTypeEnum.Image);

        /// <summary>检查 Excel: 表头与模板一致, 姓名手机必填, 手机不重复, 行数; 通过后缓存待导入的行</summary>
        public HttpResult<ExcelCheckCach> ExcelCheck(string meetingId, string fileBase64, string groupId, string ticketId)
        {
            var m = Meeting(meetingId);
            if (m == null) return Fail<ExcelCheckCach>("活动不存在！");
            ISheet sheet;
            try { sheet = WorkbookFactory.Create(new MemoryStream(Convert.FromBase64String(fileBase64 ?? ""))).GetSheetAt(0); }
            catch (Exception) { return Fail<ExcelCheckCach>("无法读取Excel文件，请使用下载的模板！"); }
            var fmt = new DataFormatter();
            string Cell(IRow r, int i) => r?.GetCell(i) is { } c ? fmt.FormatCellValue(c).Trim() : "";
            var header = sheet.GetRow(sheet.FirstRowNum);
            var columns = Enumerable.Range(0, Math.Max((int)(header?.LastCellNum ?? 0), 0)).Select(i => Cell(header, i)).ToList();
            var fields = TemplateFields(m).ToList();
            var missing = fields.Where(f => !columns.Contains(f.Title)).Select(f => f.Title).ToList();
            if (missing.Count > 0) return Fail<ExcelCheckCach>($"Excel表头与模板不一致，缺少列：{string.Join("、", missing)}");
            var rows = new List<EnrollDetailDto>();
            var errors = new List<string>();
            var phones = new HashSet<string>(m.Enrolls.Select(e => e.Phone));
            for (var r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                var values = fields.ToDictionary(f => f.NameEn, f => Cell(row, columns.IndexOf(f.Title)));
                if (values.Values.All(v => v == "")) continue;
                var o = new JObject();
                foreach (var v in values) o[v.Key] = v.Value;
                var e = o.ToObject<EnrollDetailDto>();
                // 自定义字段 (无同名属性的列) 存入 Extends, 键为 NameEn 小写
                e.Extends = values.Where(v => typeof(EnrollDetailDto).GetProperty(v.Key, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) == null)
                    .ToDictionary(v => v.Key.ToLower(), v => v.Value);
                if (!Has(e.User_Name)) errors.Add($"第{r + 1}行姓名不能为空");
                if (!Has(e.Phone)) errors.Add($"第{r + 1}行手机号不能为空");
                else if (!phones.Add(e.Phone)) errors.Add($"第{r + 1}行手机号{e.Phone}重复");
                rows.Add(e);
            }
            if (errors.Count > 0) return Fail<ExcelCheckCach>(string.Join("；", errors.Take(10)));
            if (rows.Count == 0) return Fail<ExcelCheckCach>("Excel中没有参会者数据！");
            if (rows.Count > 1000) return Fail<ExcelCheckCach>("单次最多导入1000条数据！");
            foreach (var e in rows) { SetGroup(m, e, groupId); SetTicket(m, e, ticketId); }
            var key = Guid.NewGuid().ToString("N");
            _excelCache[key] = (meetingId, rows);
            return Ok(new ExcelCheckCach { CacheKey = key, CountMsg = rows.Count.ToString() });
        }

        /// <summary>导入已检查的缓存数据</summary>
        public HttpResult UpLoadExcelCheck(string meetingId, string cacheKey)
        {
            if (cacheKey == null || !_excelCache.Remove(cacheKey, out var cache) || cache.MeetingId != meetingId)
                return Fail("导入数据已失效，请重新上传Excel！");
            var m = Meeting(meetingId);
            foreach (var row in cache.Rows)
            {
                if (PhoneTaken(m, row.Phone, null) != null) continue;
                var e = NewEnroll(m);
                row.Id = e.Id; row.Meeting_Id = e.Meeting_Id; row.Signer_Code = e.Signer_Code; row.Audit_Status = 2; row.Is_Available = true; row.Signer_Number = 0;
                m.Enrolls.Add(row);
            }
            return Ok($"导入{cache.Rows.Count}条记录");
        }

        #endregion

        #region 人脸

        /// <summary>注册人脸: 保存照片为该参会者的人脸与头像 (替换旧的); isSign 时同时签到</summary>
        public HttpResult<EnrollDetailDto> FaceRegister(string meetingId, string enrollId, string pointId, string image64, bool isSign)
        {
            var m = Meeting(meetingId);
            var e = m?.Enrolls.FirstOrDefault(x => Key(x.Id) == enrollId);
            if (e == null) return Fail<EnrollDetailDto>("未找到该参会者！");
            if (!Has(image64)) return Fail<EnrollDetailDto>("人脸照片不能为空！");
            if (isSign)
            {
                var right = WithRight(m, e, pointId);
                if (right.Jurisdiction != 1) return Fail<EnrollDetailDto>(right.SignInPoint);
            }
            SetFace(e, image64);
            if (isSign && !Signs.Any(s => s.EnrollId == enrollId && s.PointId == pointId))
            {
                var signed = Sign(m, e, pointId, Key(User.Id));
                if (signed.Status != 1) return Fail<EnrollDetailDto>("注册成功，签到失败：" + signed.Message);
            }
            return Ok(WithRight(m, e, pointId));
        }

        /// <summary>
        /// 人脸识别: 与已注册的照片比对, 不重建人脸服务. 两图都解码并缩成 16x16 灰度, 平均像素差最小且不超过
        /// 24 (0-255) 者即匹配, 所以同一画面重新压缩或缩放后仍能认出. (ImageSharp 随 NPOI 而来; System.Drawing 在此不可用.)
        /// </summary>
        public HttpResult<List<EnrollDetailDto>> FaceRecognise(string meetingId, string pointId, string image64)
        {
            var m = Meeting(meetingId);
            if (m == null) return Fail<List<EnrollDetailDto>>("活动不存在！");
            var probe = Thumb(image64);
            if (probe == null) return Fail<List<EnrollDetailDto>>("图片格式错误！");
            double Distance(EnrollDetailDto e) => Faces.TryGetValue(Key(e.Id), out var f) && Thumb(f) is { } t
                ? probe.Zip(t, (a, b) => Math.Abs(a - b)).Average() : double.MaxValue;
            return Ok(m.Enrolls.Select(e => (e, d: Distance(e))).Where(x => x.d <= 24).OrderBy(x => x.d)
                .Take(1).Select(x => WithRight(m, x.e, pointId)).ToList());
        }

        /// <summary>照片的 16x16 灰度像素; 不是图片时为 null</summary>
        static byte[] Thumb(string image64)
        {
            try
            {
                using var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.L8>(Convert.FromBase64String(image64 ?? ""));
                image.Mutate(x => x.Resize(16, 16));
                var pixels = new byte[256];
                image.CopyPixelDataTo(pixels);
                return pixels;
            }
            catch (Exception) { return null; }
        }

        #endregion

        #region 扩展屏

        /// <summary>保存过的样式, 否则默认样式 (欢迎页与签到页)</summary>
        public HttpResult<Meeting_Expansion_Screen> GetExpansion(string meetingId, int type)
        {
            if (Meeting(meetingId) == null) return Fail<Meeting_Expansion_Screen>("活动不存在！");
            // 人脸签到扩展屏 (type 1) 的欢迎页另有摄像头区域 (控件 Type 2), 设计页无法添加它
            var pages = (JArray)Data.DefaultExpansion.DeepClone();
            if (type == (int)Core.Enums.ExpansionScreenType.EnrollFace) ((JArray)pages.First(p => (int?)p["Type"] == 0)["Controls"]).Add(JObject.FromObject(new { Id = 2, Type = 2, Width = 480, Height = 480, Top = 570, Left = 720 }));
            return Ok(_screens.TryGetValue($"{meetingId}:{type}", out var s) ? s
                : new Meeting_Expansion_Screen { Meeting_Id = meetingId, Type = type, content = pages.ToString(Formatting.None) });
        }

        public HttpResult UpdateExpansion(Meeting_Expansion_Screen s)
        {
            if (Meeting(Key(s.Meeting_Id)) == null) return Fail("活动不存在！");
            try
            {
                var pages = JArray.Parse(s.content ?? "");
                if (!pages.Any(p => (int?)p["Type"] == 0) || !pages.Any(p => (int?)p["Type"] == 1)) return Fail("扩展屏样式缺少欢迎页或签到页！");
            }
            catch (JsonException) { return Fail("扩展屏样式格式错误！"); }
            _screens[$"{s.Meeting_Id}:{s.Type}"] = s;
            return Ok();
        }

        #endregion
    }
}
