// Stand-in for UnityEngine (Unity audio module), namespace UnityEngine.Audio: AudioMixer, state only.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _params = new Dictionary<string, float>();

        // Every parameter counts as exposed: the value is kept and true returned.
        public bool SetFloat(string name, float value) { _params[name] = value; return true; }
    }
}
