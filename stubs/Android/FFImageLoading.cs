// Stands in for FFImageLoading: the image service that fetches an image by URL into an image view
// (the phone draws nothing, so a fetched image is kept as its bytes only), its task parameters and
// callbacks, and the transformation base class.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using FFImageLoading.Views;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient http = new HttpClient();

        public static ImageService Instance { get; } = new ImageService();

        internal bool PauseWork { get; private set; }

        public TaskParameter LoadUrl(string url) => new TaskParameter(url);

        public void SetPauseWork(bool pauseWork) => PauseWork = pauseWork;

        internal Task<byte[]> Fetch(string url) => http.GetByteArrayAsync(url);
    }

    public class TaskParameter : IScheduledWork
    {
        readonly string url;
        Action<ImageInformation, LoadingResult> success;
        Action<Exception> error;
        Action<IScheduledWork> finish;

        internal TaskParameter(string url)
        {
            this.url = url;
        }

        internal ITransformation Transformation { get; private set; }

        /// <summary>
        /// The fade setting is ignored here; FFImageLoading fades the image in.
        /// </summary>
        public TaskParameter FadeAnimation(bool enabled) => this;

        public TaskParameter Success(Action<ImageInformation, LoadingResult> action)
        {
            success = action;
            return this;
        }

        public TaskParameter Error(Action<Exception> action)
        {
            error = action;
            return this;
        }

        public TaskParameter Finish(Action<IScheduledWork> action)
        {
            finish = action;
            return this;
        }

        public TaskParameter Transform(ITransformation transformation)
        {
            Transformation = transformation;
            return this;
        }

        public async void Preload() => await Run(null);

        public Task IntoAsync(ImageViewAsync imageView) => Run(imageView);

        /// <summary>
        /// Every call fetches anew with no cache, ignores PauseWork and the transformation, and
        /// keeps only the bytes; FFImageLoading caches, pauses while asked and decodes and
        /// transforms the image.
        /// </summary>
        async Task Run(ImageViewAsync imageView)
        {
            try
            {
                var bytes = await ImageService.Instance.Fetch(url);
                if (imageView != null)
                    imageView.Loaded = bytes;
                success?.Invoke(new ImageInformation(url), LoadingResult.Internet);
            }
            catch (Exception e)
            {
                error?.Invoke(e);
            }
            finish?.Invoke(this);
        }
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context) : base(context)
        {
        }

        internal byte[] Loaded { get; set; }

        /// <summary>
        /// This does nothing here; FFImageLoading cancels the view's pending load.
        /// </summary>
        public void CancelLoading()
        {
        }
    }
}

namespace FFImageLoading.Work
{
    public enum ImageSource
    {
        Url,
    }

    public enum LoadingResult
    {
        Internet,
    }

    public interface IScheduledWork
    {
    }

    public interface ITransformation
    {
        string Key { get; }
    }

    public class ImageInformation
    {
        internal ImageInformation(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }
}

namespace FFImageLoading.Transformations
{
    public abstract class TransformationBase : ITransformation
    {
        public abstract string Key { get; }

        protected abstract Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key);
    }
}
