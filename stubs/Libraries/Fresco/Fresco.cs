// Stand-in for Facebook Fresco's Xamarin binding (Com.Facebook.Drawee.*, Com.Facebook.Imagepipeline.*,
// Com.Facebook.Datasource): no image is ever fetched. Builders return themselves; the pipeline's data
// sources never deliver, so a requested bitmap does not arrive.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Com.Facebook.Datasource;
using Com.Facebook.Drawee.Generic;
using Com.Facebook.Drawee.Interfaces;
using Com.Facebook.Imagepipeline.Common;
using Com.Facebook.Imagepipeline.Core;
using Com.Facebook.Imagepipeline.Request;

namespace Com.Facebook.Datasource
{
    public interface IDataSubscriber : IJavaObject
    {
    }

    public interface IDataSource : IJavaObject
    {
        void Subscribe(IDataSubscriber dataSubscriber, Java.Util.Concurrent.IExecutor executor);
    }

    public abstract class BaseDataSubscriber : Java.Lang.Object, IDataSubscriber
    {
        protected abstract void OnFailureImpl(IDataSource dataSource);
    }
}

namespace Com.Facebook.Imagepipeline.Datasource
{
    public abstract class BaseBitmapDataSubscriber : BaseDataSubscriber
    {
        protected abstract void OnNewResultImpl(Bitmap bitmap);
    }
}

namespace Com.Facebook.Imagepipeline.Common
{
    public sealed class Priority : Java.Lang.Object
    {
        public static Priority Medium { get; } = new Priority("MEDIUM");

        private readonly string name;
        private Priority(string name) { this.name = name; }
        public override string ToString() => name;
    }
}

namespace Com.Facebook.Imagepipeline.Image
{
    public class CloseableStaticBitmap : Java.Lang.Object
    {
        /// <summary>
        /// UnderlyingBitmap is always null here, where Fresco returns the decoded bitmap.
        /// </summary>
        public Bitmap UnderlyingBitmap => null;
    }
}

namespace Com.Facebook.Imagepipeline.Decoder
{
    public class SimpleProgressiveJpegConfig : Java.Lang.Object
    {
    }
}

namespace Com.Facebook.Imagepipeline.Request
{
    public class ImageRequest : Java.Lang.Object
    {
    }

    public class ImageRequestBuilder : Java.Lang.Object
    {
        public static ImageRequestBuilder NewBuilderWithSource(global::Android.Net.Uri uri) => new ImageRequestBuilder();
        public ImageRequestBuilder SetProgressiveRenderingEnabled(bool enabled) => this;
        public ImageRequestBuilder SetRequestPriority(Priority requestPriority) => this;
        public ImageRequest Build() => new ImageRequest();
    }
}

namespace Com.Facebook.Imagepipeline.Core
{
    public class ImagePipeline : Java.Lang.Object
    {
        public IDataSource FetchDecodedImage(ImageRequest imageRequest, Java.Lang.Object callerContext) => new PlainDataSource();

        private sealed class PlainDataSource : Java.Lang.Object, IDataSource
        {
            /// <summary>
            /// Subscribe does nothing here, so the subscriber's result or failure callbacks are
            /// never called; Fresco's data source delivers a new result or a failure to the
            /// subscriber on the given executor.
            /// </summary>
            public void Subscribe(IDataSubscriber dataSubscriber, Java.Util.Concurrent.IExecutor executor) { }
        }
    }

    public class ImagePipelineConfig : Java.Lang.Object
    {
        public static Builder NewBuilder(Context context) => new Builder();

        public class Builder : Java.Lang.Object
        {
            public Builder SetProgressiveJpegConfig(Java.Lang.Object progressiveJpegConfig) => this;
            public Builder SetDownsampleEnabled(bool downsampleEnabled) => this;
            public ImagePipelineConfig Build() => new ImagePipelineConfig();
        }
    }
}

namespace Com.Facebook.Drawee.Interfaces
{
    public interface IDraweeController : IJavaObject
    {
    }

    public interface IDraweeHierarchy : IJavaObject
    {
    }
}

