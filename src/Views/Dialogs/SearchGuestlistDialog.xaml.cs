/*
 * Guest search result dialog. It keeps the guests' IsChecked flags equal to the grid selection.
 * Once loaded, it adds one text column for each extended-field key of the first guest, with fixed
 * widths, leaving out columns that app settings turn off.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.ViewModels.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Callator.Huiwu.Core.Enums;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SearchGuestlistDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SearchGuestlistDialog : KDialog
    {
        private readonly VSearchGuestlistDialog _model;

        public SearchGuestlistDialog(int count, List<EnrollDetailDto> list,string token)
        {
            InitializeComponent();
            _model = new VSearchGuestlistDialog(count, list,token);
            this.InitModel(_model);

            // All flags are cleared first. Toggling then sets every selected row to true, so
            // IsChecked ends up matching the selection exactly.
            SignInBatchResult.SelectionChanged += ((s, e) =>
            {
                _model.GuestList.ForEach((n) =>
                {
                    n.IsChecked = false;
                });
                foreach (SignerEnrollDynDto item in SignInBatchResult.SelectedItems)
                {
                    item.IsChecked= !item.IsChecked;
                }
                e.Handled = true;
            });

            this.Loaded += ((s, e) => {
                // Columns come only from the first guest's keys. An empty or null list adds no
                // dynamic columns.
                var first = _model.GuestList?.FirstOrDefault()?.Extends;

                if (first == null) return;

                var style = this.FindResource("TooltipCell1") as Style;

                foreach (var item in first)
                {
                    // Defaults to 60; known keys get their own width, such as 135 for ID number
                    // and company, or 85 for phone.
                    var with = 60;
                    switch (item.Key)
                    {
                        case "身份证号": with = 135; break;
                        case "公司": with = 135; break;
                        case "手机号": with = 85; break;
                        case "姓名": with = 60; break;
                        case "职位": with = 80; break;
                        case "组别": with = 60; break;
                        default: break;
                    }

                    // Ticket type, ID number and the card-issued flag appear only when ticket
                    // sales, identity, or RFID sign-in mode is on.
                    if (item.Key == "票种"&& !App.AttachItems.Is_SaleTicket) continue;
                    if (item.Key == "身份证号"&& !App.AttachItems.Is_Identity) continue;

                    if (item.Key =="是否制证"&&App.SignMode!=SignInMode.Rfid) continue;
                    // Cells bind by key through the Extends indexer.
                    var col = new DataGridTextColumn
                    {
                        Header = item.Key,
                        Width = with,
                        Binding = new Binding("Extends[" + item.Key + "]"),
                        CellStyle = style,

                    };
                    SignInBatchResult.Columns.Add(col);
                }
            });
        }
    }
}
