// Stand-in of James Montemagno's Plugin.Media: the device has no camera and no photo picker, so taking or picking a photo is not supported.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	public static partial class CrossMedia
	{
		static readonly Lazy<IMedia> current = new Lazy<IMedia>(() => new MediaImplementation());

		public static bool IsSupported => true;

		public static IMedia Current => current.Value;
	}

	partial class MediaImplementation : IMedia
	{
		public bool IsCameraAvailable => false;

		public bool IsTakePhotoSupported => false;

		public bool IsPickPhotoSupported => false;

		public Task<bool> Initialize() => Task.FromResult(true);

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			throw new NotSupportedException("No camera available");
		}

		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
		{
			throw new NotSupportedException("Picking photos is not supported");
		}
	}
}
