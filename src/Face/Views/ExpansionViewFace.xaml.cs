/*
 * Draws the face sign-in secondary screen from page layouts stored as JSON on the screen entity.
 * ShowGuestInfo rebuilds the canvas from a page chosen by whether a guest is present, and in doing
 * so recreates the camera area whose video, face-box and scan fields the other methods draw into.
 * Before that first call those fields are null, and frames, boxes and animation are not shown.
 * Each public method queues its work through Dispatcher.BeginInvoke, so the work runs in call
 * order on the UI thread; a "close_expansion" notice closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Messaging;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Face.ViewModels;

namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// 人脸签到扩展屏：摄像头区域(视频、人脸框、识别动画)与嘉宾信息。
    /// 只在 ShowGuestInfo 时绘制，不在 Loaded 时绘制：人脸扩展屏设计页直接在 ScreenMap 上编辑。
    /// 公开方法可在任意线程调用。
    /// </summary>
    public partial class ExpansionViewFace : KWindow
    {
        /// <summary>
        /// Empty or blank content gives an empty list, and ShowGuestInfo then only updates the
        /// state text.
        /// </summary>
        private readonly List<ExpansionDto> _pages;
        /// <summary>
        /// _frame and _scanning outlive rebuilds, so a new camera area shows the last frame and the
        /// current animation state at once.
        /// </summary>
        private BitmapImage _frame;
        /// <summary>
        /// These camera area parts are replaced on every rebuild; if a page has several camera
        /// controls, only the last one built is kept here.
        /// </summary>
        private Border _video;
        private Canvas _faces;
        private Rectangle _scan;
        private bool _scanning;

        public ExpansionViewFace(Meeting_Expansion_Screen model) : base(false)
        {
            InitializeComponent();
            _pages = JsonHelper.JsonList<ExpansionDto>(model.content).ToList();
            Messenger.Default.Register(this, Close, "close_expansion");
            // Unregistering on close stops a later notice from calling Close on a closed window.
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        /// <summary>显示识别状态与嘉宾(无嘉宾时为 null)：有嘉宾用 Type 1 页，否则 Type 0 页</summary>
        public void ShowGuestInfo(SearchResultEnum state, ExpansionUserDto dto)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                StateText.Text = state == SearchResultEnum.暂无信息 ? "" : state.ToString();
                // Example: with a guest this takes the first Type 1 page, and if there is none,
                // the first page of any type.
                var page = _pages.FirstOrDefault(p => p.Type == (dto == null ? 0 : 1)) ?? _pages.FirstOrDefault();
                if (page == null) return;
                ScreenMap.Width = Width;
                ScreenMap.Height = Height;
                // Nulling the camera fields means a page without a camera control leaves later
                // frame, box and animation calls with nothing to draw on.
                ScreenMap.Children.Clear();
                _video = null;
                _faces = null;
                _scan = null;
                // A value starting with # is parsed as a colour; anything else is passed to
                // Picture.
                if (!string.IsNullOrWhiteSpace(page.Background))
                    ScreenMap.Background = page.Background.StartsWith("#") ? new SolidColorBrush(page.Background.CastTo<Color>()) : (Brush)new ImageBrush(Picture(page.Background));
                else
                    ScreenMap.Background = null;
                // Stored coordinates are for the designer's page width; they are scaled to this screen.
                var k = Width / page.Size.Width;
                foreach (var control in page.Controls)
                    AppendControl(control, ScreenMap, k, dto, false);
                ShowFrame();
                Scan();
            }));
        }

        /// <summary>视频帧(已冻结)画到摄像头区域</summary>
        public void ShowVideoFrame(BitmapImage frame)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _frame = frame;
                ShowFrame();
            }));
        }

        /// <summary>人脸框(识别截图的像素坐标)；null 清空</summary>
        public void AddFaceRect(FaceInfoEx[] rects)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_faces == null) return;
                _faces.Children.Clear();
                // Clearing comes first, so null rects or a missing frame just remove the old
                // boxes.
                if (rects == null || _frame == null) return;
                // The video fills the area (UniformToFill, centred); the crop is the frame's centred
                // square of 216/240 of its short side.
                double w = _frame.PixelWidth, h = _frame.PixelHeight, crop = Math.Min(w, h) * 216 / 240;
                // UniformToFill scales by the larger ratio. Example: a 640x480 frame in a 400x400
                // canvas gives max(0.625, 0.833) = 0.833.
                var scale = Math.Max(_faces.ActualWidth / w, _faces.ActualHeight / h);
                // This is the centring offset of the scaled frame plus the crop's margin.
                // Continuing the example: crop = 432, so x0 = (400 − 533.3)/2 + (640 − 432)/2 ×
                // 0.833 = −66.7 + 86.7 = 20, and y0 = 0 + 24 × 0.833 = 20.
                var x0 = (_faces.ActualWidth - w * scale) / 2 + (w - crop) / 2 * scale;
                var y0 = (_faces.ActualHeight - h * scale) / 2 + (h - crop) / 2 * scale;
                foreach (var rect in rects.Where(r => r.IsOkFace != null))
                {
                    var border = new Border
                    {
                        BorderBrush = rect.IsOkFace == true ? Brushes.LimeGreen : Brushes.Orange,
                        BorderThickness = new Thickness(2),
                        Width = (rect.right - rect.left) * scale,
                        Height = (rect.bottom - rect.top) * scale
                    };
                    Canvas.SetLeft(border, x0 + rect.left * scale);
                    Canvas.SetTop(border, y0 + rect.top * scale);
                    _faces.Children.Add(border);
                }
            }));
        }

        /// <summary>开始识别动画</summary>
        public void BeginStory() => Dispatcher.BeginInvoke(new Action(() => { _scanning = true; Scan(); }));

        /// <summary>结束识别动画</summary>
        public void StopStory() => Dispatcher.BeginInvoke(new Action(() => { _scanning = false; Scan(); }));

        private void Scan()
        {
            // Without a camera area this does nothing; null removes the animation, so Opacity
            // returns to the rectangle's own value of 0.
            _scan?.BeginAnimation(OpacityProperty, _scanning
                ? new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.5)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }

        private void ShowFrame()
        {
            // Whichever of the camera area and the frame arrives second triggers the draw.
            if (_video != null && _frame != null)
                _video.Background = new ImageBrush(_frame) { Stretch = Stretch.UniformToFill };
        }

        private void AppendControl(NewExpansionControlDto dto, Canvas canvas, double k, ExpansionUserDto user, bool ingroup)
        {
            FrameworkElement element;
            // Type 0 is text, 1 an image, 2 the camera area, and any other value a group laid out
            // on its own canvas.
            if (dto.Type == 0)
            {
                element = new TextBlock
                {
                    Text = Fill(dto.Text, user),
                    FontSize = dto.FontSize,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(dto.Foreground.CastTo<Color>(Colors.Black))
                };
            }
            else if (dto.Type == 1)
            {
                // The avatar is "{头像}", or the image with Id 1 in a group.
                var avatar = dto.Text == "{头像}" || (ingroup && dto.Id == 1);
                // With a guest, an avatar shows the guest's base64 head image; with no guest, a
                // {头像} image stays empty, while a group's Id 1 image shows its own Text picture.
                element = new Image
                {
                    Stretch = Stretch.Uniform,
                    Source = avatar && user != null ? ImageHelper.BitmapImageFromBase64(user.HeadImage64)
                        : dto.Text == "{头像}" ? null : Picture(dto.Text)
                };
            }
            else if (dto.Type == 2)
            {
                var area = new Grid { ClipToBounds = true, Background = Brushes.Black };
                // Layered bottom to top: video, face boxes, scan frame.
                area.Children.Add(_video = new Border());
                area.Children.Add(_faces = new Canvas());
                area.Children.Add(_scan = new Rectangle { Stroke = Brushes.LimeGreen, StrokeThickness = 4, Opacity = 0 });
                element = area;
            }
            else
            {
                var group = new Canvas { ClipToBounds = true };
                foreach (var child in dto.Children)
                    AppendControl(child, group, k, user, true);
                element = group;
            }
            // Size and position scale by k, while FontSize keeps its designed value.
            element.Width = dto.Width * k;
            element.Height = dto.Height * k;
            Canvas.SetLeft(element, dto.Left * k);
            Canvas.SetTop(element, dto.Top * k);
            canvas.Children.Add(element);
        }

        /// <summary>填充占位符(标题不分大小写)；没有嘉宾时嘉宾占位符为空</summary>
        private static string Fill(string text, ExpansionUserDto user)
        {
            // The meeting title resolves even with no guest; every other placeholder then becomes
            // empty.
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["会议标题"] = App.Meeting?.Meeting_Name };
            if (user != null)
            {
                // Extended fields go in first, so the fixed fields below win when a name is
                // shared.
                foreach (var ext in user.Extends ?? new Dictionary<string, string>())
                    values[ext.Key] = ext.Value;
                values["姓名"] = user.Name;
                values["职务"] = user.Post;
                values["公司名称"] = user.Company;
                values["签到名次"] = Convert.ToString(user.SignPosition);
                values["总签到人数"] = Convert.ToString(user.SignedCount);
                values["座位号"] = user.Seat_Num;
                values["组别"] = user.Group_Name;
                values["票种"] = user.Ticket_Name;
            }
            // Each {…} without inner braces is replaced; unknown names and null values give empty
            // text. Example: "Hi {姓名}" with no guest gives "Hi ".
            return Regex.Replace(text ?? "", @"\{([^{}]*)\}", m => values.TryGetValue(m.Groups[1].Value, out var value) ? value ?? "" : "");
        }

        /// <summary>
        /// Text containing /Contents/ loads as an application pack resource; any other text is
        /// decoded as base64 image data.
        /// </summary>
        private static ImageSource Picture(string text)
            => text.Contains("/Contents/") ? new BitmapImage(new Uri("pack://application:,,," + text, UriKind.Absolute)) : (ImageSource)ImageHelper.BitmapImageFromBase64(text);
    }
}
