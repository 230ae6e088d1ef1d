using System;
using System.IO;
using System.Media;
using System.Threading;

namespace DataViewer.AlarmFunctions
{
    /// <summary>
    /// Sounds the alarm on its own thread every two seconds while soundOn() is true: the sound file
    /// of the settings (a .wav), or the system's exclamation sound when there is none.
    /// </summary>
    public class AlarmSoundPlayer
    {
        private Func<bool> soundOn;
        private Func<string> soundFile;

        public AlarmSoundPlayer(Func<bool> soundOn, Func<string> soundFile)
        {
            this.soundOn = soundOn;
            this.soundFile = soundFile;
        }

        public void Run()
        {
            while (true)
            {
                try
                {
                    if (soundOn())
                    {
                        string file = soundFile();
                        if (!string.IsNullOrEmpty(file) && File.Exists(file))
                        {
                            using (SoundPlayer player = new SoundPlayer(file)) player.PlaySync();
                        }
                        else SystemSounds.Exclamation.Play();
                    }
                }
                catch (ThreadAbortException) { return; }
                catch { }
                Thread.Sleep(2000);
            }
        }
    }
}
