// Stand-in for XNA on the phone: the game timer, the framework dispatcher and the media player that
// plays the phone's own music. No music of the phone's plays on these machines, so the game has
// control and there is nothing to pause or resume.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTimerEventArgs : EventArgs
    {
    }

    public class GameTimer
    {
        public TimeSpan UpdateInterval { get; set; }

        public event EventHandler<GameTimerEventArgs> Update;

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    public static class FrameworkDispatcher
    {
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        public static bool GameHasControl
        {
            get
            {
                return true;
            }
        }

        public static void Pause()
        {
        }

        public static void Resume()
        {
        }
    }
}
