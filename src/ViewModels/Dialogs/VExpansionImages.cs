/*
 * Lets the user choose an expansion background for the ExpansionDto passed in. Three bundled
 * presets for the current aspect ratio are listed, with the one equal to dto.Background
 * pre-selected; alternatively, a local file can be picked. Both paths write into that same dto and
 * close the dialog with true.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VExpansionImages : VBase
    {
        ObservableCollection<ExpansionImageDto> _images;

        public ICommand ImageCommand { get; }

        public ICommand SaveCommand { get; }

        public ObservableCollection<ExpansionImageDto> Images
        {
            get { return _images; }
            set
            {
                _images = value;
                OnPropertyChanged(() => Images);
            }
        }

        public VExpansionImages(int ratioIndex, ExpansionDto dto)
        {
            
            Images = new ObservableCollection<ExpansionImageDto>();
            // Ratio index 0 (16:9) uses the 16.9 images, any other index the 4.3 ones; three presets
            // are always listed, e.g. index 0 gives ".../16.9.1.jpg" to ".../16.9.3.jpg".
            var ratioWidth = ratioIndex == 0 ? 16 : 4;
            var ratioHeight = ratioIndex == 0 ? 9 : 3;
            for (int i = 0; i < 3; i++)
            {
                ExpansionImageDto img = new ExpansionImageDto()
                {
                    Thumb = $"/Contents/Images/expansion/{ratioWidth}.{ratioHeight}.{i+1}.jpg",
                    Image = $"/Contents/Images/expansion/{ratioWidth}.{ratioHeight}.{i + 1}.jpg",
                };
                // Preselection compares paths as text, so a Base64 background from a custom file
                // matches none of the presets.
                img.IsSelected = img.Image == dto.Background;
                Images.Add(img);
            }
            ImageCommand = new RelayCommand(() =>
            {
                var dialog = new System.Windows.Forms.OpenFileDialog()
                {
                    Filter = "图片文件(*.jpeg;*.png;*.jpg;*.gif)|*.jpeg;*.png;*.jpg;*.gif"
                };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // A picked file replaces the background at once, compressed with the 1920 by 1080
                // arguments, without going through SaveCommand.
                dto.Background = ImageHelper.CompressBackImageToBase64(dialog.FileName, 1920, 1080);
                
                KDialog.CloseDialog(true);
            });
            SaveCommand = new RelayCommand(() =>
            {
                // The first selected preset wins if several are flagged; if none is selected, an
                // alert is shown and dto is left unchanged.
                var image = Images.FirstOrDefault(t => t.IsSelected);
                if (image == null)
                {
                    KMessageBox.Alert("请选择图片", null, AlterIcon.Alarm);
                    return;
                }
                dto.Background = image.Image;
                KDialog.CloseDialog(true);
            });
            
        }
    }

    /// <summary>
    /// One preset entry: Thumb and Image hold the same path here, and IsSelected is the flag
    /// SaveCommand looks for.
    /// </summary>
    public class ExpansionImageDto
    {
        public string Thumb { get; set; }

        public string Image { get; set; }

        public bool IsSelected { get; set; }
    }
}
