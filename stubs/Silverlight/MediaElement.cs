// Stand-in for Silverlight's MediaElement, which is a renderer: it opens PCM WAV files, takes their
// length from the RIFF header and runs a clock for the position. Nothing is played out loud.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace System.Windows.Controls
{
    public enum MediaElementState { Closed, Opening, Playing, Paused, Stopped }

    public class MediaElement : FrameworkElement
    {
        private Uri source;
        private TimeSpan position;
        private DateTime positionSince;

        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        /// <summary>
        /// Never raised in this stub; Silverlight raises it as the media buffers.
        /// </summary>
        public event RoutedEventHandler BufferingProgressChanged;

        public bool AutoPlay { get; set; } = true;

        public double Volume { get; set; } = 0.5;

        public Duration NaturalDuration { get; private set; }

        public MediaElementState CurrentState { get; private set; }

        /// <summary>
        /// Setting the address opens the media once the setting call has returned.
        /// </summary>
        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                NaturalDuration = new Duration();
                position = TimeSpan.Zero;
                CurrentState = MediaElementState.Opening;
                Deployment.Current.Dispatcher.BeginInvoke(Open);
            }
        }

        public TimeSpan Position
        {
            get
            {
                TimeSpan at = CurrentState == MediaElementState.Playing ? position + (DateTime.UtcNow - positionSince) : position;
                // Past the end, the position stops at the length and CurrentState stays Playing;
                // Silverlight raises MediaEnded at that point.
                return NaturalDuration.HasTimeSpan && at > NaturalDuration.TimeSpan ? NaturalDuration.TimeSpan : at;
            }
            set
            {
                position = value;
                positionSince = DateTime.UtcNow;
            }
        }

        public void Play()
        {
            Position = Position;
            CurrentState = MediaElementState.Playing;
        }

        public void Pause()
        {
            Position = Position;
            CurrentState = MediaElementState.Paused;
        }

        public void Stop()
        {
            Position = TimeSpan.Zero;
            CurrentState = MediaElementState.Stopped;
        }

        private void Open()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    NaturalDuration = new Duration(WavLength(client.DownloadData(source)));
                }
            }
            catch (Exception e)
            {
                CurrentState = MediaElementState.Closed;
                MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs(e));
                return;
            }
            CurrentState = MediaElementState.Stopped;
            MediaOpened?.Invoke(this, new RoutedEventArgs());
            if (AutoPlay) Play();
        }

        /// <summary>
        /// The length of the "data" chunk at the byte rate of the "fmt " chunk.
        /// </summary>
        private static TimeSpan WavLength(byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException("Not a WAV file");
            int byteRate = 0;
            for (int at = 12; at + 8 <= wav.Length; at += 8 + Math.Max(0, BitConverter.ToInt32(wav, at + 4)))
            {
                string chunk = Encoding.ASCII.GetString(wav, at, 4);
                if (chunk == "fmt " && at + 20 <= wav.Length) byteRate = BitConverter.ToInt32(wav, at + 16);
                if (chunk == "data" && byteRate > 0) return TimeSpan.FromSeconds((double)BitConverter.ToInt32(wav, at + 4) / byteRate);
            }
            throw new InvalidDataException("Not a WAV file");
        }
    }
}
