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
                // Each download button's DataContext must be a MeetingQrCodeDto; any other type
                // throws here.
                var model = (Core.Dtos.MeetingQrCodeDto)btn.DataContext;
                var path = new SaveFileDialog()
                {
                    FileName = model.name + ".png"
                };

                // Cancel or close yields null or false, so the page returns without saving or
                // showing the alert.
                if (!path.ShowDialog().GetValueOrDefault().Equals(true)) return ;

                using (var c = QrCodeHelper.QrCode(model.qr_code, 300, 300))
                    c.Save(path.FileName);
            }

            KMessageBox.Alert("二维码下载成功", icon: AlterIcon.Success);
        }



    }
}
