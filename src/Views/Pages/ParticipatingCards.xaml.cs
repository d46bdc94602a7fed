/*
 * Loads the XAML and hands a new VParticipatingCards model to InitModel, which carries all of the
 * page's behavior.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{    
    /// <summary>
    /// 参会证管理
    /// </summary>
    public partial class ParticipatingCards : Controls.KPage
    {
        

        public ParticipatingCards()
        {
            InitializeComponent();
            this.InitModel(new VParticipatingCards());
        }
    }
}
