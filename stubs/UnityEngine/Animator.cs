// Stand-in for UnityEngine.Animator (Unity is not on these machines): it keeps its parameters, layer weights, speed and update mode; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    /// <summary>The state a layer is in; the stand-in plays no states.</summary>
    public struct AnimatorStateInfo { }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        /// <summary>The layers of the controller the scene gives it (1 unless the host sets more).</summary>
        public int layerCount = 1;
        public float speed = 1f;
        public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0f; }

        /// <summary>Layer 0 always weighs 1; other layers start at 0.</summary>
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex != 0) layerWeights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : layerWeights.TryGetValue(layerIndex, out var w) ? w : 0f; }
    }
}
