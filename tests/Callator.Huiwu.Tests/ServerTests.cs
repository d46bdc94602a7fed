/*
 * Integration tests that drive each job through NewRestHelper against the in-process server
 * started by ServerFixture. xUnit builds a new instance of the class for each test, so the
 * constructor resets the store and logs in first. Without that login the server answers every call
 * except Login and GetNewestVersion with a session-expired failure. All tests share the
 * NewRestHelper singleton, so any test that changes its BaseUrl must restore it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Callator.Huiwu.Tests
{
    /// <summary>
    /// Each job's server path, through NewRestHelper as the view models call it, against the stand-in
    /// (seed.json: meeting "1", points "1" 主会场入口 (all groups) / "2" 媒体签到处 (媒体 only), admin/admin123, signer/signer123).
    /// Every test starts from the seed data.
    /// </summary>
    public class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// M is the seeded meeting id.
        /// </summary>
        private const string M = "1";
        private static NewRestHelper R => NewRestHelper.Instance;

        public ServerTests(ServerFixture fixture)
        {
            // The lock matches the one the server's handlers take on the store, so a reset cannot
            // interleave with a request.
            lock (fixture.Store) fixture.Store.Reset();
            // BaseUrl is global state on the singleton, so it is set again before every test.
            R.BaseUrl = fixture.Url;
            // Later calls in each test depend on the session created by this login.
            Assert.Equal(1, R.Login("admin", "admin123").Status);
        }

        /// <summary>
        /// Single makes the test fail unless the keyword matches exactly one guest at that point.
        /// </summary>
        private static EnrollDetailDto Find(string keyword, string point = "1")
            => R.SearchGuestByKeyWord(2, M, 1, "1", point, keyword).Data.Single();

        [Fact]
        public void Login_then_activities_points_and_fields()
        {
            // From here on the session belongs to signer, not admin.
            var login = R.Login("signer", "signer123");
            Assert.Equal(2, login.Data.Role_Type);
            Assert.Contains(R.Meetings(login.Data.Id, 2, 1), m => m.Id == M);
            // The signer's points must come back in exactly this order.
            Assert.Equal(new[] { "1", "2", "4" }, R.GetSignPointList(M, login.Data.Id, 2).Select(p => p.Signer_Drop_Id));
            Assert.True(R.GetMeetingAuthority(M, "signer_drop").Is_Enabled);
            Assert.Contains(R.GetMeetingFields(M).Data, f => f.NameEn == "user_name");
        }

        [Fact]
        public void Search_and_sign_in_then_repeat_is_recorded()
        {
            var guest = Find("0002");
            Assert.Equal("李娜", guest.User_Name);
            Assert.Equal(1, guest.Jurisdiction);

            var sign = R.EnrollSign(M, guest.Id.ToString(), 1, "1", "1");
            Assert.Equal(1, sign.Status);
            // Number and the SignInNumber statistic both read 3 after this sign-in.
            Assert.Equal(3, sign.Data.Number);
            Assert.Equal(3, R.GetMeetingSignStaticInfo("1", M, 1, "1").SignInNumber);
            // The most recent record on the signed list must be this guest.
            Assert.Equal("李娜", R.GetSignedPageList("1", M, 1, "1").Data.OrderByDescending(s => s.SignInTime).First().User_Name);
            R.UpdatePrintStatus(guest.Id.ToString());
            Assert.Equal(1, R.GetEnrolById(guest.Id.ToString()).Print_Status);

            // 重复签到与提前开启由程序把关: 服务端照常记录
            Assert.Equal(3, R.EnrollSign(M, guest.Id.ToString(), 1, "1", "1").Data.Number);
            // Signer_Number counts each sign-in, so the repeat above raises it to 2.
            Assert.Equal(2, R.GetEnrolById(guest.Id.ToString()).Signer_Number);
            var signer = R.Login("signer", "signer123").Data;
            // This signs guest 6 at point 4 under the signer's own id, after switching sessions.
            Assert.Equal(1, R.EnrollSign(M, "6", 2, signer.Id, "4").Status);
            Assert.Equal(1, Find("310115198511202034", "4").Signer_Number);
        }

        [Fact]
        public void Participant_list_filters_and_pages()
        {
            var page = R.GetEnrolList(new EnrollListSearchDto
            {
                MeetingId = M, SignStatus = 0, PrintStatus = -1, CardBindStatus = -1, Audit_Status = 2, PageIndex = 2, PageSize = 2
            });
            // Count is the total number of matching guests (5), not the page size. Page 2 of size
            // 2 holds the third and fourth matches.
            Assert.Equal(5, page.Count);
            Assert.Equal(new[] { "陈静", "赵磊" }, page.Data.Select(e => e.User_Name));
        }

        [Fact]
        public void Add_guest_then_edit_guest()
        {
            var add = new InsertEnrollDto { Meeting_Id = M, User_Name = "吴新", Phone = "13700000001", Group_Id = 2, Source = 2 };
            Assert.True(R.AddGuest(add).IsSuccess);
            // The same guest data sent again is refused, with a message containing 已被.
            Assert.Contains("已被", R.AddGuest(add).Message);
            Assert.Equal(new[] { "普通票" }, R.GetTicketList(M, "3").Select(t => t.Ticket_Name));

            var id = Find("13700000001").Id.ToString();
            // Moving the guest to group 1 is checked below through its group name, 嘉宾.
            var edit = new EnrollShowDto { id = id, Name = "吴新新", Phone = "13700000001", group_id = "1", sign_state = 0, print_state = 1 };
            Assert.Equal(1, R.EditEnroll(edit).Status);
            var saved = R.GetEnrolById(id);
            Assert.Equal(("吴新新", "嘉宾", 1), (saved.User_Name, saved.Group_Name, saved.Print_Status));
        }

        [Fact]
        public void Move_guests_to_a_group()
        {
            // Point 2 accepts only the 媒体 group.
            Assert.Equal(new[] { "媒体" }, R.GetGroupList(M, "2").Select(g => g.Name));
            Assert.Equal(1, R.MoveEnrollsGroup("3", new List<string> { "2", "8" }).Status);
            // Group 3 is 工作人员, so guest 8 has been moved.
            Assert.Equal("工作人员", R.GetEnrolById("8").Group_Name);
        }

        [Fact]
        public void Bind_rfid_card_and_sign_in()
        {
            // With isSign true, binding the card also signs guest 2 in, and the guest can then be
            // found by the card number.
            Assert.Equal(1, R.EnrollWriteRfid("2", "C0000002", M, "1", true, 1, "1").Status);
            Assert.Equal(1, Find("C0000002").Signer_Number);
            // Card A0000001 already belongs to another guest, so binding it to guest 8 is refused.
            Assert.Contains("已绑定", R.EnrollWriteRfid("8", "A0000001", M, "1", false, 1, "1").Message);
        }

        [Fact]
        public void Save_list_and_delete_a_badge()
        {
            // Every print mode must have a page setting that refers to it.
            Assert.All(R.GetPrintModeSetting(), m => Assert.Contains(R.GetPrintPageSetting(), p => p.Print_Stup_Id == m.Id));
            // A card with no Id is created as new. The save at 362 passes the Id and so updates
            // that card in place.
            Assert.Equal(1, R.EditMeetingCard(new Meeting_Participate_Card { Meeting_Id = M, Card_Content = "{\"Name\":\"新证\"}" }).Status);
            var card = R.GetMeetingCardList(M).Single(c => c.Card_Content.Contains("新证"));
            Assert.Equal(1, R.EditMeetingCard(new Meeting_Participate_Card { Id = card.Id, Meeting_Id = M, Card_Content = "{\"Name\":\"改证\"}" }).Status);
            Assert.Contains("改证", R.GetMeetingCardList(M).Single(c => c.Id == card.Id).Card_Content);
            Assert.Equal(1, R.DeleteMeetingCard(card.Id).Status);
            Assert.DoesNotContain(R.GetMeetingCardList(M), c => c.Id == card.Id);
        }

        /// <summary>
        /// Builds an xlsx workbook from rows of strings and returns it as Base64, the form
        /// ExcelCheck takes. Rows may have different lengths, and a row is created only on its
        /// first cell.
        /// </summary>
        private static string Workbook(params string[][] rows)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet();
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            var ms = new MemoryStream();
            book.Write(ms, true);
            return Convert.ToBase64String(ms.ToArray());
        }

        [Fact]
        public void Excel_template_check_and_commit()
        {
            // The template's column titles become the header row of the test workbooks.
            var titles = R.ExcelDownLoad(M).Select(c => c.Title).ToArray();
            Assert.Equal(new[] { "姓名", "手机号", "公司名称", "职务" }, titles.Take(4));

            // A row with a name but no phone is refused, and the message names the empty phone
            // column.
            Assert.Contains("手机号不能为空", R.ExcelCheck(M, Workbook(titles, new[] { "钱多" }), "1", null).Message);
            // The second row's seventh cell, 带证件, must end up in the guest's remark extension, as
            // checked below.
            var check = R.ExcelCheck(M, Workbook(titles, new[] { "钱多", "13600000001" }, new[] { "钱少", "13600000002", "", "", "", "", "带证件" }), "1", null);
            // CountMsg holds the number of valid rows as text.
            Assert.Equal("2", check.Data.CountMsg);
            Assert.Equal(1, R.UpLoadExcelCheck(M, check.Data.CacheKey).Status);
            var added = Find("13600000002");
            Assert.Equal(("嘉宾", "带证件"), (added.Group_Name, added.Extends["remark"]));
            // Committing the same cache key a second time fails, so a check can be committed only
            // once.
            Assert.Equal(0, R.UpLoadExcelCheck(M, check.Data.CacheKey).Status);
        }

        [Fact]
        public void Face_register_then_recognise()
        {
            // The same picture at another size and compression is recognised; a different one is not.
            Assert.Equal(1, R.FaceRegister(M, "3", "2", Jpeg(64, x => x * 4), false, true).Status);
            // The 48-pixel copy of the same gradient must match only guest 3. The inverted
            // gradient below must match no one.
            Assert.Equal(3, R.FaceRecognise(M, "2", 1, Jpeg(48, x => x * 4)).Data.Single().Id);
            Assert.Empty(R.FaceRecognise(M, "2", 1, Jpeg(48, x => 255 - x * 4)).Data);
        }

        /// <summary>size x size grey JPEG whose shade at column x (on a 64-wide scale) is shade(x)</summary>
        private static string Jpeg(int size, Func<int, int> shade)
        {
            using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.L8>(size, size);
            for (var x = 0; x < size; x++)
                for (var y = 0; y < size; y++)
                    image[x, y] = new SixLabors.ImageSharp.PixelFormats.L8((byte)shade(x * 64 / size));
            using var ms = new MemoryStream();
            SixLabors.ImageSharp.ImageExtensions.SaveAsJpeg(image, ms);
            return Convert.ToBase64String(ms.ToArray());
        }

        [Fact]
        public void Save_and_load_extra_screen_layout()
        {
            var screen = R.GetExpansion(M, 0).Data;
            var pages = JArray.Parse(screen.content);
            // The type 0 layout holds two pages, of Types 0 and 1.
            Assert.Equal(new[] { 0, 1 }, pages.Select(p => (int)p["Type"]));
            pages[0]["Background"] = "#FF000000";
            screen.content = pages.ToString();
            Assert.Equal(1, R.UpdateExpansion(screen).Status);
            Assert.Equal("#FF000000", (string)JArray.Parse(R.GetExpansion(M, 0).Data.content)[0]["Background"]);
            // The type 1 layout is unchanged, so layouts are stored separately for each type.
            Assert.NotEqual("#FF000000", (string)JArray.Parse(R.GetExpansion(M, 1).Data.content)[0]["Background"]);
        }

        [Fact]
        public void Wrong_password_is_refused()
        {
            var login = R.Login("admin", "wrong");
            // A wrong password gives Status 0 and this exact message, not an exception.
            Assert.Equal((0, "账号或密码错误！"), (login.Status, login.Message));
        }

        [Fact]
        public void Refused_call_gives_its_message()
        {
            // Guest 2 is in the 嘉宾 group, and point 2 accepts only 媒体, so the sign-in is refused.
            var sign = R.EnrollSign(M, "2", 1, "1", "2");
            Assert.Equal(0, sign.Status);
            Assert.Equal("该签到点没有权限对【嘉宾】组的来宾进行签到！", sign.Message);
        }

        [Fact]
        public void Server_not_running_throws_NetErrorException()
        {
            // Binding port 0 gets a free loopback port. Stopping the listener leaves nothing
            // listening on it, so the request below cannot connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = R.BaseUrl;
            try
            {
                R.BaseUrl = $"http://127.0.0.1:{port}/";
                // A refused connection must surface as NetErrorException rather than as a failed
                // response.
                Assert.Throws<NetErrorException>(() => R.Meetings("1", 1, 1));
            }
            finally { R.BaseUrl = url; }
        }
    }
}
