// Stand-in for the maker's rewarded-video integration (RunawayIntegrations.Advertising, over the
// Fyber SDK): no ads here. A request reports a video available; showing one reports it started
// and then watched to the end.
namespace RunawayIntegrations.Advertising
{
    public interface RewardedVideoPlayer
    {
        void OnVideoAvailable();
        void OnVideoUnavailable();
        void OnVideoStart();
        void OnVideoFinish(string msg);
    }

    public class AdvertisingManager
    {
        readonly RewardedVideoPlayer _player;

        public AdvertisingManager(RewardedVideoPlayer player)
        {
            _player = player;
        }

        public void RequestVideo()
        {
            _player.OnVideoAvailable();
        }

        public void ShowVideo()
        {
            _player.OnVideoStart();
            _player.OnVideoFinish("CLOSE_FINISHED");
        }

        public void ShowIntegrationAnalysisResults()
        {
            UnityEngine.Debug.Log("[Advertising stand-in] integration analysis: stand-in, no ad networks");
        }
    }
}
