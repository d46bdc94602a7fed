using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using Callator.Huiwu.Common;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Models.Entities;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 参会证打印
    /// </summary>
    public static class PrintCardHelper
    {
        /// <summary>
        /// 打印参会人员的参会证：组别(或售票时票种)所配的样式，没有则用默认样式
        /// </summary>
        public static PrintResult PrintLabel(EnrollDetailDto enroll, List<FieldsRequest> fields)
        {
            var cards = NewRestHelper.Instance.GetMeetingCardList(App.MeetingId) ?? new List<Meeting_Participate_Card>();
            var card = cards.FirstOrDefault(c => Split(c.Meeting_Group_Code).Contains(enroll.Group_Code))
                       ?? (App.AttachItems?.Is_SaleTicket == true
                           ? cards.FirstOrDefault(c => Split(c.Ticket_Id).Contains(enroll.Ticket_Product_Id))
                           : null)
                       ?? cards.FirstOrDefault(c => c.Is_Default);
            var content = JsonHelper.Json<CardContentDto>(card?.Card_Content ?? ConfigHelper.Read<string>("card_content"));
            var map = EnrollShowColsHelper.GetEnrollKeyValue(enroll);
            var values = PrintHelper.CardValues(new PrintCardDto
            {
                Name = enroll.User_Name,
                Post = enroll.Position,
                Company = enroll.Company,
                MeetingTitle = App.Meeting?.Meeting_Name
            });
            foreach (var field in fields ?? new List<FieldsRequest>())
            {
                map.TryGetValue(field.NameEn?.ToLower() ?? string.Empty, out var value);
                values["{" + field.Title + "}"] = value;
            }
            values["{组别}"] = enroll.Group_Name;
            values["{票种}"] = enroll.Ticket_Product_Name;
            values["{座位号}"] = enroll.Seat_Num;
            return Print(content, values, enroll.Signer_Code, false);
        }

        /// <summary>
        /// 按样式打印(测试打印)，savePicture 为 true 时存为图片
        /// </summary>
        public static PrintResult PrintSignCard(PrintCardDto dto, CardDesignDto design, bool savePicture)
        {
            return Print(design.Content, PrintHelper.CardValues(dto), null, savePicture);
        }

        private static IEnumerable<string> Split(string codes)
        {
            return (codes ?? string.Empty).Split(',');
        }

        private static PrintResult Print(CardContentDto content, Dictionary<string, string> values, string qrText, bool savePicture)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var visual = PrintHelper.BuildVisual(content.Controls, content.GetOffset(), content, values, qrText);
                    if (savePicture)
                    {
                        var dialog = new System.Windows.Forms.SaveFileDialog { Filter = "图片文件(*.png)|*.png", FileName = content.Name };
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return new PrintResult { Code = PrintCodeEnum.已取消 };
                        File.WriteAllBytes(dialog.FileName, Convert.FromBase64String(PrintHelper.CanvasBase64(visual, content.PageSize)));
                        return new PrintResult { Code = PrintCodeEnum.打印成功 };
                    }
                    var print = PrintHelper.Dialog;
                    if (print.ShowDialog() != true)
                        return new PrintResult { Code = PrintCodeEnum.已取消 };
                    print.PrintTicket.PageMediaSize = new PageMediaSize(content.PageSize.Width, content.PageSize.Height);
                    print.PrintVisual(visual, "参会证");
                    return new PrintResult { Code = PrintCodeEnum.打印成功 };
                }
                catch (Exception ex)
                {
                    App.Logger.Error("打印参会证失败", ex);
                    return new PrintResult { Code = PrintCodeEnum.打印失败, Message = ex.Message };
                }
            });
        }
    }
}
