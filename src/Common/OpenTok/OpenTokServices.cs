/*
 * Holds the shared video-session service and the Xamarin.Forms views it draws into. CrossOpenTok
 * keeps one lazily built IOpenTokService, which must be registered through Init before Current is
 * read. StreamId flows from bindings into a subscriber view, while IsVideoViewRunning flows out
 * from the view to its bound source.
 */
using Xamarin.Forms;
using System;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using System.Threading;

namespace GaldeRix.Common.OpenTok
{
    public static class CrossOpenTok
    {
        static bool _isInitialized;
        static Lazy<IOpenTokService> _implementation;

        /// <summary>
        /// Only the first call takes effect. The creator runs on the first access of Current, and
        /// PublicationOnly lets racing threads each run it while one result is kept.
        /// </summary>
        public static void Init(Func<IOpenTokService> creator)
        {
            if (_isInitialized)
                return;

            _isInitialized = true;
            _implementation = new Lazy<IOpenTokService>(creator, LazyThreadSafetyMode.PublicationOnly);
        }

        public static IOpenTokService Current
        {
            get
            {
                // Throws when Init was never called or when the creator returned null.
                var ret = _implementation?.Value;
                if (ret == null)
                {
                    throw new InvalidOperationException("You must call PlatformOpenTokService.Init() in platform specific code before using it.");
                }
                return ret;
            }
        }
    }

    /// <summary>
    /// Adds nothing to OpenTokView; the type alone marks a publisher view.
    /// </summary>
    public sealed class OpenTokPublisherView : OpenTokView
    {

    }

    public sealed class OpenTokSubscriberView : OpenTokView
    {
        public static readonly BindableProperty StreamIdProperty = BindableProperty.Create(
            nameof(StreamId),
            typeof(string),
            typeof(OpenTokSubscriberView),
            null,
            BindingMode.OneWay,
            null);


        public string StreamId
        {
            get { return GetValue(StreamIdProperty) as string; }
            set { SetValue(StreamIdProperty, value); }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class OpenTokView : View
    {
        /// <summary>
        /// Usa esta propiedad para indicar cuándo está en ejecución el video, para el ciclo de vida del video.
        /// </summary>
        public static BindableProperty IsVideoViewRunningProperty = BindableProperty.Create(
            nameof(IsVideoViewRunning),
            typeof(Boolean),
            typeof(OpenTokView),
            default(bool),
            BindingMode.OneWayToSource);

        /// <summary>
        /// Bound OneWayToSource, so values set on the view are pushed to the binding source rather
        /// than read from it.
        /// </summary>
        public bool IsVideoViewRunning
        {
            get { return (bool)GetValue(IsVideoViewRunningProperty); }
            set { SetValue(IsVideoViewRunningProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetIsVideoViewRunning(bool value)
        {
            IsVideoViewRunning = value;
        }
    }
}
