// Stand-in for Plugin.MediaManager's item, state and event types (not served here), as AudioManager reads them.
using System;

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        string FileName { get; }
    }
}

namespace MediaManager.Media
{
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(MediaManager.Library.IMediaItem mediaItem)
        {
            MediaItem = mediaItem;
        }

        public MediaManager.Library.IMediaItem MediaItem { get; }
    }
}

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Playing,
        Paused
    }
}
