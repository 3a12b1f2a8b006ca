/*
 * Event data for a video result, with an optional tag and a flag saying whether to grant the
 * reward. The constructor without a tag sets Tag to "" rather than null, and ShouldGiveReward
 * defaults to false in both constructors.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Events
{
    public class VideoEventArgs : EventArgs
    {
        public VideoResult Result { get; private set; }
        public bool ShouldGiveReward { get; private set; }
        public string Tag { get; private set; }

        public VideoEventArgs(VideoResult result, bool shouldGiveReward = false)
        {
            Result = result;
            Tag = "";
            ShouldGiveReward = shouldGiveReward;
        }
        
        public VideoEventArgs(VideoResult result, string tag, bool shouldGiveReward = false)
        {
            Result = result;
            Tag = tag;
            ShouldGiveReward = shouldGiveReward;
        }
    }
}
