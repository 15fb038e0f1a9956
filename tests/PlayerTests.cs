/*
 * Drives the media player application through the Plugin host: the page script's part goes through
 * Call, the user's through Click and Slide, and time through Frame. xUnit builds a new PlayerTests
 * for each test, so each test gets a fresh Plugin for App and its own temporary WAV file, which
 * the constructor writes and Dispose deletes. Controls are found by name in the root visual's name
 * scope and checked after each step.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SilverlightMediaPlayer;
using SilverlightPlugin;
using Xunit;

namespace Tests
{
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// The Plugin constructor empties the static dispatcher queue, Rendering handlers and
        /// scriptable objects, so a handler left by an earlier test, like the throwing one below,
        /// cannot reach this one.
        /// </summary>
        private readonly Plugin plugin = new Plugin(typeof(App));
        private readonly string file = Path.GetTempFileName();

        public PlayerTests()
        {
            // 65 s of 8-bit mono PCM at 100 bytes a second.
            byte[] data = new byte[6500];
            using (BinaryWriter wav = new BinaryWriter(File.Create(file)))
            {
                // The RIFF size of 6536 is 4 for WAVE, 24 for the fmt chunk, and 8 plus 6500 for
                // the data chunk.
                wav.Write("RIFF".ToCharArray()); wav.Write(36 + data.Length); wav.Write("WAVEfmt ".ToCharArray());
                // A 16-byte fmt chunk: PCM, one channel, 100 samples and 100 bytes a second,
                // 1-byte blocks, 8 bits. WavLength reads the byte rate of 100 at offset 28.
                wav.Write(16); wav.Write((short)1); wav.Write((short)1); wav.Write(100); wav.Write(100); wav.Write((short)1); wav.Write((short)8);
                // The data chunk starts at offset 36, so WavLength gives 6500 / 100 = 65 s.
                wav.Write("data".ToCharArray()); wav.Write(data.Length); wav.Write(data);
            }
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        private T Named<T>(string name)
        {
            return (T)((MediaPlayer)plugin.Application.RootVisual).FindName(name);
        }

        private MediaElement Media { get { return Named<MediaElement>("media"); } }

        private void Play()
        {
            // AbsoluteUri escapes any spaces in the path, so the address stays one word, and Call
            // gives the last parameter the rest of the line, which keeps the space in my clip.wav.
            plugin.Call("MediaPlayer.SilverlightFunctionPlay " + new Uri(file).AbsoluteUri + " my clip.wav");
            // MediaElement opens a new Source only from the dispatcher queue, so this frame runs
            // the open, which reads the length and, with AutoPlay, starts playing.
            plugin.Frame();
        }

        private void AssertAbleToPlay(bool able)
        {
            Assert.Equal(able ? Visibility.Visible : Visibility.Collapsed, Named<Grid>("timelineGrid").Visibility);
            Assert.Equal(able, Named<ToggleButton>("playBtn").IsEnabled);
            Assert.Equal(able, Named<Button>("stopBtn").IsEnabled);
        }

        [Fact]
        public void StartShowsThePlayerWithItsControlsOff()
        {
            Assert.IsType<MediaPlayer>(plugin.Application.RootVisual);
            AssertAbleToPlay(false);
            // Any exception from a handler during the first frame is then thrown out of Run's
            // catch and fails the test.
            plugin.Application.UnhandledException += (sender, e) => throw e.ExceptionObject;
            plugin.Frame();
        }

        [Fact]
        public void PageScriptPlaysAFile()
        {
            Play();
            Assert.Equal("Playing my clip.wav", Named<Label>("fileInfo").Content);
            Assert.Equal("01:05", Named<TextBlock>("totalTimeBlock").Text);
            AssertAbleToPlay(true);
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);
            // Call rethrows the inner exception of the TargetInvocationException, so the test sees
            // the UriFormatException itself.
            Assert.Throws<UriFormatException>(() => plugin.Call("MediaPlayer.SilverlightFunctionPlay clip.wav clip.wav"));
        }

        [Fact]
        public void PlayButtonPausesAndResumes()
        {
            Play();
            plugin.Click("playBtn");
            Assert.Equal(MediaElementState.Paused, Media.CurrentState);
            Assert.Equal("Resume", Named<ToggleButton>("playBtn").Content);
            plugin.Click("playBtn");
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);
            Assert.Equal("Pause", Named<ToggleButton>("playBtn").Content);
        }

        [Fact]
        public void StopRewindsAndResetsThePlayButton()
        {
            Play();
            plugin.Click("playBtn");
            plugin.Click("stopBtn");
            Assert.Equal(TimeSpan.Zero, Media.Position);
            Assert.False(Named<ToggleButton>("playBtn").IsChecked);
            Assert.Equal("Play", Named<ToggleButton>("playBtn").Content);
            plugin.Click("playBtn");
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);
        }

        [Fact]
        public void TimelineFollowsThePositionAndSeeksToWholeSeconds()
        {
            Play();
            plugin.Click("playBtn");
            // MediaElement's clock runs only while Playing, so after the pause Position stays
            // exactly 13.5 s, and the next frame's Rendering is what the slider and time text are
            // expected to follow.
            Media.Position = TimeSpan.FromSeconds(13.5);
            plugin.Frame();
            Assert.Equal(13.5 / 65, Named<Slider>("videoSlider").Value, 9);
            Assert.Equal("00:13", Named<TextBlock>("currentTimeBlock").Text);
            Assert.Equal(TimeSpan.FromSeconds(13.5), Media.Position);
            plugin.Slide("videoSlider", 0.5);
            // 0.5 of 65 s is 32.5 s, expected as 32 s, so the seek drops the fraction.
            Assert.Equal(TimeSpan.FromSeconds(32), Media.Position);
        }

        [Fact]
        public void FullScreenStretchesTheMediaAndBack()
        {
            Play();
            plugin.Click("btnFull");
            Assert.True(plugin.Application.Host.Content.IsFullScreen);
            Assert.Equal(GridUnitType.Star, Named<RowDefinition>("mediaRow").Height.GridUnitType);
            Assert.Equal(GridUnitType.Star, Named<ColumnDefinition>("mediaCol").Width.GridUnitType);
            Assert.True(double.IsNaN(Media.Height));
            plugin.Click("btnFull");
            Assert.Equal(GridUnitType.Auto, Named<RowDefinition>("mediaRow").Height.GridUnitType);
            Assert.Equal(GridUnitType.Auto, Named<ColumnDefinition>("mediaCol").Width.GridUnitType);
            Assert.Equal(300, Media.Height);
        }

        [Fact]
        public void MediaThatFailsShowsItsAddressAndTurnsTheControlsOff()
        {
            Play();
            // Nine bytes of text are shorter than a RIFF header, so the second open fails and
            // raises MediaFailed.
            File.WriteAllText(file, "not a wav");
            Play();
            Assert.Equal(new Uri(file), Named<Label>("fileInfo").Content);
            AssertAbleToPlay(false);
        }

        [Fact]
        public void VolumeSliderSetsTheVolume()
        {
            plugin.Slide("volumnSlider", 0.25);
            Assert.Equal(0.25, Media.Volume);
        }

        [Fact]
        public void UnhandledErrorIsReportedToThePage()
        {
            // HtmlWindow.Eval writes page script to standard error, so capturing it shows what the
            // page would run.
            StringWriter page = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(page);
            CompositionTarget.Rendering += (sender, e) => { throw new InvalidOperationException("\"broken\""); };
            plugin.Frame();
            Console.SetError(error);
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application 'broken'", page.ToString());
            // Running stays true only if an UnhandledException handler set Handled; otherwise Run
            // calls Stop.
            Assert.True(plugin.Running);
        }
    }
}
