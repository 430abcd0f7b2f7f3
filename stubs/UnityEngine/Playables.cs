// Stand-in for Unity's timeline player (UnityEngine.Playables): time runs while playing, up to a duration that the host
// sets on the asset; outputs (binding streams) are added by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public struct PlayableBinding
    {
        public string streamName { get; internal set; }
        public Object sourceObject { get; internal set; }
    }

    public class PlayableAsset : ScriptableObject
    {
        internal double _duration;
        internal readonly List<PlayableBinding> _outputs = new List<PlayableBinding>();

        public IEnumerable<PlayableBinding> outputs => _outputs;
    }

    public class PlayableDirector : Behaviour
    {
        [SerializeField] PlayableAsset _asset = ScriptableObject.CreateInstance<PlayableAsset>();
        [SerializeField] Dictionary<Object, Object> _bindings = new Dictionary<Object, Object>();
        [NonSerialized] double _time;
        [NonSerialized] PlayState _state;

        /// <summary>
        /// Read-only here, while Unity's PlayableDirector.playableAsset can also be set; so the
        /// director always plays the asset it created for itself, whose duration and outputs only
        /// the host fills in.
        /// </summary>
        public PlayableAsset playableAsset => _asset;
        public PlayState state => _state;
        public double time => _time;

        public double duration
        {
            get => _asset._duration;
            internal set => _asset._duration = value;
        }

        internal void AddOutput(string streamName) =>
            _asset._outputs.Add(new PlayableBinding { streamName = streamName, sourceObject = new ScriptableObject { name = streamName } });

        public void SetGenericBinding(Object key, Object value) => _bindings[key] = value;
        public Object GetGenericBinding(Object key) => _bindings.TryGetValue(key, out var value) ? value : null;

        public void Play()
        {
            if (_time >= duration) _time = 0;
            _state = PlayState.Playing;
        }

        public void Pause() => _state = PlayState.Paused;

        public void Stop()
        {
            _time = 0;
            _state = PlayState.Paused;
        }

        void Update()
        {
            if (_state != PlayState.Playing) return;
            _time += Time.deltaTime;
            if (_time < duration) return;
            _time = duration;
            _state = PlayState.Paused;
        }
    }
}
