/*
 * Lets the user lay out text controls on the pages of an expansion screen. The layout is edited
 * either on a canvas inside this page or on a separate ExpansionView window placed on the extended
 * display. The view model owns the pages and their control DTOs and calls back into AppendControl
 * to draw new ones, while _editCanvas decides which canvas every draw, background change and
 * removal goes to. Every trigger that changes the target canvas, the space available, the aspect
 * ratio or the current page ends in RatioChange. RatioChange refits the page to that space,
 * rescales the stored control geometry and redraws every control, each with its own context menu
 * that edits its DTO.
 */
namespace Callator.Huiwu.Views.Pages
{
    using Commands;
    using Controls;
    using Core.Dtos;
    using Core.Dtos.Design;
    using Core.Helper;
    using Core.Models.Entities;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Views.Dialogs;
    using Color = System.Drawing.Color;
    /// <summary>
    /// ExpansionDesign.xaml 的交互逻辑
    /// </summary>
    public partial class ExpansionDesign : KPage
    {
        #region 变量
        /// <summary>
        /// Holds the pages, the current page and the commands, and is built with AppendControl as
        /// its callback for drawing newly appended controls.
        /// </summary>
        private readonly ViewModels.VExpansionDesign _model;
        /// <summary>
        /// True while the separate expansion window is the edit target; it chooses both the canvas
        /// and the space RatioChange measures.
        /// </summary>
        private bool _isEditInExpansion;
        /// <summary>
        /// Created once and only shown or hidden afterwards; it is closed when this page unloads.
        /// </summary>
        private ExpansionView _expansionView;

        /// <summary>
        /// 编辑面板
        /// </summary>
        private Canvas _editCanvas;
        #endregion

