using Callator.Huiwu.Commands;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.ViewModels;
using System;
using System.Windows.Controls;

namespace Callator.Huiwu.Face.ViewModels
{
    /// <summary>
    /// Edits the face-mode secondary display layout, as VExpansionDesign does for the welcome screen.
    /// It sends no "close_expansion": the page makes its own ExpansionViewFace before this model.
    /// </summary>
    public class VExpansionDesignFace : VExpansionDesign
    {
        public VExpansionDesignFace(Meeting_Expansion_Screen model, Action<NewExpansionControlDto, Canvas, double> appendAction)
            : base(model)
        {
            // Adds the field placeholder "{Title}" as a text control on the current page.
            AppendCommand = new RelayCommand<string>(word =>
            {
                var dto = new NewExpansionControlDto
                {
                    Id = CurrentPage.Controls.Count + 1,
                    Text = word,
                    FontSize = 20,
                    Foreground = "#FFFFFFFF",
                    Width = 200,
                    Height = 35,
                    Left = 150,
                    Top = 50
                };
                CurrentPage.Controls.Add(dto);
                appendAction?.Invoke(dto, null, 1);
            });
        }
    }
}
