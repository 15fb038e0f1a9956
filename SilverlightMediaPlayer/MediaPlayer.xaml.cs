using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Interop;

namespace SilverlightMediaPlayer
{
    public partial class MediaPlayer : UserControl
    {
        public string fileServiceUrl;
        public string fileListUrl;
        private bool isPlaying = false;
        private bool inRenderingEvent = false;
        private string fileDownloadUrl = null;
        private string fileUploadUrl = null;
        private string playingFileName = "";
        private System.IO.FileInfo playingLocalFile = null;

        public MediaPlayer()
        {
            InitializeComponent();

            // Page script reaches this instance under the name "MediaPlayer" to call
            // SilverlightFunctionPlay.
            HtmlPage.RegisterScriptableObject("MediaPlayer", this);

            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);
            
            playBtnContent = playBtn.Content;
            // Controls stay disabled and the timeline hidden until MediaOpened fires.
            ableToPlay(false);
            
        }
        /// <summary>
        /// Page will automatically update the slider each frame via a event.
        /// </summary>
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Set while the slider is moved in code, so videoSlider_ValueChanged ignores the
            // change instead of seeking back to a whole second on every frame.
            inRenderingEvent = true;
            TimeSpan duration = knownDuration();
            // A zero duration would divide by zero, so the slider and clock stay as they are until
            // a duration is known.
            if (duration.TotalSeconds > 0)
            {
                // The slider runs from 0 to 1 as a fraction of the duration, e.g. 30 s of a 120 s
                // clip gives 0.25.
                videoSlider.Value = media.Position.TotalSeconds / duration.TotalSeconds;
                currentTimeBlock.Text = formatTime(media.Position);
            }
            inRenderingEvent = false;
        }
        /// <summary>
        /// An unknown duration, before media opens or for a live stream, counts as zero.
        /// </summary>
        private TimeSpan knownDuration()
        {
            return media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan : TimeSpan.Zero;
        }
        private static string formatTime(TimeSpan ts)
        {
            // Hours are folded into the minutes, so 1 h 5 min 7 s shows as "65:07".
            return string.Format("{0:00}:{1:00}", ts.Hours*60+ts.Minutes, ts.Seconds);
        }
        /// <summary>
        /// Because when media player switch fullsize/normalsize, silverlight will not change media tag size,
        /// user need to listen to FullScreenChanged event and change size manually.
        /// </summary>
        void Content_FullScreenChanged(object sender, EventArgs e)
        {
            resetMediaSize();
        }
        /// <summary>
        /// A property reader to get parameter value.
        /// </summary>
        private string GetParam(string p)
        {
            if (Application.Current.Resources[p] != null)
                return Application.Current.Resources[p].ToString();
            else
                return string.Empty;
        }
        private void StopMedia(object sender, RoutedEventArgs e)
        {
            media.Stop();
            isPlaying = false;
            // Unchecking means the next click checks the button, and PlayMedia then starts
            // playback.
            playBtn.IsChecked = false;
            playBtn.Content = playBtnContent;
        }
        private void PauseMedia(object sender, RoutedEventArgs e)
        {
            media.Pause();
        }
        private void PlayMedia(object sender, RoutedEventArgs e)
        {
            // The button has already toggled when Click fires, so isPlaying is set to the state
            // before the click and _PlayMedia flips it.
            isPlaying = !playBtn.IsChecked.Value;
            _PlayMedia();
        }
        private void _PlayMedia()
        {
            stopBtn.IsEnabled = true;
            if (!isPlaying)
            {
                media.Play();
                isPlaying = true;
                playBtn.Content = "Pause";
            }
            else
            {
                media.Pause();
                isPlaying = false;
                playBtn.Content = "Resume";
            }
        }

        private void videoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (inRenderingEvent) return;
            videoSeek(videoSlider.Value);
        }
        private void volumnSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            media.Volume = volumnSlider.Value;
        }
        /// <summary>
        /// video slider value changed, do some operation of the media.
        /// </summary>
        void videoSeek(double p)
        {
            if (inRenderingEvent) return;
            TimeSpan duration = knownDuration();
            // The position is cut to whole seconds, e.g. 0.255 of 120 s gives 30.6 and seeks to 30
            // s.
            int seconds = (int)(duration.TotalSeconds * p);
            media.Position = new TimeSpan(0, 0, seconds);
        }
        private void btnFull_Click(object sender, RoutedEventArgs e)
        {
            Content content = Application.Current.Host.Content;
            if (content.IsFullScreen)
            {
                // Leaving full screen restores a fixed 300 height. Entering it clears the height
                // so the media fills the star-sized row.
                media.Height = 300;
            }
            else
            {
                media.Height = Double.NaN;
            }
            // This raises FullScreenChanged, which resizes the grid row and column.
            content.IsFullScreen = !content.IsFullScreen;
        }


        private object playBtnContent;
        private void _playFile(bool autoPlay) {
            media.AutoPlay = autoPlay;
            isPlaying = autoPlay;
            // Setting IsChecked in code does not raise Click, so PlayMedia is not called here.
            playBtn.IsChecked = isPlaying;
            playBtn.Content = isPlaying ? "Pause" : playBtnContent;
            stopBtn.IsEnabled = true;
        }

        /// <summary>
        /// JavaScript call silverlight to play a file
        /// </summary>
        [ScriptableMember]
        public void SilverlightFunctionPlay(string url, string name)
        {
            // Uri needs an absolute address; a relative or malformed url throws back to the
            // calling script.
            media.Source = new Uri(url);
            playingFileName = name;
            _playFile(true);
        }

        /// <summary>
        /// This function resizes the media container: it fills the screen in full-screen mode
        /// and fits the movie size otherwise.
        /// </summary>
        void resetMediaSize()
        {
            if (Application.Current.Host.Content.IsFullScreen)
            {
                //FullScreen Size
                mediaRow.Height = new GridLength(1, GridUnitType.Star);
                mediaCol.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                //normal size
                mediaRow.Height = new GridLength(1, GridUnitType.Auto);
                mediaCol.Width = new GridLength(1, GridUnitType.Auto);
            }
        }

        /// <summary>
        /// When media is opened, this event will show the file name and total time and enable the media controls.
        /// </summary>
        void media_MediaOpened(object sender, RoutedEventArgs e)
        {
            resetMediaSize();
            fileInfo.Content = "Playing "+playingFileName;
            totalTimeBlock.Text = formatTime(knownDuration());
            media.BufferingProgressChanged += new RoutedEventHandler(media_BufferingProgressChanged); 
            ableToPlay(true);
        }
        private void ableToPlay(bool b) {
            if (b) {
                timelineGrid.Visibility = System.Windows.Visibility.Visible;
                playBtn.IsEnabled = true;
            } else {
                timelineGrid.Visibility = System.Windows.Visibility.Collapsed;
                playBtn.IsEnabled = false;
                stopBtn.IsEnabled = false;
            }
        }

        void media_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// If the media can't be decoded, show the file link and disable the media controls.
        /// </summary>
        void media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Shows the address that failed so the user can still reach the file.
            fileInfo.Content = media.Source;
            ableToPlay(false);
        }

    }
}
