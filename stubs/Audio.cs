// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Audio). Nothing is heard: sounds
// and music open their file (a missing file throws FileNotFoundException), and a player reports
// Play from Play() until Stop() or Dispose().
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
    public enum BgmStatus { Stop, Play }
    public enum SoundStatus { Stop, Play }

    public class Bgm
    {
        public Bgm(string path)
        {
            File.OpenRead(path).Dispose();
        }

        public BgmPlayer CreatePlayer()
        {
            return new BgmPlayer();
        }
    }

    public class BgmPlayer : IDisposable
    {
        public BgmStatus Status { get; private set; }

        public void Play() { Status = BgmStatus.Play; }
        public void Stop() { Status = BgmStatus.Stop; }
        public void Dispose() { Status = BgmStatus.Stop; }
    }

    public class Sound
    {
        public Sound(string path)
        {
            File.OpenRead(path).Dispose();
        }

        public SoundPlayer CreatePlayer()
        {
            return new SoundPlayer();
        }
    }

    public class SoundPlayer : IDisposable
    {
        public SoundStatus Status { get; private set; }

        public void Play() { Status = SoundStatus.Play; }
        public void Dispose() { Status = SoundStatus.Stop; }
    }
}
