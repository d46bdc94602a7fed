/*
 * Tracks a sign-in window: the constructor and each Time call compare DateTime.Now with the
 * optional begin and end, set Status and Remaining, and raise change events for Status, Remaining
 * and TimeText so bindings refresh. Nothing in the class reschedules itself, so the countdown
 * advances only when its owner calls Time again.
 */
using System;
using Callator.Huiwu.Core.Enums;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 签到时段计时: 创建时和 Time() 按当前时间算出 Status 和倒计时(未开始时到开始, 进行中到结束)
    /// </summary>
    public class SignTimerDto : KNotifyPropertyChanged
    {
        public SignTimerDto(DateTime? begin, DateTime? end)
        {
            BeginTime = begin;
            EndTime = end;
            Time();
        }

        public DateTime? BeginTime { get; }

        public DateTime? EndTime { get; }

        public SignTimeStatus Status { get; private set; }

        /// <summary>倒计时剩余时间</summary>
        public TimeSpan Remaining { get; private set; }

        /// <summary>倒计时文字, 如 "1天 02:03:04"</summary>
        public string TimeText => Remaining.Days > 0 ? $"{Remaining.Days}天 {Remaining:hh\\:mm\\:ss}" : $"{Remaining:hh\\:mm\\:ss}";

        /// <summary>
        /// 重新计算状态; manualOpen(手动提前开启)时未开始算进行中, 已结束仍是已结束
        /// </summary>
        public void Time(bool manualOpen = false)
        {
            var now = DateTime.Now;
            // End takes precedence: a passed end gives End even with manualOpen or no begin.
            if (EndTime.HasValue && now >= EndTime.Value)
                Status = SignTimeStatus.End;
            else if (!manualOpen && BeginTime.HasValue && now < BeginTime.Value)
                Status = SignTimeStatus.Begin;
            else
                Status = SignTimeStatus.On;

            // End has no target, so Remaining is zero. Example: begin 10:00 and now 09:58 give
            // Begin with 00:02:00 left.
            var target = Status == SignTimeStatus.Begin ? BeginTime : Status == SignTimeStatus.On ? EndTime : null;
            Remaining = target.HasValue && target.Value > now ? target.Value - now : TimeSpan.Zero;

            OnPropertyChanged(() => Status);
            OnPropertyChanged(() => Remaining);
            OnPropertyChanged(() => TimeText);
        }
    }
}
