// Stand-in for Plugin.Maui.Audio, which no registry here serves. There is no sound card: a
// player reads its whole stream and records the sound's file name in AudioManager.Played.
namespace Plugin.Maui.Audio
{
    public interface IAudioPlayer
    {
        void Play();
    }

    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        /// <summary>File names of the sounds played, oldest first.</summary>
        public static List<string> Played { get; } = new List<string>();

        public IAudioPlayer CreatePlayer(Stream audioStream) => new AudioPlayer(audioStream);

        class AudioPlayer : IAudioPlayer
        {
            readonly Stream stream;

            public AudioPlayer(Stream stream) => this.stream = stream;

            public void Play()
            {
                stream.CopyTo(Stream.Null);
                string name = stream is FileStream file ? Path.GetFileName(file.Name) : "(stream)";
                lock (Played) Played.Add(name);
            }
        }
    }
}