        #region 构造方法
        /// <summary>
        /// 初始化
        /// </summary>
        public ExpansionDesign(Meeting_Expansion_Screen screen)
        {
            // _editCanvas must point at a canvas before the view model is built, because the model
            // receives AppendControl, which draws onto _editCanvas.
            InitializeComponent();
            _editCanvas = ScreenMap;
            _model = new ViewModels.VExpansionDesign(screen, AppendControl);
            //创建扩展屏
            _expansionView = new ExpansionView(screen);
            // Pressing Escape in the expansion window leaves expansion editing the same way the
            // toggle button does.
            _expansionView.KeyDown += _expansionView_KeyDown;
            // Its first Show raises Loaded later, and its own Loaded handler draws the display page
            // over the edit canvas; the editable controls are drawn again after it.
            _expansionView.Loaded += (sender, e) => RatioChange();
            //背景色
            _model.BackgroundColorCommand = new RelayCommand(() =>
            {
                // A WinForms dialog works with System.Drawing.Color, so the stored #AARRGGBB
                // string is converted in both directions through GetColor and ColorArgb.
                var cd = new System.Windows.Forms.ColorDialog();
                cd.AllowFullOpen = true;
                cd.FullOpen = true;
                cd.ShowHelp = true;
                cd.Color = GetColor(_model.CurrentPage.Background);
                if (cd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // The page keeps the colour as a string, for example A=255, R=89, G=183, B=255 is
                // stored as "#FF59B7FF", which SetBackground then turns into a brush.
                _model.CurrentPage.Background = ColorArgb(cd.Color);
                SetBackground();
            });

            //背景图片
            _model.BackgroundImageCommand = new RelayCommand(() =>
            {
                // The dialog receives the selected ratio index and the current page; the canvas is
                // repainted only when it returns true.
                if (new ExpansionImagesDialog(ScreenRatio.SelectedIndex, _model.CurrentPage).Show(isModel: true) == true)
                    SetBackground();
            });

            // Bound only now: the two background commands above raise no change notice.
            this.InitModel(_model);

            //扩展屏中编辑
            EditInExpansionBtn.Click += (sender, e) =>
            {
                // Turning expansion editing off points _editCanvas back at ScreenMap; the
                // RatioChange call after this block then redraws the controls and the background
                // there.
                if (_isEditInExpansion)
                {
                    EditInExpansionBtn.Content = "在扩展屏中编辑";
                    _isEditInExpansion = false;
                    _editCanvas = ScreenMap;
                    _expansionView.Hide();
                }
                else
                {
                    EditInExpansionBtn.Content = "关闭扩展屏编辑";
                    _isEditInExpansion = true;
                    // The window is positioned on the extended screen before it is shown, so its
                    // size is set by the time RatioChange measures it.
                    Common.ExpansionHelper.ToExtensionMaxScreen(_expansionView);
                    _editCanvas = _expansionView.ScreenMap;
                    _expansionView.Show();
                    //清空编辑面板
                    ScreenMap.Children.Clear();
                    //关闭背景色
                    ScreenMap.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
                // Both branches redraw, because the target canvas and the space to fit into have
                // both changed.
                RatioChange();
            };

            //窗体销毁时，也将扩展屏关闭
            Unloaded += (sender, e) =>
            {
                _expansionView.Close();
            };

            //调整窗体大小
            SizeChanged += (sender, e) =>
            {
                // ScreenBg takes the page size minus fixed margins, and the page layout is then
                // refitted to the new space.
                var width = ActualWidth - 180;
                var height = ActualHeight - 94;
                ScreenBg.Height = height;
                ScreenBg.Width = width;
                RatioChange();
            };

            //屏幕比例
            ScreenRatio.SelectedIndex = _model.CurrentPage.Rate;
            ScreenRatio.SelectionChanged += (sender, e) =>
            {
                RatioChange();
                // The chosen ratio is written to every page, not just the current one, so all
                // pages share one aspect ratio.
                _model.Pages.ForEach(t => t.Rate = ScreenRatio.SelectedIndex);
            };

            //屏幕选项卡
            ScreenPage.SelectionChanged += (sender, e) =>
            {
                // The variable area is hidden only on the first tab.
                VariableArea.Visibility = ScreenPage.SelectedIndex == 0 ? Visibility.Collapsed : Visibility.Visible;
                // A tab index maps to the page whose Type equals it; First throws if no page has
                // that Type.
                _model.CurrentPage = _model.Pages.First(t => t.Type == ScreenPage.SelectedIndex);
                RatioChange();
            };

            // Field buttons are added before the first render; the initial RenderControls uses
            // ratio 1, so stored geometry is drawn unscaled.
            InitFiled();

            RenderControls();
        }

        #endregion

        #region 初始化字段
        /// <summary>
        /// Builds the palette of insertable placeholders in a fixed order: the meeting title, each
        /// non-checkbox field from App.FieldList, then the fixed entries. The ticket-type entry
        /// appears only when ticket sales are enabled.
        /// </summary>
        private void InitFiled()
        {
            AddFiledButtn(new FieldsRequest { Title = "会议标题" });
            foreach (var field in App.FieldList)
            {
                if (field.Type == FiledTypeEnum.CheckBox)
                    continue;
                AddFiledButtn(field);
            }
            AddFiledButtn(new FieldsRequest { Title = "头像" });
            AddFiledButtn(new FieldsRequest { Title = "组别" });
            if (App.AttachItems.Is_SaleTicket)
            {
                AddFiledButtn(new FieldsRequest { Title = "票种" });
            }
            AddFiledButtn(new FieldsRequest { Title = "座位号" });
            AddFiledButtn(new FieldsRequest { Title = "签到名次" });
            AddFiledButtn(new FieldsRequest { Title = "总签到人数" });
        }

        private void AddFiledButtn(FieldsRequest field)
        {
            // Each button sends "{Title}" (for example "{座位号}") as the parameter of the model's
            // AppendCommand, so a click asks the model to append a control carrying that
            // placeholder text.
            KButton button = new KButton();

            button.Style = FindResource("Btn-Link") as Style;
            button.Content = field.Title;
            button.Width = 120;
            button.Height = 32;
            button.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51));
            button.ToolTip = field.Title;
            button.Command = _model.AppendCommand;
            button.Margin = new Thickness(0, 0, 0, 0);
            button.CommandParameter = "{" + field.Title + "}";
            FieldWrap.Items.Add(button);
        }
        #endregion

        #region 事件
        private void _expansionView_KeyDown(object sender, KeyEventArgs e)
        {
            // Raising a Click on the toggle button reuses its handler; while this window is
            // visible the flag is true, so this always turns expansion editing off.
            if (e.Key == Key.Escape)
            {
                var args = new RoutedEventArgs();
                args.RoutedEvent = ButtonBase.ClickEvent;
                EditInExpansionBtn.RaiseEvent(args);
            }
        }
        #endregion

        #region 颜色相关

        /// <summary>
        /// 把颜色转Argb色
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static string ColorArgb(Color color)
        {
            //0xff59b7ff
            Func<int, string> hex16 = code => code.ToString("X").PadLeft(2, '0');
            // "X" gives uppercase hex and PadLeft keeps two digits per channel, so a value of 5
            // becomes "05" and the result is always "#" plus eight digits.
            return "#" + hex16(color.A) + hex16(color.R) + hex16(color.G) + hex16(color.B);
        }

