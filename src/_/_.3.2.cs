using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace Views {
    public class 뙢 : Bitmap {
        /// <summary>
        /// The asset at the URI must exist in the application's resources, because the stream is
        /// opened right away.
        /// </summary>
        public 뙢(Uri uri) : this(AssetLoader.Open(uri)) {
        }

        /// <summary>The bitmap is read whole from the stream, which is then closed.</summary>
        private 뙢(System.IO.Stream stream) : base(stream) {
            stream.Dispose();
        }
    }
}
