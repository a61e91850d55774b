using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace lordetra.Gui
{
    /// <summary>
    /// The product and group pictures. A picture chosen with "Resim Ekle" is held as the full path
    /// of the chosen file and "Resmi Kaldır" clears it; nothing is written until the product is
    /// saved. Then SaveImage and SaveGroupImage copy a chosen file into ProImages beside the exe
    /// under a new name and record that name, or remove the row and file of a cleared picture.
    /// Loading another product rereads both pictures, which drops unsaved choices.
    /// </summary>
    public partial class ProductEditView
    {
        private static string ImageFolder()
        {
            return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProImages");
        }

        /// <summary>
        /// A rooted path is a file chosen but not saved yet; anything else is a name under
        /// ProImages.
        /// </summary>
        private static string ImagePath(string image)
        {
            if (string.IsNullOrEmpty(image))
                return null;
            return Path.IsPathRooted(image) ? image : Path.Combine(ImageFolder(), image);
        }

        /// <summary>
        /// The picture is read into memory, so the file is not locked and can be deleted or
        /// replaced while it is shown. A missing or unreadable file shows no picture.
        /// </summary>
        private static Image LoadPicture(string path)
        {
            if (path == null || !File.Exists(path))
                return null;
            try
            {
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void GetImageStatus()
        {
            pictureEdit1.Image = LoadPicture(ImagePath(image.Image));
            removeImage.Enabled = !string.IsNullOrEmpty(image.Image);
            ShowPreview();
        }

        private void GetGroupImageStatus()
        {
            pictureGroup.Image = LoadPicture(ImagePath(imageGroup.Image));
            removeGroupImage.Enabled = !string.IsNullOrEmpty(imageGroup.Image);
            ShowPreview();
        }

        /// <summary>
        /// The preview shows the product's own picture, or its group's when it has none.
        /// </summary>
        private void ShowPreview()
        {
            pictureEdit2.Image = pictureEdit1.Image ?? pictureGroup.Image;
        }

        private static string ChooseImageFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = i18n.i18n.t("Resim Dosyaları") + "|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                if (dlg.ShowDialog() != DialogResult.OK)
                    return null;
                return dlg.FileName;
            }
        }

        private void addImage_Click(object sender, EventArgs e)
        {
            string file = ChooseImageFile();
            if (file == null)
                return;
            image.Image = file;
            GetImageStatus();
        }

        private void removeImage_Click(object sender, EventArgs e)
        {
            image.Image = null;
            GetImageStatus();
        }

        private void addGroupImage_Click(object sender, EventArgs e)
        {
            string file = ChooseImageFile();
            if (file == null)
                return;
            imageGroup.Image = file;
            GetGroupImageStatus();
        }

        private void removeGroupImage_Click(object sender, EventArgs e)
        {
            imageGroup.Image = null;
            GetGroupImageStatus();
        }

        /// <summary>
        /// Copies a chosen picture into ProImages under a new name and returns that name.
        /// </summary>
        private static string CopyToImageFolder(string file)
        {
            Directory.CreateDirectory(ImageFolder());
            string name = Guid.NewGuid().ToString("N") + Path.GetExtension(file);
            File.Copy(file, Path.Combine(ImageFolder(), name));
            return name;
        }

        /// <summary>
        /// Runs after the product is saved, so a new product already has its id. A picture left
        /// as it was loaded is not written again.
        /// </summary>
        private void SaveImage()
        {
            if (currentProduct == null || currentProduct.Id == 0)
                return;
            image.ProductId = currentProduct.Id;

            if (string.IsNullOrEmpty(image.Image))
            {
                imageModel.DeleteImage(image.ProductId);
            }
            else if (Path.IsPathRooted(image.Image))
            {
                // The old picture's file and row go first, so a replaced picture leaves no file
                // behind.
                imageModel.DeleteImage(image.ProductId);
                image.Image = CopyToImageFolder(image.Image);
                imageModel.SaveImage(image);
            }
            GetImageStatus();
        }

        /// <summary>
        /// The group picture is kept under the group the product was saved with.
        /// </summary>
        private void SaveGroupImage()
        {
            if (currentProduct == null || string.IsNullOrEmpty(currentProduct.ProductGroup))
                return;
            imageGroup.ProductGroup = currentProduct.ProductGroup;

            if (string.IsNullOrEmpty(imageGroup.Image))
            {
                imageModel.DeleteGroupImage(imageGroup.ProductGroup);
            }
            else if (Path.IsPathRooted(imageGroup.Image))
            {
                imageModel.DeleteGroupImage(imageGroup.ProductGroup);
                imageGroup.Image = CopyToImageFolder(imageGroup.Image);
                imageModel.SaveGroupImage(imageGroup);
            }
            else
            {
                // Unchanged, but the group may have been changed: show the saved group's picture.
                imageGroup.Image = imageModel.GetGroupImage(imageGroup.ProductGroup);
            }
            GetGroupImageStatus();
        }
    }
}
