using System.Collections.Generic;
using System.Linq;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.ViewModels;
using Newtonsoft.Json.Linq;

namespace Callator.Huiwu.Common
{
    /// <summary>
    /// A participant's fields as display strings: keyed by lower-cased field name (NameEn), and as
    /// label (Key) / value (Text) rows for the info panels.
    /// </summary>
    public static class EnrollShowColsHelper
    {
        /// <summary>
        /// Every property of the record, custom fields included (Extends, a nested object, is flattened), keyed
        /// by its lower-cased name; null becomes "".
        /// </summary>
        public static Dictionary<string, string> GetEnrollKeyValue(EnrollDetailDto dto)
        {
            var map = new Dictionary<string, string>();
            if (dto != null) AddTokens(map, JObject.FromObject(dto));
            return map;
        }

        private static void AddTokens(Dictionary<string, string> map, JObject obj)
        {
            foreach (var p in obj.Properties())
            {
                if (p.Value is JObject o) AddTokens(map, o);
                else map[p.Name.ToLower()] = p.Value.Type == JTokenType.Null ? "" : p.Value is JArray a ? string.Join(",", a) : p.Value.ToString();
            }
        }

        /// <summary>
        /// The fixed fields shown beside the name: phone, seat, group and, when tickets are sold, ticket.
        /// </summary>
        public static List<ListItemDto> GetUpListItems(EnrollDetailDto dto)
        {
            if (dto == null) return new List<ListItemDto>();
            var list = new List<ListItemDto>
            {
                new ListItemDto { Key = "手机号", Text = dto.Phone },
                new ListItemDto { Key = "座位号", Text = dto.Seat_Num },
                new ListItemDto { Key = "组别", Text = dto.Group_Name }
            };
            if (App.AttachItems?.Is_SaleTicket == true)
                list.Add(new ListItemDto { Key = "票种", Text = dto.Ticket_Product_Name });
            return list;
        }

        /// <summary>
        /// The meeting's form fields (App.FieldList) other than name, phone and images, labelled by Title.
        /// </summary>
        public static List<ListItemDto> GetDownListItems(EnrollDetailDto dto)
        {
            if (dto == null || App.FieldList == null) return new List<ListItemDto>();
            var map = GetEnrollKeyValue(dto);
            return App.FieldList
                .Where(f => f.NameEn.ToLower() != "user_name" && f.NameEn.ToLower() != "phone" && f.Type != FiledTypeEnum.Image)
                .Select(f => new ListItemDto { Key = f.Title, Text = map.TryGetValue(f.NameEn.ToLower(), out var v) ? v : "" })
                .ToList();
        }

        /// <summary>
        /// The write-card page's panel: name, phone, group, and whether a card is already made.
        /// </summary>
        public static List<ListItemDto> GetWriteCardListItems(EnrollDetailDto dto)
        {
            if (dto == null) return new List<ListItemDto>();
            return new List<ListItemDto>
            {
                new ListItemDto { Key = "姓名", Text = dto.User_Name },
                new ListItemDto { Key = "手机号", Text = dto.Phone },
                new ListItemDto { Key = "组别", Text = dto.Group_Name },
                new ListItemDto { Key = "是否制证", Text = string.IsNullOrEmpty(dto.RFID) ? "未制证" : "已制证" }
            };
        }
    }
}