        /// <summary>
        /// 把argb字符串转颜色
        /// </summary>
        /// <param name="colorArgb"></param>
        /// <returns></returns>
        private static Color GetColor(string colorArgb)
        {
            // An empty value or one without a leading '#' falls back to the default colour
            // #FF59B7FF.
            if (string.IsNullOrWhiteSpace(colorArgb) || !colorArgb.StartsWith("#"))
                colorArgb = "#FF59B7FF";
            var channels = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                // The string is read as #AARRGGBB: channel i comes from the two characters
                // starting at index 2i+1, so positions 1, 3, 5 and 7 give A, R, G and B.
                channels[i] = byte.Parse(colorArgb.Substring(i * 2 + 1, 2), NumberStyles.AllowHexSpecifier);
            }
            return Color.FromArgb(channels[0], channels[1], channels[2], channels[3]);
        }

        #endregion

        #region 绘制面板
        /// <summary>
        /// 比例切换重绘面板
        /// </summary>
        private void RatioChange()
        {
            double X, Y;
            if (_isEditInExpansion)
            {
                X = _expansionView.ActualWidth;
                Y = _expansionView.ActualHeight;
            }
            else
            {
                X = ScreenBg.Width;
                Y = ScreenBg.Height;
            }
            // Index 0 fits 16:9 (height = width × 9/16); any other index fits 4:3.
            double aspect = ScreenRatio.SelectedIndex == 0 ? 0.5625 : 0.75;
            var height = X * aspect;
            double width = X;
            // The width is fitted first and clamped to the height. For example, X=1000 and Y=500
            // at 16:9 give a height of 562.5, which is over 500, so the height becomes 500 and the
            // width 888.9.
            if (height > Y)
            {
                height = Y;
                width = Y / aspect;
            }
            // The scale is taken against the page's previous width: growing from 800 to 888.9
            // gives a ratio of about 1.11, which RenderControls applies to every control.
            var ratio = width / _model.CurrentPage.Size.Width;
            // Re-fitting pages nobody has edited is no change to save.
            var unchanged = !_model.IsChange;
            // The new size is stored after the ratio is taken, so the next refit scales relative
            // to this one.
            _model.CurrentPage.Size = new SizeDto(width, height);
            _editCanvas.Width = width;
            _editCanvas.Height = height;
            RenderControls(ratio);
            if (unchanged) _model.MarkUnchanged();
        }

