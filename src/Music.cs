/*
 * Plays random music tracks and starts a new one after a short pause once the current track ends.
 * The choice depends on the game view and on how many enemies are spawned. Play is called once
 * from Start and afterwards from FixedUpdate. A music or master volume at -30 stops new tracks
 * from starting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static Brinetor.Help;
using System;

namespace Brinetor
{
    public class Music : MonoBehaviour
    {
        public static Music instance;

        public AudioClip[] tracks;
        public AudioClip[] slowTracks;
        /// <summary>
        /// Measured in FixedUpdate calls, not seconds.
        /// </summary>
        public int delay = 20;
        /// <summary>
        /// In ground view, more spawned enemies than this sets isFast to false.
        /// </summary>
        public int enemyTilesForHavoc = 8;

        public AudioSource audioSource;
        /// <summary>
        /// Counts fixed steps of silence; it is only reset when a new track is started from
        /// FixedUpdate.
        /// </summary>
        int wait;

        void Start()
        {
            instance = this;
            Play();
        }

        public void Play()
        {
            // Play returns only when a volume equals -30, while FixedUpdate requires both volumes
            // above -30.
            if (Settings.instance.gameSettings.masterVolume == -30 || Settings.instance.gameSettings.musicVolume == -30)
            {
                return;
            }
            // isFast stays true in orbital view and in ground view with few enemies, and becomes
            // false in menu or none view or with many enemies.
            bool isFast = true;
            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                if (Ground.instance.enemySpawner.spawned.Count > enemyTilesForHavoc)
                {
                    isFast = false;
                }
            }
            if (GameManager.instance.gameView == GameManager.GameView.menu || GameManager.instance.gameView == GameManager.GameView.none)
            {
                isFast = false;
            }

            if (isFast)
            {
                // When isFast is true the clip comes from slowTracks; otherwise it comes from
                // tracks. Either array must be non-empty when chosen.
                audioSource.clip = slowTracks[(UnityEngine.Random.Range(0, slowTracks.Length))];
            }
            else
            {
                audioSource.clip = tracks[(UnityEngine.Random.Range(0, tracks.Length))];
            }
            audioSource.Play();
        }

        public void FixedUpdate()
        {
            if (audioSource.isPlaying == false && Settings.instance.gameSettings.masterVolume > -30 && Settings.instance.gameSettings.musicVolume > -30)
            {
                // While the cutscene panel is active the silence counter is frozen, so no track
                // starts during a cutscene.
                if (Cutscenes.instance.panel.activeSelf)
                {
                    return;
                }
                // With the default delay of 20, the next track starts on the 20th fixed step of
                // silence.
                wait++;
                if (wait < delay)
                {
                    return;
                }
                wait = 0;
                Play();
            }
        }

        public void Stop()
        {
            audioSource.Stop();
        }

        public void Pause()
        {
            audioSource.Pause();
        }

        public void Unpause()
        {
            audioSource.UnPause();
        }
    }

}
