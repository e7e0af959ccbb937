// Stand-in for Unity's audio and animation components. Nothing is heard or drawn: a source's time
// runs with the frames, and an Animator records what it is told.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    /// <summary>A clip's length, read from its file by TagLibSharp.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        /// <summary>Null when the file holds no audio that the reader knows.</summary>
        internal static AudioClip FromFile(string path)
        {
            try
            {
                using (var file = TagLib.File.Create(path))
                {
                    if (file.Properties == null || file.Properties.AudioChannels == 0) return null;
                    return new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(path), length = (float)file.Properties.Duration.TotalSeconds };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class AudioListener
    {
        /// <summary>Holds every source while true.</summary>
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f, pitch = 1f, panStereo;
        public bool playOnAwake = true;
        public float time;
        private bool playing, paused;

        public bool isPlaying => playing && !paused;

        /// <summary>Music-length clips are announced on the console, effects are not.</summary>
        public void Play()
        {
            playing = clip != null;
            paused = false;
            if (playing && clip.length > 1f) Console.WriteLine($"[{name}] ♪ {clip.name}");
        }

        public void Pause() => paused = true;
        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        private void Update()
        {
            if (!isPlaying || AudioListener.pause) return;
            time += Time.unscaledDeltaTime;
            if (time >= clip.length) Stop();
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    /// <summary>Holds the clips and parameters that the scene gives it, and records triggers and floats.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void SetFloat(string name, float value) => floats[name] = value;
    }
}
