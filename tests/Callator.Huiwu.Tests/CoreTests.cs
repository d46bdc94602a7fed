/*
 * Tests the core helpers without any server. They cover Messenger delivery by recipient type and
 * token, how SignTimerDto derives its status and countdown from a time window, GlobalDataService
 * persistence as seen from a second instance, ConfigHelper reading the shipped settings, and
 * VerifyHelper's length, phone and ID-card checks. The GlobalDataService test writes to a store
 * that outlives the test run. Every other test works only on objects it creates itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Messaging;
using Xunit;

namespace Callator.Huiwu.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Both page classes have the same shape but are separate types, because Messenger routes
        /// by recipient type; a shared token alone must not reach the other page.
        /// </summary>
        private class ListPage { public List<string> Got = new List<string>(); }
        private class CardsPage { public List<string> Got = new List<string>(); }

        [Fact]
        public void Messenger_DeliversByRecipientTypeAndToken_UntilUnregister()
        {
            var messenger = new Messenger();
            var list = new ListPage();
            var cards = new CardsPage();
            messenger.Register(list, () => list.Got.Add("refresh"), "refresh_list");
            // This registration uses the same token as the ListPage one, so the asserts below show
            // that delivery also depends on the recipient type.
            messenger.Register<CardsPage>(cards, () => cards.Got.Add("refresh"), "refresh_list");
            messenger.Register<string>(list, s => list.Got.Add("toast:" + s), "showtoast");
            // This registration has no token, so it should receive only notifications sent with a
            // null token.
            messenger.Register<string>(list, s => list.Got.Add("untokened:" + s));

            // This reaches only the ListPage handler. The CardsPage handler with the same token
            // stays silent, as the assert on cards.Got shows.
            messenger.Notify<ListPage>("refresh_list");
            messenger.Notify<string, ListPage>("hi", "showtoast");
            // A null token reaches only the untokened string handler. The exact three-item list
            // shows that "hi" did not reach it and "dto" did not reach the "showtoast" handler.
            messenger.Notify<string, ListPage>("dto", null);
            // No string handler is registered for CardsPage, so this notification is dropped.
            messenger.Notify<string, CardsPage>("x", "showtoast");
            Assert.Equal(new[] { "refresh", "toast:hi", "untokened:dto" }, list.Got);
            Assert.Empty(cards.Got);

            messenger.Notify<CardsPage>("refresh_list");
            Assert.Equal(new[] { "refresh" }, cards.Got);

            // Unregister removes every registration of the list page, both tokened and untokened,
            // so the count stays at 3 after the two notifications below.
            messenger.Unregister(list);
            messenger.Notify<ListPage>("refresh_list");
            messenger.Notify<string, ListPage>("again", "showtoast");
            Assert.Equal(3, list.Got.Count);
        }

        /// <summary>
        /// Three rows set the window ahead of now, around now and behind now. The fourth row sets a
        /// future window but opens it manually, which counts as On.
        /// </summary>
        [Theory]
        [InlineData(1, 2, false, SignTimeStatus.Begin)]
        [InlineData(-1, 1, false, SignTimeStatus.On)]
        [InlineData(-2, -1, false, SignTimeStatus.End)]
        [InlineData(1, 2, true, SignTimeStatus.On)]
        public void SignTimer_StatusFollowsWindowAndManualOpening(int beginHours, int endHours, bool manual, SignTimeStatus expected)
        {
            var timer = new SignTimerDto(DateTime.Now.AddHours(beginHours), DateTime.Now.AddHours(endHours));
            var changed = new List<string>();
            timer.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Known as soon as it is made (VSignIn reads it right away); manual opening needs Time(true).
            Assert.Equal(manual ? SignTimeStatus.Begin : expected, timer.Status);

            timer.Time(manual);

            Assert.Equal(expected, timer.Status);
            // Time must raise PropertyChanged for TimeText so that bound views refresh.
            Assert.Contains("TimeText", changed);
            // Countdown to the opening before it, to the close inside it, nothing after it.
            var hours = expected == SignTimeStatus.Begin ? beginHours : expected == SignTimeStatus.On ? endHours : 0;
            // The bound allows up to one minute to pass between building the timer and checking
            // it. For the manual row the window closes in 2 hours, so Remaining must be 119–120
            // minutes. For End the range is 0..0, and Math.Max keeps the lower bound from going
            // negative.
            Assert.InRange(timer.Remaining.TotalMinutes, Math.Max(0, hours * 60 - 1), hours * 60);
            // TimeText is always two-digit hours, minutes and seconds, even when the countdown is
            // zero.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", timer.TimeText);
        }

        [Fact]
        public void GlobalDataService_ReadsBackFromANewInstance()
        {
            // One fixed key, so reruns overwrite it instead of adding keys to the user's store; a fresh value each run.
            var key = "test_readback";
            // The new Guid means a value left over from an earlier run cannot make the test pass.
            var value = new List<string> { "u1", Guid.NewGuid().ToString() };
            GlobalDataService.Instance.InsertOrUpdate(key, value);

            // A separate instance reads the value back, so the data must be kept outside the
            // instance that wrote it.
            Assert.Equal(value, new GlobalDataService().Query<List<string>>(key));
            // A key that was never written gives null rather than an exception.
            Assert.Null(GlobalDataService.Instance.Query<List<string>>(key + "_absent"));
        }

        [Fact]
        public void ConfigHelper_ReadsShippedMenusAndSettings()
        {
            var menus = ConfigHelper.ReadList<MenuDto>("menus");

            // The first four menu ids must come back in file order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, menus.Take(4).Select(m => m.Id));
            Assert.Contains(menus, m => m.Url == "SystemUpgrade.xaml");
            Assert.All(menus, m => Assert.False(string.IsNullOrEmpty(m.Image)));
            // The configured server address matches the stub's default port of 5080.
            Assert.Equal("http://127.0.0.1:5080/", ConfigHelper.Read<string>("server_url"));
            // signshowtime is stored as text and must parse to a positive number.
            Assert.True(double.Parse(ConfigHelper.Read<string>("signshowtime")) > 0);
        }

        /// <summary>
        /// Rows: a 2-character name within 1..50 passes; an empty string fails when empty is not
        /// allowed; blanks pass when it is; 21 characters fail against a maximum of 20 even though
        /// empty is allowed.
        /// </summary>
        [Theory]
        [InlineData("张三", 1, 50, false, true)]
        [InlineData("", 1, 50, false, false)]
        [InlineData("  ", 0, 20, true, true)]
        [InlineData("123456789012345678901", 0, 20, true, false)]
        public void VerifyHelper_IsLength(string value, int min, int max, bool allowEmpty, bool ok)
        {
            Assert.Equal(ok, VerifyHelper.IsLength(value, min, max, out var message, allowEmpty));
            // The out message is empty exactly when the check passes.
            Assert.Equal(ok, message == "");
        }

        /// <summary>
        /// The two numbers differ only in their second digit, so the check depends on that digit.
        /// </summary>
        [Theory]
        [InlineData("13800138000", true)]
        [InlineData("12800138000", false)]
        public void VerifyHelper_IsPhone(string phone, bool ok) => Assert.Equal(ok, VerifyHelper.IsPhone(phone));

        /// <summary>
        /// The two 18-digit rows differ only in their last character, so the final check character
        /// is verified. The 15-digit form is accepted and a 17-digit string is not.
        /// </summary>
        [Theory]
        [InlineData("11010519491231002X", true)]
        [InlineData("110105194912310021", false)]
        [InlineData("110105491231002", true)]
        [InlineData("11010519491231002", false)]
        public void VerifyHelper_IsIdCard(string id, bool ok) => Assert.Equal(ok, VerifyHelper.isIDCard(id));
    }
}
