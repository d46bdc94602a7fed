/*
 * Card layout designer dialog. ResizeArea sizes the design area from the content's page and print
 * sizes. AppendControl draws each control DTO as a ContentControl on the CardMap canvas. Both
 * methods are also given to VNewCardDesign as callbacks, so the view model can add controls or
 * resize. Picking a plate replaces the content's control list with that plate's controls and
 * redraws them. The DTO list and the canvas children are kept in step by hand: the context-menu
 * actions change or remove an entry in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Common;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.ViewModels;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;

namespace Callator.Huiwu.Views.Dialogs
{


    /// <summary>
    /// NewCardDesign.xaml 的交互逻辑
    /// </summary>
    public partial class NewCardDesign : KDialog
    {
        /// <summary>
        /// Holds DesignDto; the canvas is a drawing of DesignDto.Content.Controls, and ResizeArea
        /// reads its Plates and SelectPage.
        /// </summary>
        private readonly VNewCardDesign _model;

        public NewCardDesign(CardDesignDto dto)
        {
            InitializeComponent();
            // Created after InitializeComponent because the callbacks touch named elements such as
            // CardMap and DesignArea.
            _model = new VNewCardDesign(dto, AppendControl,ResizeArea);
            this.InitModel(_model);

            base.HiddeShortKey = System.Windows.Visibility.Collapsed;
            // Must follow model creation: each field button binds to _model.AppendControlCommand.
            InitFiled();
            InitControls();

        }

        /// <summary>
        /// PlateRender calls this with resizeArea false. ResizeArea itself calls PlateRender when a
        /// plate is checked, so passing true from there would loop forever.
        /// </summary>
        private void InitControls(bool resizeArea=true)
        {
            var content = _model.DesignDto.Content;

            if(resizeArea) ResizeArea(content);

            // Cleared after ResizeArea: with a plate checked it has already drawn the controls once.
            CardMap.Children.Clear();

            foreach (var dto in content.Controls)
            {
                AppendControl(dto);
            }
        }




        /// <summary>
        /// Splits the page height into a top margin, the print area and a bottom margin. For
        /// example, page height 600, print height 500 and offset Y 40 give a top band of 40 and a
        /// bottom band of 600 - 40 - 500 = 60.
        /// </summary>
        private void ResizeArea(CardContentDto dto)
        {
            DesignArea.Height = dto.PageSize.Height;
            DesignArea.Width = dto.PageSize.Width;
            CardMap.Width = dto.PrintSize.Width;
            CardMap.Height = dto.PrintSize.Height;
            var offset = dto.GetOffset();//margin
            mm_GridTop.Height = offset.Y;
            mm_GridBottom.Height = dto.PageSize.Height - offset.Y - dto.PrintSize.Height;
            mm_GridCenter.Width = dto.PrintSize.Width;
            mm_GridCenter.Height = dto.PrintSize.Height;

            // A band whose height works out to 0 is hidden.
            if (mm_GridTop.Height == 0)
            {
                mm_GridTop.Visibility = Visibility.Hidden;
            }
            else
            {
                mm_GridTop.Visibility = Visibility.Visible;
            }

            if (mm_GridBottom.Height == 0)
            {
                mm_GridBottom.Visibility = Visibility.Hidden;
            }
            else
            {
                mm_GridBottom.Visibility = Visibility.Visible;
            }

            // The centre markers are shown only when the print area is smaller than the page on
            // that axis.
            if (dto.PageSize.Width == dto.PrintSize.Width)
            {
                txt_centerX.Visibility = Visibility.Hidden;
                chrome_centerX.Visibility = Visibility.Hidden;
            }
            else
            {
                txt_centerX.Visibility = Visibility.Visible;
                chrome_centerX.Visibility = Visibility.Visible;
            }

            if (dto.PageSize.Height == dto.PrintSize.Height)
            {
                txt_centerY.Visibility = Visibility.Hidden;
                chrome_centerY.Visibility = Visibility.Hidden;
            }
            else
            {
                txt_centerY.Visibility = Visibility.Visible;
                chrome_centerY.Visibility = Visibility.Visible;
            }

            // A checked plate overrides the stored controls: PlateRender clears the list and
            // reloads it from the plate.
            if (_model.Plates.Any(t => t.IsChecked))
            {
                PlateRender(_model.Plates.FirstOrDefault(t => t.IsChecked));
            }
            
        }


        /// <summary>
        /// Types 0 and 2 are text controls and get font-size entries; only type 2 also gets Edit.
        /// Every type gets Delete. Each action acts on the captured dto and designControl.
        /// </summary>
        private ContextMenu ControlMenu(CardControlDto dto, ContentControl designControl)
        {
            var menu = new ContextMenu();

            if(dto.Type == 0 || dto.Type == 2)
            {
                if(dto.Type == 2)
                {
                    var meneEdit = new MenuItem
                    {
                        Header = "编辑",
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        Icon="\uE649",
                        Command= new RelayCommand(()=> {
                            string text = dto.Text;
                            // Prop edits text by reference; on a false result neither the DTO nor
                            // the TextBlock changes.
                            var result=KMessageBox.Prop(ref text,this);
                            if (!result) return ;

                            dto.Text = text;
                            if (designControl.Content is TextBlock)
                            (designControl.Content as TextBlock).Text = text;

                        })
                    };
                    menu.Items.Add(meneEdit);
                }

                var meneFontSize = new MenuItem
                {
                    Header = "字体大小",
                    Icon="\uE60C"
                };

                // Offers 15 sizes from 12 to 68 in steps of 4 (i = 14 gives 12 + 56 = 68). The
                // current size is shown checked and disabled.
                for (int i = 0; i < 15; i++)
                {
                    // A new local in each pass, so each command's lambda keeps its own size.
                    var size = 12+i*4;
                    meneFontSize.Items.Add(new MenuItem
                    {
                        Header = size,
                        IsChecked=dto.FontSize==size,
                        IsEnabled=!(dto.FontSize==size),
                        Command=new RelayCommand(()=> {
                            dto.FontSize = size;

                            // The old control is dropped and a new one is built from the DTO, so
                            // the new control gets the new size and a fresh menu.
                            CardMap.Children.Remove(designControl);
                            AppendControl(dto);
                        })
                    });
                }

                menu.Items.Add(meneFontSize);

                menu.Items.Add(new Separator());
            }
            var mene = new MenuItem
            {
                Header = "删除",
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Command = new RelayCommand(()=> {
                    // Removed from both the DTO list and the canvas so the two stay matched.
                    _model.DesignDto.Content.Controls.Remove(dto);
                    CardMap.Children.Remove(designControl);

                }),
                Foreground=new SolidColorBrush("#FFd9534f".CastTo<Color>()),
                Icon="\uE602"

            };
            menu.Items.Add(mene);

            return menu;
        }

        /// <summary>
        /// Null is ignored. Tag holds the DTO Id. Dto.Text is read by type: the text for types 0
        /// and 2, a relative image URI for type 1, base64 image data for type 3. Any other type
        /// gets an empty container.
        /// </summary>
        private void AppendControl(CardControlDto dto)
        {
            if(dto==null) return;

            var designControl = new ContentControl {
                Tag = dto.Id,
                Width=dto.Width,
                Height=dto.Height,
                Style= FindResource("DesignerItemStyle") as Style
            };

            switch (dto.Type)
            {
                case 0:
                case 2:
                    {
                        // Hit testing is off on the content, so mouse input reaches the styled
                        // container instead.
                        designControl.Content = new TextBlock
                        {
                            Text = dto.Text,
                            FontSize=dto.FontSize,
                            IsHitTestVisible=false,
                            Foreground=new SolidColorBrush(dto.Foreground.CastTo(Colors.Black))
                        };
                        break;
                    }
                case 1:
                    {
                        designControl.Content = new System.Windows.Controls.Image
                        {
                            Source = new BitmapImage(new Uri(dto.Text, UriKind.Relative)),
                            Stretch =System.Windows.Media.Stretch.Fill,
                            IsHitTestVisible=false
                        };
                        break;
                    }
                case 3:
                    {
                        designControl.Content = new System.Windows.Controls.Image
                        {
                            Source = ImageHelper.BitmapImageFromBase64(dto.Text),
                            Stretch = System.Windows.Media.Stretch.Fill,
                            IsHitTestVisible = false
                        };
                        break;
                    }
            }


            
            
            Canvas.SetTop(designControl, dto.Top);
            Canvas.SetLeft(designControl, dto.Left);

            designControl.ContextMenu = ControlMenu(dto, designControl);

            // Any binding inside the item without its own source resolves against the DTO.
            designControl.DataContext = dto;


            CardMap.Children.Add(designControl);
            
        }


        /// <summary>
        /// Only the first newly selected plate is used. A cleared selection passes null, which
        /// leaves the layout as it is.
        /// </summary>
        private void PlateChange(object sender, SelectionChangedEventArgs e)
        {
            PlateRender(e.AddedItems.Count > 0 ? e.AddedItems[0] as CardPlateDto : null);
        }


        /// <summary>
        /// The key is the selected page area truncated to integers: 90.6 × 54 gives "90*54". Plate
        /// Ids are 1-based, so Id 1 reads index 0. If the lookup returns null, the list stays empty
        /// and the canvas is cleared. The area is not resized.
        /// </summary>
        private void PlateRender(CardPlateDto item)
        {
            if (item == null) return;

            var list = _model.DesignDto.Content.Controls;
            list.Clear();

            string key = $"{(int)_model.SelectPage.Area_Width}*{(int)_model.SelectPage.Area_Height}";
            
            var plateControls= ConfigHelper.GetPlate(key, item.Id - 1);

            if (plateControls != null)
            {
                list.AddRange(plateControls);
            }

            InitControls(false);
            
        }

        /// <summary>
        /// Buttons appear in this order. Image fields are skipped, and "票种" is
        /// offered only when tickets are sold.
        /// </summary>
        private void InitFiled()
        {
            // The second argument is sent as the command parameter: 2 for a free text label, 1 for
            // the QR code button, and 0 (the default) for a field placeholder.
            AddFiledButtn(new FieldsRequest() { Title="文字标签"},2);
            AddFiledButtn(new FieldsRequest() {Title="会议标题" }, 0);


            foreach (var item in App.FieldList)
            {
                if (item.Type == FiledTypeEnum.Image) continue;
                AddFiledButtn(item);
            }
            AddFiledButtn(new FieldsRequest() { Title = "组别" }, 0);
            if (App.AttachItems.Is_SaleTicket)
            {
                AddFiledButtn(new FieldsRequest() { Title = "票种" }, 0);
            }
            AddFiledButtn(new FieldsRequest() { Title = "座位号" }, 0);
            AddFiledButtn(new FieldsRequest() { Title = "参会二维码" }, 1);
        }


        /// <summary>
        /// 添加
        /// </summary>
        private void AddFiledButtn(FieldsRequest field, int type = 0)
        {
            // The title is repeated as a tooltip because every button has a fixed width of 95.
            var button = new KButton()
            {
                Style = FindResource("K-Btn") as Style,
                Content = field.Title,
                Width = 95,
                ToolTip = field.Title,
                Command = _model.AppendControlCommand,
                Margin=new Thickness(0, 0,10,10)
            };
            
            // For example, "座位号" sends "{座位号}"; other types send only their digit, such as "2".
            if (type == 0) button.CommandParameter = "{" + field.Title + "}";
            else
            {
                button.CommandParameter =  type.ToString();
            }


            FieldWrap.Items.Add(button);
        }

        
    }
}
