/*
 * Lets the user lay out an expansion-screen display: a set of pages, each with a background and
 * positioned text, image, camera-area and group controls, edited either on the local ScreenMap
 * canvas or on the canvas of a separate ExpansionViewFace window. _editCanvas points at whichever
 * canvas is active, and every render, background change and menu action goes through it.
 * RatioChange fits the current page to the available area at 16:9 or 4:3, scales the stored
 * control geometry to match, and redraws everything through RenderControls and AppendControl. The
 * view model is given AppendControl so it can draw controls it adds, and field buttons feed
 * "{Title}" placeholders to its AppendCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Face.ViewModels;
using Callator.Huiwu.Views.Dialogs;
using Color = System.Windows.Media.Color;

namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// ExpansionDesignFace.xaml 的交互逻辑
    /// </summary>
    public partial class ExpansionDesignFace
    {
        /// <summary>
        /// Holds the pages, the current page and the commands; its IsChange flag and MarkUnchanged
        /// decide whether a layout counts as edited.
        /// </summary>
        private readonly VExpansionDesignFace _model;
        /// <summary>
        /// True while editing happens in the expansion window; it picks which size RatioChange fits
        /// to and which window owns the text-edit dialogs.
        /// </summary>
        private bool _isEditInExpansion;
        /// <summary>
        /// Created once with the designer, then shown and hidden by the toggle button, and closed
        /// when the designer unloads.
        /// </summary>
        private readonly ExpansionViewFace _expansionView;
        /// <summary>
        /// The single canvas that rendering targets: ScreenMap at first, swapped to the expansion
        /// window's ScreenMap while editing there.
        /// </summary>
        private Canvas _editCanvas;

        public ExpansionDesignFace(Meeting_Expansion_Screen modeldto)
        {
            // Must run before ScreenMap is read on the next line.
            InitializeComponent();
            _editCanvas = ScreenMap;

            _expansionView = new ExpansionViewFace(modeldto);
            // Escape in the expansion window returns editing to this view through the same path as
            // the button.
            _expansionView.KeyDown += _expansionView_KeyDown;

            _model = new VExpansionDesignFace(modeldto, AppendControl);

            #region 绑定事件

            _model.BackgroundColorCommand = new RelayCommand(() =>
            {
                // Seeded with the page's current colour; an image background is not a "#" string,
                // so GetColor gives its default colour instead.
                var dialog = new System.Windows.Forms.ColorDialog()
                {
                    AllowFullOpen = true,
                    FullOpen = true,
                    ShowHelp = true,
                    Color = GetColor(_model.CurrentPage.Background)
                };

                var result = dialog.ShowDialog();
                // Cancelling leaves the page background as it was.
                if (result != System.Windows.Forms.DialogResult.OK)
                    return;

                // Stored as a "#AARRGGBB" string, then painted onto the active canvas.
                _model.CurrentPage.Background = ColorArgb(dialog.Color);
                SetBackground();
            });

            _model.BackgroundImageCommand = new RelayCommand(() =>
            {
                // The dialog gets the ratio index and the page and sets the page background
                // itself; the canvas is repainted only when it returns true.
                var result = new ExpansionImagesDialog(ScreenRatio.SelectedIndex, _model.CurrentPage).Show();

                if (result == true)
                    SetBackground();
            });

            // Bound only now: the two background commands above raise no change notice.
            this.InitModel(_model);

            EditInExpansionBtn.Click += (s, e) =>
            {
                if (_isEditInExpansion)
                {
                    #region 恢复编辑状态

                    // Leaving: ScreenMap becomes the target again; it was cleared on entry, so the
                    // RatioChange call below redraws the page onto it.
                    EditInExpansionBtn.Content = "在扩展屏中编辑";
                    _isEditInExpansion = false;
                    _editCanvas = ScreenMap;
                    _expansionView.Hide();

                    #endregion
                }
                else
                {
                    #region 进入扩展屏编辑

                    EditInExpansionBtn.Content = "关闭扩展屏编辑";
                    _isEditInExpansion = true;
                    // The window's placement is set up before it is shown.
                    ExpansionHelper.ToExtensionMaxScreen(_expansionView);
                    _editCanvas = _expansionView.ScreenMap;
                    // A failure to show is only logged; the flag and canvas stay switched to the
                    // expansion window.
                    try
                    {
                        _expansionView.Show();
                    }
                    catch (Exception exception)
                    {
                        App.Logger.Error(exception.Message, exception);
                    }
                    // Controls must exist on one canvas only, so the local copy is removed; its
                    // background is repainted by SetBackground when editing comes back.
                    ScreenMap.Children.Clear();
                    ScreenMap.Background = new SolidColorBrush(Colors.Transparent);

                    #endregion
                }
                // Refits the page to whichever surface is now active and redraws all controls
                // there.
                RatioChange();
            };

            //卸载事件
            this.Unloaded += (s, e) =>
            {
                _expansionView.Close();
            };

            //大小改变
            this.SizeChanged += (s, e) =>
            {
                // The view's size minus fixed amounts becomes ScreenBg's size, which RatioChange
                // fits to when editing locally.
                var width = ActualWidth - 180;
                var height = ActualHeight - 94;
                ScreenBg.Height = height;
                ScreenBg.Width = width;
                RatioChange();
            };

            //选择比例
            ScreenRatio.SelectedIndex = _model.CurrentPage.Rate;
            ScreenRatio.SelectionChanged += (s, e) =>
            {
                RatioChange();

                // Every page gets the same Rate, so the ratio applies to the whole layout.
                _model.Pages.ForEach(t => t.Rate = ScreenRatio.SelectedIndex);
            };

            //选择页面
            ScreenPage.SelectionChanged += (s, e) =>
            {
                // The fixed items are ordered by page Type (0 welcome, 1 sign-in), so the index is
                // the Type; the server keeps both pages in every saved layout.
                _model.CurrentPage = _model.Pages.First(t => t.Type == ScreenPage.SelectedIndex);
                // Redraws the newly selected page on the active canvas.
                RatioChange();
            };

            #endregion

            // Fills the field button list once per designer.
            InitFiled();
        }

        /// <summary>
        /// Raises a synthetic Click on the toggle button, so Escape runs exactly the code a real
        /// click runs and leaves expansion editing.
        /// </summary>
        private void _expansionView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                var args = new RoutedEventArgs(ButtonBase.ClickEvent);
                EditInExpansionBtn.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Writes each channel as two uppercase hex digits in A, R, G, B order: A=255, R=89, G=183,
        /// B=255 gives "#FF59B7FF".
        /// </summary>
        private static string ColorArgb(System.Drawing.Color color)
        {
            Func<int, string> to = code => code.ToString("X").PadLeft(2, '0');
            return "#" + to(color.A) + to(color.R) + to(color.G) + to(color.B);
        }

        /// <summary>
        /// Expects "#" followed by eight hex digits; blank input or anything not starting with "#",
        /// such as an image path or base64 data, falls back to the default colour.
        /// </summary>
        private static System.Drawing.Color GetColor(string colorArgb)
        {
            if (string.IsNullOrWhiteSpace(colorArgb) || !colorArgb.StartsWith("#"))
                colorArgb = "#FF59B7FF";

            var values = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                // Offsets 1, 3, 5 and 7 read the A, R, G and B pairs in turn.
                var valuestring = colorArgb.Substring((i * 2) + 1, 2);
                values[i] = byte.Parse(valuestring, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return System.Drawing.Color.FromArgb(values[0], values[1], values[2], values[3]);
        }
        //计算页面比例
        private void RatioChange()
        {
            // Fits the largest box of the chosen ratio into the parent: width first, and if the
            // height then overflows it is pinned and the width derived. Example with ScreenBg
            // 1600x700 at 16:9: height 1600*0.5625=900 exceeds 700, so height 700 and width
            // 700/0.5625≈1244.4.
            double parentWith;
            double parentHeight;

            if (_isEditInExpansion)
            {
                parentWith = _expansionView.ActualWidth;
                parentHeight = _expansionView.ActualHeight;
            }
            else
            {
                parentWith = ScreenBg.Width;
                parentHeight = ScreenBg.Height;
            }

            var ratio = ScreenRatio.SelectedIndex == 0 ? 9.0 / 16 : (double)3 / 4;
            var height = parentWith * ratio;
            var width = parentWith;
            if (height > parentHeight)
            {
                height = parentHeight;
                width = parentHeight / ratio;
            }

            // Scale factor from the page's stored width to the new one: stored 1000 and new 1244.4
            // give about 1.244, applied to every control below.
            var expendRatio = width / _model.CurrentPage.Size.Width;
            // Re-fitting pages nobody has edited is no change to save.
            var unchanged = !_model.IsChange;
            // Assigning the size and scaling controls can mark the model changed; the flag read
            // just above is what undoes that.
            _model.CurrentPage.Size = new SizeDto(width, height);

            // The canvas takes exactly the fitted size, so control coordinates map onto it one to
            // one.
            _editCanvas.Width = width;
            _editCanvas.Height = height;

            RenderControls(expendRatio);
            // MarkUnchanged runs only if nothing was pending before, so an earlier real edit stays
            // flagged.
            if (unchanged) _model.MarkUnchanged();
        }

        private void SetBackground()
        {
            // Three forms are accepted: a "#" colour string, a path containing "/Contents/" loaded
            // as an application pack resource, and otherwise base64 image data.
            var background = _model.CurrentPage.Background;
            // An empty background gives the canvas back the brush it is created with (none).
            if (string.IsNullOrWhiteSpace(background))
            {
                _editCanvas.Background = null;
                return;
            }
            if (background.StartsWith("#"))
            {
                _editCanvas.Background = new SolidColorBrush(background.CastTo<Color>());
            }
            else if (background.Contains("/Contents/"))
            {
                // The stored path is appended to the pack application prefix, so it must start
                // with "/".
                _editCanvas.Background = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri("pack://application:,,," + background, UriKind.Absolute))
                };
            }
            else
            {
                _editCanvas.Background = new ImageBrush
                {
                    ImageSource = ImageHelper.BitmapImageFromBase64(background)
                };
            }
        }

        private void RenderControls(double ratio = 1)
        {
            // Rebuilds the canvas from scratch: clear, repaint background, then scale each
            // top-level control's stored Top, Left, Width and Height in place and redraw it. The
            // DTOs keep the scaled values, so the layout stays in the new page size: ratio 1.25
            // turns Left 80 into 100.
            _editCanvas.Children.Clear();

            SetBackground();

            // Any ratio other than exactly 1 scales.
            var resetSize = ratio > 1 || ratio < 1;

            foreach (var control in _model.CurrentPage.Controls)
            {
                if (resetSize)
                {
                    control.Top *= ratio;
                    control.Left *= ratio;
                    control.Width *= ratio;
                    control.Height *= ratio;
                }
                // A null canvas puts the control on _editCanvas; the ratio is passed on so a group
                // scales its children too.
                AppendControl(control, null, ratio);
            }
        }

        /// <summary>
        /// Wraps each control in a ContentControl with DesignerItemStyle, Tag set to the Id and the
        /// DTO as DataContext, then fills it by Type: 0 text, 1 image, 2 camera area, 3 group
        /// canvas with children. Any other Type gets an empty wrapper. A null canvas means top
        /// level on _editCanvas; otherwise the wrapper goes into that group canvas.
        /// </summary>
        private void AppendControl(NewExpansionControlDto dto, Canvas canvas, double ratio = 1)
        {
            var designControl = new ContentControl
            {
                Tag = dto.Id,
                Width = dto.Width,
                Height = dto.Height,
                Style = FindResource("DesignerItemStyle") as Style,
                MinHeight = 10
            };

            // The foreground string is converted with Colors.Black passed as the fallback.
            if (dto.Type == 0)
            {
                designControl.Content = new TextBlock
                {
                    Text = dto.Text,
                    FontSize = dto.FontSize,
                    IsHitTestVisible = false,
                    Foreground = new SolidColorBrush(dto.Foreground.CastTo<Color>(Colors.Black))
                };

                // The menu captures this DTO, wrapper and canvas, so its actions know where the
                // control lives.
                designControl.ContextMenu = ControlMenu(dto, designControl, canvas);
            }
            else if (dto.Type == 1)
            {
                var imageBox = new Image
                {
                    Stretch = Stretch.Uniform,
                    Margin = new Thickness(0),
                    Focusable = false,
                    IsHitTestVisible = false
                };

                // The same resource-path or base64 rule as page backgrounds.
                var image = dto.Text;
                if (image.Contains("/Contents/"))
                {
                    imageBox.Source = new BitmapImage(new Uri("pack://application:,,," + image, UriKind.Absolute));
                }
                else
                {
                    imageBox.Source = ImageHelper.BitmapImageFromBase64(image);
                }

                designControl.Content = imageBox;

                // An image with Id 1 inside a group gets the square-keeping handler and no menu;
                // every other image gets only a delete menu.
                if (canvas != null && dto.Id == 1)
                {
                    designControl.SizeChanged += Control_SizeChanged;
                }
                else
                {
                    designControl.ContextMenu = ControlImageMenu(dto, designControl, canvas);
                }
            }
            else if (dto.Type == 2)
            {
                var view = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = new SolidColorBrush(Color.FromArgb(51, 150, 150, 150)),
                    Margin = new Thickness(2),
                    Focusable = false,
                    IsHitTestVisible = false
                };
                var bg = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = new SolidColorBrush(Color.FromArgb(165, 216, 235, 255))
                };
                var text = new TextBlock
                {
                    Text = "摄像头区域",
                    FontSize = 12,
                    IsHitTestVisible = false,
                    Foreground = new SolidColorBrush(Colors.Black),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                bg.Child = text;
                view.Child = bg;
                designControl.Content = view;

                // The camera area is kept square while resized.
                designControl.SizeChanged += Control_SizeChanged;
            }
            else if (dto.Type == 3)
            {
                // The inner canvas receives the children; ClipToBounds on the wrapper hides any
                // part of a child beyond the group.
                var container = new Canvas
                {
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(2),
                    Background = new SolidColorBrush(Color.FromArgb(165, 216, 235, 255)),
                    IsHitTestVisible = true,
                    Focusable = false
                };

                designControl.Content = container;
                designControl.IsHitTestVisible = true;
                designControl.ClipToBounds = true;

                // Children are scaled by the parent's ratio here, and the recursive call uses the
                // default ratio of 1 since each child is already scaled.
                var resetSize = ratio > 1 || ratio < 1;
                foreach (var child in dto.Children)
                {
                    if (resetSize)
                    {
                        child.Top *= ratio;
                        child.Left *= ratio;
                        child.Width *= ratio;
                        child.Height *= ratio;
                    }
                    AppendControl(child, container);
                }
            }

            // Placement comes straight from the DTO's Top and Left.
            Canvas.SetTop(designControl, dto.Top);
            Canvas.SetLeft(designControl, dto.Left);
            designControl.DataContext = dto;

            if (canvas == null)
            {
                _editCanvas.Children.Add(designControl);
            }
            else
            {
                canvas.Children.Add(designControl);
            }
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the control square. Example: 100x100 dragged to 140x110: the width moved 40
            // against 10, so size 140 and the control becomes 140x140. Setting Width and Height
            // raises SizeChanged again, and the under-1px check then ends it.
            ContentControl designControl;
            if ((designControl = sender as ContentControl) != null)
            {
                #region 保持正方形

                // A control not yet in the visual tree has no parent and is left alone.
                var parent = (Canvas)VisualTreeHelper.GetParent(designControl);
                if (parent == null) return;

                var newSize = e.NewSize;
                var previousSize = e.PreviousSize;

                //取变化小的一方
                if (Math.Abs(newSize.Height - newSize.Width) < 1)
                {
                    //高和宽的差值较小为正方形 允许1px偏移
                    return;
                }

                var widthOffset = newSize.Width - previousSize.Width;
                var heightOffset = newSize.Height - previousSize.Height;

                // Follows the dimension the user changed more.
                var size = Math.Abs(widthOffset) > Math.Abs(heightOffset) ? newSize.Width : newSize.Height;
                var left = Canvas.GetLeft(designControl);
                var top = Canvas.GetTop(designControl);

                //超出边界
                if (left + size + 10 > parent.Width)
                {
                    return;
                }
                if (top + size + 10 > parent.Height)
                {
                    return;
                }

                designControl.Height = size;
                designControl.Width = size;

                #endregion
            }
        }

        /// <summary>
        /// Builds the text control's menu: edit text, font size, font colour and delete, each
        /// acting on the captured DTO and wrapper.
        /// </summary>
        private ContextMenu ControlMenu(NewExpansionControlDto dto, ContentControl designControl, Canvas canvas)
        {
            var menu = new ContextMenu();

            var editMenu = new MenuItem
            {
                Header = "编辑",
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Icon = "\uE649",
                Command = new RelayCommand(() =>
                {
                    var text = dto.Text;

                    // On the page of Type 1 the text goes through EditWordDialog, elsewhere
                    // through a prompt box; either is owned by the expansion window while editing
                    // there.
                    if (_model.CurrentPage.Type == 1)
                    {
                        //仅文字特殊处理
                        var result = new EditWordDialog(text, t => text = t).Show(_isEditInExpansion ? _expansionView : null);

                        if (result != true) return;
                    }
                    else
                    {
                        if (!KMessageBox.Prop(ref text, _isEditInExpansion ? _expansionView : null))
                            return;
                    }

                    // Reached only on confirm; the DTO and the displayed TextBlock are updated in
                    // place.
                    dto.Text = text;

                    var control = designControl.Content as TextBlock;

                    if (control != null)
                        control.Text = text;
                })
            };
            menu.Items.Add(editMenu);

            var sizeMenu = new MenuItem
            {
                Header = "字体大小",
                Icon = "\uE60C",
            };
            // The current size is shown checked and disabled, so picking it again does nothing.
            var sizes = new[] { 18, 22, 24, 26, 28, 32, 36, 40, 44, 48, 52, 56, 60, 64, 68, 72 };
            foreach (var size in sizes)
            {
                sizeMenu.Items.Add(new MenuItem
                {
                    Header = size,
                    IsChecked = dto.FontSize == size,
                    IsEnabled = dto.FontSize != size,
                    Command = new RelayCommand(() =>
                    {
                        dto.FontSize = size;

                        // A top-level DTO sits on _editCanvas, otherwise in its group canvas; the
                        // wrapper is removed and rebuilt with the new value and a fresh menu,
                        // landing last in Children and so drawn above its siblings.
                        if (_model.CurrentPage.Controls.Contains(dto))
                        {
                            _editCanvas.Children.Remove(designControl);
                        }
                        else
                        {
                            canvas.Children.Remove(designControl);
                        }

                        AppendControl(dto, canvas);
                    })
                });
            }
            menu.Items.Add(sizeMenu);

            var foregroundMenu = new MenuItem
            {
                Header = "字体颜色",
                Icon = "\uE629"
            };
            // Only white and black are offered; the current one is checked and disabled.
            var foregrounds = new List<string> { "#FFFFFFFF", "#FF000000" };
            foreach (var color in foregrounds)
            {
                foregroundMenu.Items.Add(new MenuItem
                {
                    Header = color == "#FFFFFFFF" ? "白色" : "黑色",
                    IsChecked = dto.Foreground == color,
                    IsEnabled = dto.Foreground != color,
                    Command = new RelayCommand(() =>
                    {
                        dto.Foreground = color;

                        if (_model.CurrentPage.Controls.Contains(dto))
                        {
                            _editCanvas.Children.Remove(designControl);
                        }
                        else
                        {
                            canvas.Children.Remove(designControl);
                        }

                        AppendControl(dto, canvas);
                    })
                });
            }
            menu.Items.Add(foregroundMenu);
            menu.Items.Add(new Separator());

            menu.Items.Add(new MenuItem
            {
                Header = "删除",
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Command = new RelayCommand(() =>
                {
                    // Top-level controls leave both the page and the canvas; a grouped one is
                    // removed from the first group listing it and from that group's canvas.
                    if (_model.CurrentPage.Controls.Contains(dto))
                    {
                        _model.CurrentPage.Controls.Remove(dto);
                        _editCanvas.Children.Remove(designControl);
                    }
                    else
                    {
                        //获取父层容器
                        var parentdto = _model.CurrentPage.Controls.FirstOrDefault(m => m.Children.Contains(dto));
                        parentdto?.Children.Remove(dto);

                        canvas.Children.Remove(designControl);
                    }
                }),
                Foreground = new SolidColorBrush("#FFd9534f".CastTo<Color>()),
                Icon = "\uE602"
            });

            return menu;
        }

        private ContextMenu ControlImageMenu(NewExpansionControlDto dto, ContentControl designControl, Canvas canvas)
        {
            var menu = new ContextMenu();
            menu.Items.Add(new MenuItem
            {
                Header = "删除",
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Command = new RelayCommand(() =>
                {
                    // An image inside a group is removed from its group and the group's canvas.
                    if (!_model.CurrentPage.Controls.Remove(dto))
                        _model.CurrentPage.Controls.FirstOrDefault(m => m.Children.Contains(dto))?.Children.Remove(dto);
                    (canvas ?? _editCanvas).Children.Remove(designControl);
                }),
                Foreground = new SolidColorBrush("#FFd9534f".CastTo<Color>()),
                Icon = "\uE602"
            });

            return menu;
        }

        /// <summary>
        /// 显示可选会议字段
        /// </summary>
        private void InitFiled()
        {
            AddFiledButtn(new FieldsRequest { Title = "会议标题" });
            foreach (var m in App.FieldList)
            {
                // Image fields are not offered as text placeholders.
                if (m.Type == FiledTypeEnum.Image) continue;
                AddFiledButtn(m);
            }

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
            // Clicking runs the view model's AppendCommand with the title in braces, for example
            // "{座位号}", as the placeholder text.
            var button = new KButton
            {
                Style = (Style)FindResource("Btn-Link"),
                Content = field.Title,
                Width = 120,
                Height = 32,
                Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51)),
                ToolTip = field.Title,
                Command = _model.AppendCommand,
                Margin = new Thickness(0, 0, 0, 0),
                CommandParameter = "{" + field.Title + "}"
            };


            FieldWrap.Items.Add(button);
        }
    }
}
