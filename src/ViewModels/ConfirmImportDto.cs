/*
 * Plain data holder: a list of column names, a title and a selected index.
 */
namespace Callator.Huiwu.ViewModels
{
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
