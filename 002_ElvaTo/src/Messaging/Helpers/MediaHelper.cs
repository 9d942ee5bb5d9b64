/*
 * Captures or picks a photo, video or document through Plugin.Media or the Xamarin.Essentials file
 * picker and describes it as a MediaFile. Each method follows the same order: check device
 * capability and throw an Exception with a localized message if it is missing, check permissions
 * for captures (toast and return null if denied), return null when the user cancels, then on iOS
 * relocate the file to a path generated by IFileService. A blank final path throws
 * FileNotFoundException. Captures are moved and picks copied, and only picked results set
 * FileName.
 */
using System;
using System.Threading.Tasks;

using XamarinForms = Xamarin.Forms;
using Xamarin.Essentials;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Messaging.Shared.Models;

using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;

using ElvaTo.Resources;

namespace ElvaTo.Messaging.Helpers
{
    public static class MediaHelper
    {
        /// <summary>
        /// Takes a medium-size, croppable rear-camera photo that is not saved to the album; the
        /// result is marked Temporary on every platform, since both branches set the flag to true.
        /// </summary>
        public static async Task<MediaFile> TakePhotoAsync()
        {
            if (!CrossMedia.Current.IsCameraAvailable)
                throw new Exception(AppResources.ExceptionCameraNotAvailable);

            if (!CrossMedia.Current.IsTakePhotoSupported)
                throw new Exception(AppResources.ExceptionCameraNotAllowed);

            var cameraPemissionStatus = await AppContext.PermissionsCheck<Permissions.Camera>();
            if (!cameraPemissionStatus)
            {
                Messager.Toast(AppResources.ExceptionCameraNotAllowed);
                return null;
            }

            // The name is "Photo_" plus the date and a 12-hour time with an AM/PM marker,
            // separated by dashes and an underscore.
            var fileName = string.Format("Photo_{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now); //you can't have ":" in iOS file names
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                AllowCropping = true,
                DefaultCamera = CameraDevice.Rear,
                SaveToAlbum = false,
                Name = fileName,
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
                return null;

            // Resolved only once a file exists, so a cancelled capture never touches the file
            // service.
            var fileService = Kernel.Get<IFileService>(true);
            var path = file.Path;
            var tempfile = true;

            // On iOS the capture is moved to a generated data path and everything after uses that
            // path; other platforms keep the plugin's path.
            if (XamarinForms.Device.RuntimePlatform == XamarinForms.Device.iOS)
            {
                var extension = fileService.GetExtension(file.Path);

                path = fileService.GenerateFilePath(extension, FileNature.Data);
                fileService.MoveFile(file.Path, path);

                tempfile = true;
            }

            // Checked on every platform, so either an empty plugin path or a blank generated path
            // ends here.
            if (string.IsNullOrWhiteSpace(path))
                throw new System.IO.FileNotFoundException();

            return new MediaFile()
            {
                Extension = fileService.GetExtension(path),
                Type = MediaTypes.Photo,
                FilePath = path,
                Temporary = tempfile
            };
        }

        /// <summary>
        /// Only the pick capability is tested, with no permission check. Off iOS the library file
        /// is used in place and marked non-temporary; on iOS a copy is made and marked temporary,
        /// leaving the original untouched.
        /// </summary>
        public static async Task<MediaFile> PickPhotoAsync()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
                throw new Exception(AppResources.ExceptionNoAccessToLibrary);

            var file = await CrossMedia.Current.PickPhotoAsync();

            if (file == null)
                return null;

            var fileService = Kernel.Get<IFileService>(true);
            var path = file.Path;
            var tempfile = false;

            if (XamarinForms.Device.RuntimePlatform == XamarinForms.Device.iOS)
            {
                var extension = fileService.GetExtension(file.Path);

                path = fileService.GenerateFilePath(extension, FileNature.Data);
                fileService.CopyFile(file.Path, path);

                tempfile = true;
            }

            if (string.IsNullOrWhiteSpace(path))
                throw new System.IO.FileNotFoundException();

            return new MediaFile()
            {
                Extension = fileService.GetExtension(path),
                FileName = System.IO.Path.GetFileName(path),
                Type = MediaTypes.Photo,
                FilePath = path,
                Temporary = tempfile
            };
        }

