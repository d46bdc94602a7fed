/*
 * Sign-point selection dialog. It hides the shortcut hint and binds a model built from the given
 * sign points.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.ViewModels.Dialogs;
using System;
using System.Collections.Generic;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SelectSignPointDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSignPointDialog : KDialog
    {
        public SelectSignPointDialog(List<SignPointDto> list, Action action = null)
        {
            InitializeComponent();
            this.HiddeShortKey = System.Windows.Visibility.Collapsed;
            // The list and the optional callback go straight to the model; action defaults to null
            // when omitted.
            this.InitModel(new VSelectSignPoint(list, action));
        }
    }
}