        private void SetBackground()
        {
            var bg = _model.CurrentPage.Background;
            // An empty background gives the canvas back the brush it is created with (none).
            if (string.IsNullOrWhiteSpace(bg))
            {
                _editCanvas.Background = null;
                return;
            }
            //设置面板背景图
            if (bg.StartsWith("#"))
                _editCanvas.Background = new SolidColorBrush(bg.CastTo<System.Windows.Media.Color>());
            //客户端图片
            else if (bg.Contains("/Contents/"))
            {
                _editCanvas.Background = new ImageBrush
                {
                    ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,," + bg,
                        UriKind.Absolute))
                };
            }
            //云端图
            else
            {
                _editCanvas.Background = new ImageBrush { ImageSource = Core.Helper.ImageHelper.BitmapImageFromBase64(bg) };
            }
        }

        /// <summary>
        /// 渲染控件
        /// </summary>
        /// <param name="ratio"></param>
        private void RenderControls(double ratio = 1)
        {
            // Every redraw starts from an empty canvas and repaints the background, so stale
            // containers never remain alongside the new ones.
            _editCanvas.Children.Clear();
            SetBackground();
            // A ratio of exactly 1 leaves the geometry alone; any other value scales the DTOs in
            // place, so repeated refits compound on the stored values.
            var isReDrawControl = ratio > 1 || ratio < 1;
            foreach (var item in _model.CurrentPage.Controls)
            {
                if (isReDrawControl)
                {
                    item.Top *= ratio;
                    item.Left *= ratio;
                    item.Width *= ratio;
                    item.Height *= ratio;
                }
                AppendControl(item);
            }
        }

        /// <summary>
        /// Draws one DTO as a ContentControl whose Tag is the DTO id and whose DataContext is the
        /// DTO itself. The text block ignores hit tests so the mouse reaches the container, and
        /// black is passed as the fallback foreground colour.
        /// </summary>
        private void AppendControl(NewExpansionControlDto dto)
        {
            //主容器
            var controlPanel = new ContentControl
            {
                Tag = dto.Id,
                Width = dto.Width,
                Height = dto.Height,
                Style = FindResource("DesignerItemStyle") as Style,
                Content = new TextBlock
                {
                    Text = dto.Text,
                    FontSize = dto.FontSize,
                    IsHitTestVisible = false,
                    Foreground = new SolidColorBrush(dto.Foreground.CastTo<System.Windows.Media.Color>(System.Windows.Media.Colors.Black))
                }
            };
            Canvas.SetTop(controlPanel, dto.Top);
            Canvas.SetLeft(controlPanel, dto.Left);
            // The menu is built here from the DTO's current state, so its checked and disabled
            // items are only correct until the DTO changes.
            controlPanel.ContextMenu = ControlMenu(dto, controlPanel);
            controlPanel.DataContext = dto;
            _editCanvas.Children.Add(controlPanel);
        }

        private ContextMenu ControlMenu(NewExpansionControlDto dto, ContentControl designControl)
        {
            var menu = new ContextMenu();
            // Only controls of Type 0 get the edit, font size and font colour items; every control
            // gets Delete.
            if (dto.Type == 0)
            {
                //编辑
                var editMenu = new MenuItem
                {
                    Header = "编辑",
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    Icon = "\xe649",
                    Command = new RelayCommand(() =>
                    {
                        var txt = dto.Text;
                        bool confirmed;
                        // Pages of Type 1 use EditWordDialog, which reports the text through its
                        // callback; other pages use the KMessageBox prompt. While expansion
                        // editing is on, the expansion window owns the dialog.
                        if (_model.CurrentPage.Type == 1)
                        {
                            confirmed = new EditWordDialog(txt, t =>
                            {
                                txt = t;
                            }).Show(_isEditInExpansion ? _expansionView : null, true) == true;
                        }
                        else
                        {
                            confirmed = KMessageBox.Prop(ref txt, _isEditInExpansion ? _expansionView : null);
                        }
                        if (!confirmed)
                            return;
                        dto.Text = txt;
                        // Only the text block is updated here, with no redraw, because text does
                        // not change the container or its menu.
                        if (designControl.Content is TextBlock tb) tb.Text = txt;
                    })
                };
                menu.Items.Add(editMenu);

                //字体大小
                var fontSizeMenu = new MenuItem
                {
                    Header = "字体大小",
                    Icon = "\xe60c",
                };
                var sizes = new[] { 18, 22, 24, 26, 28, 32, 36, 40, 44, 48, 52, 56, 60, 64, 68, 72 };
                foreach (var size in sizes)
                {
                    fontSizeMenu.Items.Add(new MenuItem
                    {
                        Header = size,
                        IsChecked = dto.FontSize == size,
                        IsEnabled = dto.FontSize != size,
                        Command = new RelayCommand(() =>
                        {
                            //重绘一个
                            dto.FontSize = size;
                            // Removing the old container and appending a new one also rebuilds its
                            // context menu, so the checked size moves to the new value.
                            _editCanvas.Children.Remove(designControl);
                            AppendControl(dto);
                        })
                    });
                }
                menu.Items.Add(fontSizeMenu);

                var fontColorMenu = new MenuItem
                {
                    Header = "字体颜色",
                    Icon = "\xe629",
                };
                // Only white and black are offered; the match against dto.Foreground is exact
                // string equality, so a colour written in another letter case is shown unchecked.
                var fontColors = new List<string> { "#FFFFFFFF", "#FF000000" };
                foreach (var color in fontColors)
                {
                    fontColorMenu.Items.Add(new MenuItem
                    {
                        Header = color == "#FFFFFFFF" ? "白色" : "黑色",
                        IsChecked = dto.Foreground == color,
                        IsEnabled = dto.Foreground != color,
                        Command = new RelayCommand(() =>
                        {
                            //重绘一个
                            dto.Foreground = color;
                            _editCanvas.Children.Remove(designControl);
                            AppendControl(dto);
                        })
                    });
                }
                menu.Items.Add(fontColorMenu);
                menu.Items.Add(new Separator());
            }
            menu.Items.Add(new MenuItem
            {
                Header = "删除",
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                Command = new RelayCommand(() =>
                {
                    // The DTO is removed from the page model as well as from the canvas, so later
                    // redraws do not bring it back.
                    _model.CurrentPage.Controls.Remove(dto);
                    _editCanvas.Children.Remove(designControl);
                }),
                Foreground = new SolidColorBrush("#FFd9534f".CastTo<System.Windows.Media.Color>()),
                Icon = "\xe602"
            });
            return menu;
        }
        #endregion
    }
}
