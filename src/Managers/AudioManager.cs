using System.Collections.Generic;
using CatCafe.Audio;
using CatCafe.Enums;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Plays the game's sounds through AudioChannels: one channel for the music and a small ring
    /// of channels for sound effects, so overlapping effects do not cut each other off. Each
    /// AudioEvent plays the clip of the same name under Resources/Audio/SFX. The music and effect
    /// volumes set in the settings are kept in PlayerPrefs; while a menu is up the music is
    /// turned down.
    /// </summary>
    public class AudioManager
    {
        private const string MUSIC_VOLUME_KEY = "MusicVolume";
        private const string SFX_VOLUME_KEY = "SFXVolume";
        private const string SFX_RESOURCE_PATH = "Audio/SFX/";
        private const string MUSIC_RESOURCE_PATH = "Audio/Music";
        private const int SFX_CHANNEL_COUNT = 8;
        /// <summary>
        /// Share of the music volume kept while a menu is open.
        /// </summary>
        private const float MENU_OPEN_MUSIC_MULTIPLIER = 0.5f;

        private AudioChannel.Factory _channelFactory;
        private AudioChannel _musicChannel;
        private readonly List<AudioChannel> _sfxChannels = new List<AudioChannel>();
        private int _nextSfxChannel;
        private readonly Dictionary<AudioEvent, AudioClip> _clips = new Dictionary<AudioEvent, AudioClip>();
        private float _volumeMultiplier = 1f;

        public float MusicVolume { get; private set; }
        public float SFXVolume { get; private set; }

        [Inject]
        private void Initialise(AudioChannel.Factory channelFactory)
        {
            _channelFactory = channelFactory;
            MusicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1f);
            SFXVolume = PlayerPrefs.GetFloat(SFX_VOLUME_KEY, 1f);

            _musicChannel = _channelFactory.Create();
            UpdateMusicVolume();
            AudioClip music = Resources.Load<AudioClip>(MUSIC_RESOURCE_PATH);
            if (music != null)
            {
                _musicChannel.PlayOneShot(music);
            }
        }

        public void PlaySFX(AudioEvent audioEvent)
        {
            if (audioEvent == AudioEvent.NONE)
            {
                return;
            }

            AudioClip clip;
            if (!_clips.TryGetValue(audioEvent, out clip))
            {
                clip = Resources.Load<AudioClip>(SFX_RESOURCE_PATH + audioEvent);
                _clips[audioEvent] = clip;
            }
            if (clip == null)
            {
                return;
            }

            // The ring fills up to its size, then the oldest channel is reused.
            if (_sfxChannels.Count < SFX_CHANNEL_COUNT)
            {
                _sfxChannels.Add(_channelFactory.Create());
            }
            AudioChannel channel = _sfxChannels[_nextSfxChannel % _sfxChannels.Count];
            _nextSfxChannel = (_nextSfxChannel + 1) % SFX_CHANNEL_COUNT;

            channel.Volume = SFXVolume;
            channel.PlayOneShot(clip);
        }

        public void ChangeMusicVolume(float volume)
        {
            MusicVolume = volume;
            PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, volume);
            PlayerPrefs.Save();
            UpdateMusicVolume();
        }

        public void ChangeSFXVolume(float volume)
        {
            SFXVolume = volume;
            PlayerPrefs.SetFloat(SFX_VOLUME_KEY, volume);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// menuOpen turns the music down while a menu or panel is up; false brings it back.
        /// </summary>
        public void ChangeVolumeMutliplier(bool menuOpen)
        {
            _volumeMultiplier = menuOpen ? MENU_OPEN_MUSIC_MULTIPLIER : 1f;
            UpdateMusicVolume();
        }

        private void UpdateMusicVolume()
        {
            _musicChannel.Volume = MusicVolume * _volumeMultiplier;
        }
    }
}
