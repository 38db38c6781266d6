/*
 * Pools AudioSources for one sound type so that overlapping plays of it can sound at once. Start
 * builds the pool from the shared prefab, dealing the clips round-robin, and Play starts a random
 * idle player at the given position while fewer than numOfPlayers are busy.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Brinetor
{
  public class SoundEffect : MonoBehaviour
  {
    public Sound.SoundType soundType;
    public AudioClip[] clips;
    public int numOfPlayers = 8;
    public List<AudioSource> players = new List<AudioSource>();
    /// <summary>
    /// Scratch list of idle player indexes, rebuilt and cleared on each Play.
    /// </summary>
    private List<int> ready = new List<int>();

    public void Start()
    {
      int index1 = 0;
      // The pool size is the larger of numOfPlayers and the clip count, so every clip gets a
      // player; 3 clips and 8 players give sources cycling through clips 0, 1, 2, 0, 1, 2, 0, 1.
      int num = this.numOfPlayers <= this.clips.Length ? this.clips.Length : this.numOfPlayers;
      for (int index2 = 0; index2 < num; ++index2)
      {
        GameObject effectPrefab = Object.Instantiate<GameObject>(Sound.instance.soundEffectPrefab, this.transform);
        AudioSource component = effectPrefab.GetComponent<AudioSource>();
        component.clip = this.clips[index1];
        effectPrefab.name = this.soundType.ToString() + index2.ToString();
        this.players.Add(component);
        ++index1;
        if (index1 >= this.clips.Length)
          index1 = 0;
      }
    }

    public void Play(Vector3 pos)
    {
      int count = 0;
      for (int index = 0; index < this.players.Count; ++index)
      {
        if (!this.players[index].isPlaying)
          this.ready.Add(index);
        else
          ++count;
      }
      // When every player is busy, or the busy count has reached numOfPlayers, the request is
      // dropped rather than cutting off a sound.
      if (count < this.numOfPlayers && this.ready.Count > 0)
      {
        int index = this.ready[Random.Range(0, this.ready.Count)];
        this.players[index].transform.position = pos;
        this.players[index].Play();
      }
      this.ready.Clear();
    }
  }
}
