// Stand-in of Plugin.Media.Abstractions: the media interface, its options and the file it returns.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
	public partial interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<bool> Initialize();
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
	}

	public enum PhotoSize
	{
		Small,
		Medium,
		Large,
		Full,
		Custom,
		MaxWidthHeight,
	}

	public partial class PickMediaOptions
	{
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
		public int CompressionQuality { get; set; } = 100;
	}

	public partial class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
		public bool SaveToAlbum { get; set; }
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
		public int CompressionQuality { get; set; } = 100;
	}

	public partial class MediaFile : IDisposable
	{
		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public Stream GetStream() => File.OpenRead(Path);

		/// <summary>
		/// Does nothing here; in Plugin.Media, GetStream after Dispose throws
		/// ObjectDisposedException.
		/// </summary>
		public void Dispose() { }
	}
}
