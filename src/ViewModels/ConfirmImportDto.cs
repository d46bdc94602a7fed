using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Views;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Controls.MsgDialog;
using KeyMap = Callator.Huiwu.Core.Modals.KeyMap;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// Data holder for one column-mapping row of the participant import.
    /// </summary>
    public class ConfirmImportDto
    {
        public System.Collections.Generic.List<string> Columns { get; set; }
        public string Title { get; set; }
        public int SelectedIndex { get; set; }
        public ConfirmImportDto()
        {

        }
    }
}
