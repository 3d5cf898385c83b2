// Stand-in: android.graphics. A Bitmap is the image file it came from; nothing is drawn.
namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string path)
        {
            Path = path;
        }

        /// <summary>The file the device shows for this image.</summary>
        public string Path { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            return System.IO.File.Exists(pathName) ? new Bitmap(pathName) : null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}

namespace Wseemann.Media
{
    /// <summary>
    /// Reads tags and duration with TagLibSharp; a file it can't read throws on SetDataSource.
    /// </summary>
    public class FFmpegMediaMetadataRetriever : Java.Lang.Object
    {
        private string path;

        public void SetDataSource(string path)
        {
            if (StandIn.Tags.Duration(path) < 0)
            {
                throw new Java.Lang.IllegalArgumentException("setDataSource failed: status = 0xFFFFFFFF");
            }
            this.path = path;
        }

        public string ExtractMetadata(string key)
        {
            return StandIn.Tags.Read(path, key);
        }

        public void Release()
        {
            path = null;
        }
    }
}
