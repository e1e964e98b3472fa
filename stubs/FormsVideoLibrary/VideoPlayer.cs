// Stand-in for FormsVideoLibrary's VideoPlayer: a view that keeps its Source and whether it is playing or paused
// (nothing is drawn or decoded).
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null,
                propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).OnSourceChanged());

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), false);

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        // When true, a new non-empty Source starts playing at once.
        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        // True from Play (or AutoPlay) until Pause or a new Source.
        public bool IsPlaying { get; private set; }

        // Plays the current Source; with nothing to play, stays paused.
        public void Play()
        {
            IsPlaying = HasSomethingToPlay();
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        void OnSourceChanged()
        {
            IsPlaying = AutoPlay && HasSomethingToPlay();
        }

        bool HasSomethingToPlay()
        {
            return Source != null && !Source.IsEmpty;
        }
    }
}
