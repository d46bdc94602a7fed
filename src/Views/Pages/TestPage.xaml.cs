/*
 * Builds a page whose data grid gains one star-sized text column per key of the first user row's
 * Extends collection once the page loads. It also forwards pager page-change events to the view
 * model's page-change command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Callator.Huiwu.Commands;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// TestPage.xaml 的交互逻辑
    /// </summary>
    public partial class TestPage
    {
        
        public TestPage()
        {
            InitializeComponent();
            var model = new VTestPage();
            this.InitModel<VTestPage>(model);
            TestBtn.InitModel<VTestButton>(new VTestButton());
            Loaded += (s, e) =>
            {
                // Columns come only from the first row's keys. If the data is null, empty or that
                // row has no Extends, no columns are added here.
                if(model.UserData?.FirstOrDefault()?.Extends == null) return;
                foreach (var item in model.UserData.First().Extends)
                {
                    // Each column binds through an indexer path, so a key such as Age binds every
                    // row to Extends[Age].
                    DataList.Columns.Add(new DataGridTextColumn()
                    {
                        Header = item.Key,
                        Width = new DataGridLength(60, DataGridLengthUnitType.Star),
                        Binding = new Binding("Extends[" + item.Key + "]"),
                    });
                }
            };
        }

        private void PageHelper_OnPageChanged(object sender, Controls.PageChangedEventArgs args)
        {
            (DataContext as VTestPage)?.PageChangeCommand.Execute(args);
        }
    }
}