        /// <summary>
        /// Needs both camera and microphone permission; a missing one gives the same camera toast
        /// and a null result. Requests a medium-quality rear-camera video with a 30-second desired
        /// length, and like TakePhotoAsync marks the result Temporary everywhere.
        /// </summary>
        public static async Task<MediaFile> TakeVideoAsync()
        {
            if (!CrossMedia.Current.IsCameraAvailable)
                throw new Exception(AppResources.ExceptionCameraNotAvailable);

            if (!CrossMedia.Current.IsTakeVideoSupported)
                throw new Exception(AppResources.ExceptionCameraNotAllowed);

            var cameraPemissionStatus = await AppContext.PermissionsCheck<Permissions.Camera>();
            var microphonePermissionStatus = await AppContext.PermissionsCheck<Permissions.Microphone>();
            if (!cameraPemissionStatus || !microphonePermissionStatus)
            {
                Messager.Toast(AppResources.ExceptionCameraNotAllowed);
                return null;
            }

            var fileName = string.Format("Video_{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now); //you can't have ":" in iOS file names
            var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
            {
                Quality = VideoQuality.Medium,
                DefaultCamera = CameraDevice.Rear,
                SaveToAlbum = false,
                Name = fileName,
                DesiredLength = TimeSpan.FromSeconds(30),
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
                return null;

            var fileService = Kernel.Get<IFileService>(true);
            var path = file.Path;
            var tempfile = true;

            if (XamarinForms.Device.RuntimePlatform == XamarinForms.Device.iOS)
            {
                var extension = fileService.GetExtension(file.Path);

                path = fileService.GenerateFilePath(extension, FileNature.Data);
                fileService.MoveFile(file.Path, path);
                
                tempfile = true;
            }

            if (string.IsNullOrWhiteSpace(path))
                throw new System.IO.FileNotFoundException();

            return new MediaFile()
            {
                Extension = fileService.GetExtension(path),
                Type = MediaTypes.Video,
                FilePath = path,
                Temporary = tempfile
            };
        }

        /// <summary>
        /// Same capability check and path handling as PickPhotoAsync, typed as video.
        /// </summary>
        public static async Task<MediaFile> PickVideoAsync()
        {
            if (!CrossMedia.Current.IsPickVideoSupported)
                throw new Exception(AppResources.ExceptionNoAccessToLibrary);

            var file = await CrossMedia.Current.PickVideoAsync();

            if (file == null)
                return null;

            var fileService = Kernel.Get<IFileService>(true);
            var path = file.Path;
            var tempfile = false;

            if (XamarinForms.Device.RuntimePlatform == XamarinForms.Device.iOS)
            {
                var extension = fileService.GetExtension(file.Path);

                path = fileService.GenerateFilePath(extension, FileNature.Data);
                fileService.CopyFile(file.Path, path);

                tempfile = true;
            }

            if (string.IsNullOrWhiteSpace(path))
                throw new System.IO.FileNotFoundException();

            return new MediaFile()
            {
                Extension = fileService.GetExtension(path),
                FileName = System.IO.Path.GetFileName(path),
                Type = MediaTypes.Video,
                FilePath = path,
                Temporary = tempfile
            };
        }

        /// <summary>
        /// Uses the Essentials picker with no capability check and no options. On iOS the extension
        /// comes from the picked file's name rather than its full path before the copy is made.
        /// </summary>
        public static async Task<MediaFile> PickDocumentAsync()
        {
            var file = await FilePicker.PickAsync();

            if (file == null)
                return null;

            var fileService = Kernel.Get<IFileService>(true);
            var path = file.FullPath;
            var tempfile = false;
            
            if (XamarinForms.Device.RuntimePlatform == XamarinForms.Device.iOS)
            {
                var extension = fileService.GetExtension(file.FileName);

                path = fileService.GenerateFilePath(extension, FileNature.Data);
                fileService.CopyFile(file.FullPath, path);

                tempfile = true;
            }

            if (string.IsNullOrWhiteSpace(path))
                throw new System.IO.FileNotFoundException();

            return new MediaFile()
            {
                Extension = fileService.GetExtension(path),
                FileName = System.IO.Path.GetFileName(path),
                Type = MediaTypes.Document,
                FilePath = path,
                Temporary = tempfile
            };
        }
    }
}
