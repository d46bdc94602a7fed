/*
 * Waits for the sign-in window before showing the sign-in page. The constructor calls
 * SignTimer.Time() and, if Status is already On, calls Jump at once with SignIn or SignInFace.
 * Otherwise a one-second DispatcherTimer repeats that check and jumps on the first tick that sees
 * On. EnterSignCommand lets the user jump early after recording their id. Cleanup stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Face.Views;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    public class VComming : VBase
    {
        public ICommand EnterSignCommand { get; }

        public SignTimerDto SignTimer
        {
            get
            {
                return _signTimer;
            }
            set
            {
                _signTimer = value;
                this.OnPropertyChanged(() => SignTimer);
            }
        }

        private DispatcherTimer timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };

        private SignTimerDto _signTimer = null;
        private bool _isface = false;

        public VComming(SignTimerDto dto, bool isface)
        {
            this.SignTimer = dto;
            this._isface = isface;
            this.SignTimer.Time();            
            if (SignTimer.Status == SignTimeStatus.On)
            {
                if (!_isface)
                    this.Jump(new SignIn(), 0);
                else
                    this.Jump(new SignInFace(), 0);
            }
            else
            {
                timer.Tick += (sender, e) =>
                {
                    SignTimer.Time();
                    if (SignTimer.Status != SignTimeStatus.On)
                        return;
                    // The timer is stopped before jumping so the page is not jumped to again on
                    // later ticks.
                    timer.Stop();
                    if (!_isface)
                    {
                        this.Jump(new SignIn(), 0);
                    }
                    else
                    {
                        this.Jump(new SignInFace(), 0);
                    }
                };
                timer.Start();
                // EnterSignCommand is created only on this branch; when the status is On at
                // construction it stays null.
                EnterSignCommand = new RelayCommand(() =>
                {
                    //将用户id保存在本地
                    var key = "manual_opening_" + App.MeetingId;
                    // The per-meeting list of user ids is read, or started empty when nothing is
                    // stored under the key, then appended to and written back whole.
                    var res = BaseService<GlobalDataService>.Instance.Query<List<string>>(key) ?? new List<string>();
                    res.Add(App.UserId);
                    BaseService<GlobalDataService>.Instance.InsertOrUpdate(key, res);

                    if (!_isface)
                    {
                        this.Jump(new SignIn(), 0);
                    }
                    else
                    {
                        this.Jump(new SignInFace(), 0);
                    }
                });
            }          
        }

        public override void Cleanup()
        {
            // Stopping here keeps the tick handler from running after the view model is cleaned
            // up.
            timer.Stop();
            base.Cleanup();
        }
    }
}
