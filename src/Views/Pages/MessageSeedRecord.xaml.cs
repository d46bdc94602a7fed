/*
 * Loads the XAML, hands a new VParticipants model to InitModel, and forwards each pager page
 * change to that model's PageChangeCommand.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    public partial class MessageSeedRecord : Page
    {
        public MessageSeedRecord()
        {
            InitializeComponent();
            this.InitModel(new VParticipants());
        }

        /// <summary>
        /// Reaches the model through DataContext, so if DataContext is not a VParticipants the page
        /// change is silently ignored.
        /// </summary>
        private void PageHelper_OnPageChanged(object sender, PageChangedEventArgs args)
        {
            (this.DataContext as VParticipants)?.PageChangeCommand.Execute(args);
        }
    }
}
