using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace Views {
    public class AssetBitmap : Bitmap {
        /// <summary>
        /// The asset at the URI must exist in the application's resources, because the stream is
        /// opened right away.
        /// </summary>
        public AssetBitmap(Uri uri) : this(AssetLoader.Open(uri)) {
        }

        /// <summary>The bitmap is read whole from the stream, which is then closed.</summary>
        private AssetBitmap(System.IO.Stream stream) : base(stream) {
            stream.Dispose();
        }
    }
}
