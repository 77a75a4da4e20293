using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace 똜 {
    public class 뙢 : Bitmap {
        /// <summary>
        /// The asset at the URI must exist in the application's resources, because the stream is
        /// opened right away.
        /// </summary>
        public 뙢(Uri uri) : base(AssetLoader.Open(uri)) {
        }
    }
}
