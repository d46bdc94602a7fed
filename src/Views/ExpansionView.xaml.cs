/*
 * Shows a full-window screen that draws the current page design from the view model onto the
 * ScreenMap canvas: a background plus positioned text and image controls. Each ExpansionUserDto
 * received through the messenger is queued. A DispatcherTimer then drains the queue, switching to
 * page 1 and showing each user for the configured number of seconds. When the queue is empty it
 * returns to page 0 and stops. Every switch calls RenderControls, which rebuilds the canvas and
 * fills text placeholders from the user being shown.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Messaging;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Callator.Huiwu.Views
{
    /// <summary>
    /// ExpansionView.xaml 的交互逻辑
    /// </summary>
    public partial class ExpansionView : KWindow
    {
        private readonly VExpansionScreen _model;
        /// <summary>
        /// User currently on display; while null, text placeholders stay as typed and the avatar
        /// image is skipped.
        /// </summary>
        private ExpansionUserDto _userDto;
        /// <summary>
        /// Seconds each user stays on screen; the constructor overwrites the default of 5 with the
        /// "signshowtime" setting.
        /// </summary>
        private double _showsecond = 5;
        public ExpansionView(Meeting_Expansion_Screen screen) : base(false)
        {
            InitializeComponent();
            
            this._model = new VExpansionScreen(screen);
            this.InitModel(_model);

            this.Loaded += (sender, e) =>
            {
                // Rendering waits for Loaded so that Width and Height hold the window's real size
                // before controls are scaled to it.
                this.Margin = new Thickness(0);
                this.RenderControls();
            };
            // This queue is shared by the timer's tick handler and the messenger handler, which
            // are the only code that touches it.
            Queue<ExpansionUserDto> signedUsers = new Queue<ExpansionUserDto>();
            // Double.Parse throws if the setting is not a number, so the window then fails to
            // construct.
            _showsecond = Double.Parse(ConfigHelper.Read<string>("signshowtime"));
            
            // The 1 ms interval makes the first tick come almost at once after Start; later ticks
            // use the display time.
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(1) };
            timer.Tick += (sender, e) =>
            {
                // Example with three users queued at 5 seconds each: they are shown at about 0, 5
                // and 10 seconds, and the tick at 15 seconds finds the queue empty.
                if (signedUsers.Any())
                {
                    this._userDto = signedUsers.Dequeue();

                    this._model.ChangePage(1);

                    timer.Interval = TimeSpan.FromSeconds(_showsecond);
                }
                else
                {
                    // On an empty queue, the timer returns to page 0, clears the user and resets
                    // the interval to 1 ms so the next Start fires at once.
                    this._model.ChangePage(0);
                    this._userDto = null;
                    timer.IsEnabled = false;
                    timer.Interval = TimeSpan.FromMilliseconds(1);
                    timer.Stop();
                }

                this.RenderControls();
            };
            timer.IsEnabled = false;
            Messenger.Default.Register<ExpansionUserDto>(this, (dto) => {

                signedUsers.Enqueue(dto);
                // While the timer runs, setting the interval to 1 ms restarts it, so the new
                // arrival's turn comes on the next tick instead of after the current display time.
                if (timer.IsEnabled)
                {
                    timer.Interval = TimeSpan.FromMilliseconds(1);
                }
                else
                {
                    timer.IsEnabled = true;
                    timer.Start();
                }               
            });           

            Messenger.Default.Register(this, Close, "close_expansion");
            // Unregister drops every handler registered for this window, so no message reaches it
            // after it closes.
            this.Closed += (sender, e) => Messenger.Default.Unregister(this);
        }

        private void RenderControls()
        {
            this.ScreenMap.Width = this.Width;
            this.ScreenMap.Height = this.Height;
            this.ScreenMap.Children.Clear();

            var design = _model.CurrentPage;

            string background = design.Background;
            if (!string.IsNullOrWhiteSpace(background))
            {
                // A background starting with "#" is a colour, a path containing "/Contents/" is a
                // pack resource, and anything else is treated as base64 image data.
                if (background.StartsWith("#"))
                    this.ScreenMap.Background = new SolidColorBrush(background.CastTo<Color>());
                else if (background.Contains("/Contents/"))
                {
                    var ib = new ImageBrush();
                    ib.ImageSource = new BitmapImage(new Uri("pack://application:,,," + background, UriKind.Absolute));
                    this.ScreenMap.Background = ib;
                }
                else
                {
                    var ib = new ImageBrush();
                    ib.ImageSource = ImageHelper.BitmapImageFromBase64(background);
                    this.ScreenMap.Background = ib;
                }
            }
            else
                this.ScreenMap.Background = null;

            // The ratio is taken before Size is overwritten, and only the width is used, so
            // heights scale by the same factor. For example, a design 960 wide in a 1920 window
            // gives 2, and Left 100 becomes 200.
            var wr = this.Width / design.Size.Width;

            // Controls are resized in place and Size now matches the window, so a later render at
            // the same width gives a ratio of 1 and does not scale them again.
            design.Size = new SizeDto(this.Width, this.Height);
            var isChange = wr > 1 || wr < 1;

            foreach (var control in design.Controls)
            {
                if (isChange)
                {
                    control.Top = control.Top * wr;
                    control.Left = control.Left * wr;
                    control.Width = control.Width * wr;
                    control.Height = control.Height * wr;
                }

                this.AppendControl(control);
            }
        }

        private void AppendControl(NewExpansionControlDto dto)
        {
            // Type 0 adds a text block and type 1 adds the avatar image; any other type adds
            // nothing.
            if (dto.Type == 0)
            {
                var text = dto.Text;

                if (_userDto != null)
                {
                    // The meeting title comes from App.Meeting rather than from the user.
                    text = dto.Text
                               .Replace("{姓名}", _userDto.Name)
                               .Replace("{职务}", _userDto.Post)
                               .Replace("{公司名称}", _userDto.Company)
                               .Replace("{签到名次}", _userDto.SignPosition.ToString())
                               .Replace("{总签到人数}", _userDto.SignedCount.ToString())
                               .Replace("{座位号}", _userDto.Seat_Num)
                               .Replace("{会议标题}", App.Meeting.Meeting_Name)
                               .Replace("{组别}",_userDto.Group_Name)
                               .Replace("{票种}", _userDto.Ticket_Name);
                    foreach (var ext in _userDto.Extends)
                    {
                        // Keys are lower-cased titles, so the placeholder is matched ignoring case.
                        text = Regex.Replace(text, Regex.Escape("{" + ext.Key + "}"), m => ext.Value ?? "", RegexOptions.IgnoreCase);
                    }
                }

                var tb = new TextBlock()
                {
                    Text = text,
                    Width = dto.Width,
                    Height = dto.Height,
                    FontSize = dto.FontSize,
                    IsHitTestVisible = false,
                    Foreground = new SolidColorBrush(dto.Foreground.CastTo<Color>(Colors.Black))
                };
                Canvas.SetTop(tb, dto.Top);
                Canvas.SetLeft(tb, dto.Left);
                this.ScreenMap.Children.Add(tb);
            }
            else if (dto.Type == 1)
            {
                // Only the avatar placeholder is drawn, and only while a user is being shown.
                if (dto.Text == "{头像}" && _userDto != null)
                {
                    var image = new Image()
                    {
                        Stretch = Stretch.Uniform,
                        Width = dto.Width,
                        Height = dto.Height
                    };
                    image.Source = ImageHelper.BitmapImageFromBase64(_userDto.HeadImage64);
                    Canvas.SetTop(image, dto.Top);
                    Canvas.SetLeft(image, dto.Left);
                    this.ScreenMap.Children.Add(image);
                }
            }
        }

    }
}
