/*
 * Page that attaches a VRegistQrCode model and lets a button bound to a meeting QR code save that
 * code as a 300×300 PNG image.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// RegistQrCode.xaml 的交互逻辑
    /// </summary>
    public partial class RegistQrCode : KPage
    {

        public RegistQrCode()
        {
            InitializeComponent();

            this.InitModel(new VRegistQrCode());


            
        }

        private void DownLoadQr(object sender, RoutedEventArgs e)
        {
            if(sender is KButton btn)
            {
                // The clicked button's DataContext must be a MeetingQrCodeDto; any other object
                // throws on this cast.
                var qrCode = (Core.Dtos.MeetingQrCodeDto)btn.DataContext;
                var dialog = new SaveFileDialog()
                {
                    FileName = qrCode.name + ".png"
                };

                // A null or false dialog result returns early, without writing a file or showing
                // the alert.
                if (!dialog.ShowDialog().GetValueOrDefault().Equals(true)) return ;

                // The bitmap is disposed right after saving.
                using (var bitmap = QrCodeHelper.QrCode(qrCode.qr_code, 300, 300))
                    bitmap.Save(dialog.FileName);
            }

            KMessageBox.Alert("二维码下载成功", icon: AlterIcon.Success);
        }



    }
}
