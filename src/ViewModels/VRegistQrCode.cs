using System.Collections.Generic;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 报名二维码: the meeting's registration QR entries from the server
    /// </summary>
    public class VRegistQrCode : VBase
    {
        public List<MeetingQrCodeDto> QrCodeList { get; }

        public VRegistQrCode()
        {
            QrCodeList = NewRestHelper.Instance.GetMeetingQrCodes(App.MeetingId) ?? new List<MeetingQrCodeDto>();
        }
    }
}
