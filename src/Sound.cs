/*
 * Central sound service, reached through a static instance set in Awake. Unit commands pick one
 * sound type for a whole group by checking the units in a fixed priority (zeppelin, balloon, raft
 * or barge, truck or tank) and otherwise fall back to a foot sound, then hand that type to
 * PlaySoundEffect. Effects are dropped while paused or when master or effect volume is exactly
 * -30, and positional effects also need their point on screen. A SoundType value indexes straight
 * into soundEffects. Interface sounds are separate indexed AudioSources, and one extra source
 * plays arbitrary clips at the active camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;


namespace Brinetor
{
  public class Sound : MonoBehaviour
  {
    /// <summary>
    /// Set in Awake, so it is null until this component wakes; if several wake, the last one wins.
    /// </summary>
    public static Sound instance;
    public AudioMixer mixer;
    /// <summary>
    /// Prefab that each SoundEffect clones for its pooled players; it must carry an AudioSource,
    /// and SoundEffect.Start reads it through instance.
    /// </summary>
    public GameObject soundEffectPrefab;
    /// <summary>
    /// Indexed by SoundType cast to int, so entry i must be the effect for enum value i.
    /// </summary>
    public SoundEffect[] soundEffects;
    /// <summary>
    /// Indexed by the int passed to PlayInterface or PlayInterfaceDontInterrupt; InterfaceType
    /// names slots in it.
    /// </summary>
    public AudioSource[] interfaceSounds;
    /// <summary>
    /// Shared source for PlayAudio; it holds one clip at a time and is moved to the camera on each
    /// play.
    /// </summary>
    public AudioSource audioClipSource;

    /// <summary>
    /// Named indexes into interfaceSounds for PlayInterface.
    /// </summary>
    public static class InterfaceType
    {
      /// <summary>
      /// A unit born in a house; index 8 is one that no other PlayInterface call uses.
      /// </summary>
      public const int newBorn = 8;
    }

    public void Awake() => Sound.instance = this;

    public void PlaySoundEffect(Sound.SoundType soundType, Vector3 vec)
    {
      // Skips the sound when paused, when the point is off the ground camera's screen, or when
      // master or effect volume is exactly -30.
      if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause || !Ground.instance.groundCam.OnScreen(vec) || Settings.instance.gameSettings.masterVolume == -30 || Settings.instance.gameSettings.soundEffectVolume == -30)
        return;
      this.soundEffects[(int) soundType].Play(vec);
    }

    /// <summary>
    /// Variant with no on-screen test that plays at the active camera position, for sounds not tied
    /// to a world point.
    /// </summary>
    public void PlaySoundEffect(Sound.SoundType soundType)
    {
      if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause || Settings.instance.gameSettings.masterVolume == -30 || Settings.instance.gameSettings.soundEffectVolume == -30)
        return;
      this.soundEffects[(int) soundType].Play(this.ActiveCamPosition());
    }

    /// <summary>
    /// Confirmation sound for an order given to the current selection. Each check runs only if
    /// nothing earlier matched, so a selection with both a truck and a balloon plays the balloon
    /// sound. Only when no vehicle matched can a selection made solely of females switch to the
    /// housekeeper confirmation.
    /// </summary>
    public void PlayUnitConfirmation()
    {
      // An empty selection plays nothing.
      if (Select.instance.selectedUnits.Count == 0)
        return;
      Sound.SoundType soundType1 = Sound.SoundType.soldierConfirm;
      foreach (Unit selectedUnit in Select.instance.selectedUnits)
      {
        if (selectedUnit.type == Unit.Type.zeppelin)
        {
          soundType1 = Sound.SoundType.zeppelinStarting;
          break;
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.baloon)
          {
            soundType1 = Sound.SoundType.baloonStarting;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.raft || selectedUnit.type == Unit.Type.barge)
          {
            soundType1 = Sound.SoundType.shipSound;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.truck || selectedUnit.type == Unit.Type.tank)
          {
            soundType1 = Sound.SoundType.truckStarting;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm && Select.instance.UnitsInSelectionAreOnlyFemale())
        soundType1 = Sound.SoundType.housekeeperConfirm;
      this.PlaySoundEffect(soundType1);
    }

    /// <summary>
    /// Same priority and fallback as the selection version, applied to a given list and using
    /// UnitsAreOnlyFemale on that list; an empty list plays nothing.
    /// </summary>
    public void PlayUnitConfirmation(List<Unit> ofUnits)
    {
      if (ofUnits.Count == 0)
        return;
      Sound.SoundType soundType1 = Sound.SoundType.soldierConfirm;
      foreach (Unit ofUnit in ofUnits)
      {
        if (ofUnit.type == Unit.Type.zeppelin)
        {
          soundType1 = Sound.SoundType.zeppelinStarting;
          break;
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit ofUnit in ofUnits)
        {
          if (ofUnit.type == Unit.Type.baloon)
          {
            soundType1 = Sound.SoundType.baloonStarting;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit ofUnit in ofUnits)
        {
          if (ofUnit.type == Unit.Type.raft || ofUnit.type == Unit.Type.barge)
          {
            soundType1 = Sound.SoundType.shipSound;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm)
      {
        foreach (Unit ofUnit in ofUnits)
        {
          if (ofUnit.type == Unit.Type.truck || ofUnit.type == Unit.Type.tank)
          {
            soundType1 = Sound.SoundType.truckStarting;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.soldierConfirm && Select.instance.UnitsAreOnlyFemale(ofUnits))
        soundType1 = Sound.SoundType.housekeeperConfirm;
      this.PlaySoundEffect(soundType1);
    }

    /// <summary>
    /// Movement counterpart of the confirmation choice: the same vehicle priority, but marching as
    /// the fallback and no female variant.
    /// </summary>
    public void PlayUnitMovement()
    {
      if (Select.instance.selectedUnits.Count == 0)
        return;
      Sound.SoundType soundType1 = Sound.SoundType.marching;
      foreach (Unit selectedUnit in Select.instance.selectedUnits)
      {
        if (selectedUnit.type == Unit.Type.zeppelin)
        {
          soundType1 = Sound.SoundType.zeppelinStarting;
          break;
        }
      }
      if (soundType1 == Sound.SoundType.marching)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.baloon)
          {
            soundType1 = Sound.SoundType.baloonStarting;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.marching)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.raft || selectedUnit.type == Unit.Type.barge)
          {
            soundType1 = Sound.SoundType.shipSound;
            break;
          }
        }
      }
      if (soundType1 == Sound.SoundType.marching)
      {
        foreach (Unit selectedUnit in Select.instance.selectedUnits)
        {
          if (selectedUnit.type == Unit.Type.truck || selectedUnit.type == Unit.Type.tank)
          {
            soundType1 = Sound.SoundType.truckStarting;
            break;
          }
        }
      }
      this.PlaySoundEffect(soundType1);
    }

    /// <summary>
    /// No sound for an empty selection; any unit that is not female switches the sound to the
    /// peasant one.
    /// </summary>
    public void PlayUnitSelection()
    {
      if (Select.instance.selectedUnits.Count == 0)
        return;
      if (Select.instance.UnitsInSelectionAreOnlyFemale())
        this.PlaySoundEffect(Sound.SoundType.selectHousekeeper);
      else
        this.PlaySoundEffect(Sound.SoundType.selectPeasant);
    }

    /// <summary>
    /// Unlike effects, interface sounds also play while paused and have no screen test; calling
    /// Play on a source that is already sounding restarts it.
    /// </summary>
    public void PlayInterface(int index)
    {
      if (Settings.instance.gameSettings.masterVolume == -30 || Settings.instance.gameSettings.soundEffectVolume == -30)
        return;
      this.interfaceSounds[index].Play();
    }

    /// <summary>
    /// Leaves a sound already playing at this index alone instead of restarting it.
    /// </summary>
    public void PlayInterfaceDontInterrupt(int index)
    {
      if (Settings.instance.gameSettings.masterVolume == -30 || Settings.instance.gameSettings.soundEffectVolume == -30 || this.interfaceSounds[index].isPlaying)
        return;
      this.interfaceSounds[index].Play();
    }

    /// <summary>
    /// Position for non-positional effects and clips; any view other than orbital or ground falls
    /// back to the world origin.
    /// </summary>
    public Vector3 ActiveCamPosition()
    {
      switch (GameManager.instance.gameView)
      {
        case GameManager.GameView.orbital:
          return GameManager.instance.orbitalCamera.orbitCamera.transform.position;
        case GameManager.GameView.ground:
          return GameManager.instance.groundCamera.cam.transform.position;
        default:
          return Vector3.zero;
      }
    }

    /// <summary>
    /// Swaps the clip on the shared source and starts it, so a new call replaces whatever it was
    /// playing.
    /// </summary>
    public void PlayAudio(AudioClip audio)
    {
      this.audioClipSource.clip = audio;
      this.audioClipSource.transform.position = this.ActiveCamPosition();
      this.audioClipSource.Play();
    }

    public void StopAudio() => this.audioClipSource.Stop();

    /// <summary>
    /// Values index soundEffects, so adding or reordering members must be mirrored in that array.
    /// </summary>
    public enum SoundType
    {
      shootBow,
      clubHit,
      screech,
      spit,
      marching,
      footsteps,
      houseCollapse,
      selectHousekeeper,
      selectPeasant,
      hammerBuilding,
      cuttingTree,
      saw,
      soldierConfirm,
      housekeeperConfirm,
      soldierDie,
      housekeeperDie,
      stomperAttack,
      stomperDie,
      menuSlide,
      shipSound,
      mine,
      factoryQuiet,
      fireRifle,
      explosion,
      bugmineChirp,
      hiveBurst,
      granadeLauncher,
      truckStarting,
      zeppelinStarting,
      baloonStarting,
      tankFire,
      factoryLoud,
      radar,
      floaterSpit,
      spiderDie,
      spiderAttack,
      floaterDie,
      machinegunFire,
      ballistaFire,
      cannonFire,
      catapultFire,
      tentacleSting,
      rocketLaunch,
      spaceShuttleLaunch,
      none,
    }
  }
}
