// Stand-in for Unity's Animator and AnimationClip (UnityEngine): keeps its parameters; animation events that the host
// adds stand in for the clips: a set time after a parameter is set (or the animator is enabled), a message goes to the
// components of its GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        internal class TimedMessage
        {
            public string parameter;
            public float delay;
            public string message;
        }

        public AnimatorUpdateMode updateMode;
        [SerializeField] List<TimedMessage> _events = new List<TimedMessage>();
        [NonSerialized] Dictionary<string, float> _parameters = new Dictionary<string, float>();
        [NonSerialized] List<(double due, string message)> _pending = new List<(double, string)>();
        [NonSerialized] double _clock;

        // A null parameter means: when the animator is enabled.
        internal void AddEvent(string parameter, float delay, string message) =>
            _events.Add(new TimedMessage { parameter = parameter, delay = delay, message = message });

        public void SetBool(string name, bool value) => Set(name, value ? 1f : 0f);
        public void SetTrigger(string name) => Set(name, 1f);
        public void SetInteger(string name, int value) => Set(name, value);
        public void SetFloat(string name, float value) => Set(name, value);
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public int GetInteger(string name) => (int)GetFloat(name);
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var value) ? value : 0f;

        // For the host's screen: an object whose animator was told to hide it (e.g. Visible set false) isn't shown.
        internal bool IsHidden(string name) => _parameters.TryGetValue(name, out var value) && value == 0f;

        public void Rebind()
        {
            _parameters.Clear();
            _pending.Clear();
            if (isActiveAndEnabled) Schedule(null);
        }

        public void Update(float deltaTime)
        {
            _clock += deltaTime;
            while (_pending.Count > 0 && _pending[0].due <= _clock + 1e-5)
            {
                var message = _pending[0].message;
                _pending.RemoveAt(0);
                gameObject.SendMessage(message);
            }
        }

        void Set(string name, float value)
        {
            _parameters[name] = value;
            if (isActiveAndEnabled) Schedule(name);
        }

        void Schedule(string parameter)
        {
            foreach (var e in _events)
            {
                if (e.parameter != parameter) continue;
                var due = _clock + e.delay;
                int at = _pending.FindIndex(p => p.due > due);
                _pending.Insert(at < 0 ? _pending.Count : at, (due, e.message));
            }
        }

        void OnEnable() => Schedule(null);

        void OnDisable() => _pending.Clear();

        void Update() => Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        UnscaledTime
    }

    public class AnimationClip : Object { }
}