namespace Com.Facebook.Drawee.Controller
{
    public class BaseControllerListener : Java.Lang.Object
    {
        public virtual void OnFailure(string id, Java.Lang.Throwable throwable) { }
        public virtual void OnFinalImageSet(string id, Java.Lang.Object imageInfo, IAnimatable animatable) { }
        public virtual void OnIntermediateImageFailed(string id, Java.Lang.Throwable throwable) { }
        public virtual void OnIntermediateImageSet(string id, Java.Lang.Object imageInfo) { }
        public virtual void OnRelease(string id) { }
    }
}

namespace Com.Facebook.Drawee.Backends.Pipeline
{
    public class Fresco : Java.Lang.Object
    {
        public static ImagePipeline ImagePipeline { get; } = new ImagePipeline();

        /// <summary>
        /// Initialize does nothing in this stub, whereas Fresco sets up its image pipeline from the
        /// given config here.
        /// </summary>
        public static void Initialize(Context context, ImagePipelineConfig imagePipelineConfig) { }
        public static PipelineDraweeControllerBuilder NewDraweeControllerBuilder() => new PipelineDraweeControllerBuilder();
    }

    public class PipelineDraweeControllerBuilder : Java.Lang.Object
    {
        public PipelineDraweeControllerBuilder SetImageRequest(Java.Lang.Object imageRequest) => this;
        public PipelineDraweeControllerBuilder SetOldController(IDraweeController oldController) => this;
        public PipelineDraweeControllerBuilder SetControllerListener(Com.Facebook.Drawee.Controller.BaseControllerListener controllerListener) => this;
        /// <summary>
        /// Build gives null in this stub, while Fresco builds a pipeline controller from the
        /// request and listener; a view given this controller shows nothing and the listener gets
        /// no callbacks.
        /// </summary>
        public IDraweeController Build() => null;
    }
}

namespace Com.Facebook.Drawee.Drawable
{
    public class ScalingUtils : Java.Lang.Object
    {
        public abstract class ScaleType : Java.Lang.Object
        {
            public static ScaleType CenterCrop { get; } = new Plain();

            private sealed class Plain : ScaleType
            {
            }
        }
    }
}

namespace Com.Facebook.Drawee.Generic
{
    public class GenericDraweeHierarchy : Java.Lang.Object, IDraweeHierarchy
    {
    }

    public class GenericDraweeHierarchyBuilder : Java.Lang.Object
    {
        public GenericDraweeHierarchyBuilder(Resources resources) { }
        public GenericDraweeHierarchyBuilder SetPlaceholderImage(int placeholderImageId) => this;
        public GenericDraweeHierarchyBuilder SetActualImageScaleType(Com.Facebook.Drawee.Drawable.ScalingUtils.ScaleType actualImageScaleType) => this;
        public GenericDraweeHierarchyBuilder SetPlaceholderImageScaleType(Com.Facebook.Drawee.Drawable.ScalingUtils.ScaleType placeholderImageScaleType) => this;
        public GenericDraweeHierarchy Build() => new GenericDraweeHierarchy();
    }
}

namespace Com.Facebook.Drawee.View
{
    public class DraweeView : global::Android.Widget.ImageView
    {
        public DraweeView(Context context) : base(context) { }
        public DraweeView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DraweeView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        /// <summary>
        /// defStyleRes is dropped here and only defStyleAttr reaches ImageView, unlike Fresco's
        /// DraweeView, which passes both on.
        /// </summary>
        public DraweeView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
        public DraweeView(Context context, GenericDraweeHierarchy hierarchy) : base(context) { Hierarchy = hierarchy; }
        protected DraweeView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Setting Controller only stores it in this stub; Fresco attaches the controller and shows
        /// its image.
        /// </summary>
        public IDraweeController Controller { get; set; }
        /// <summary>
        /// AspectRatio is only stored and never used when measuring, unlike Fresco, which sizes the
        /// view by it.
        /// </summary>
        public float AspectRatio { get; set; }
        public GenericDraweeHierarchy Hierarchy { get; set; }
    }

    public class SimpleDraweeView : DraweeView
    {
        public SimpleDraweeView(Context context) : base(context) { }
        public SimpleDraweeView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SimpleDraweeView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public SimpleDraweeView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        public SimpleDraweeView(Context context, GenericDraweeHierarchy hierarchy) : base(context, hierarchy) { }
        protected SimpleDraweeView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
