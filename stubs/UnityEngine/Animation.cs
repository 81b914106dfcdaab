// Stand-in for Unity's animation (engine not rebuilt): legacy Animation with its clips and states, the Animator's
// parameters, and AnimationCurve, as state holders; a playing state's time advances with the stand-in's Time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	// One clip on an Animation. Its time moves on when read, by the Time passed since the last read times speed;
	// a clip that plays once stops (time back to 0) at its length.
	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1;
		public int layer;
		public WrapMode wrapMode;
		internal Animation owner;
		internal bool playing;
		float _time, lastRead;

		public float length { get { return clip == null ? 0f : clip.length; } }
		public bool enabled { get { Advance(); return playing; } set { Advance(); playing = value; } }
		public float time { get { Advance(); return _time; } set { Advance(); _time = value; } }

		WrapMode Wrap
		{
			get
			{
				if (wrapMode != WrapMode.Default) return wrapMode;
				if (owner != null && owner.wrapMode != WrapMode.Default) return owner.wrapMode;
				return clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : WrapMode.Once;
			}
		}
		internal void Start() { playing = true; _time = 0; lastRead = Time.time; }
		void Advance()
		{
			if (playing) _time += (Time.time - lastRead) * speed;
			lastRead = Time.time;
			if (playing && Wrap == WrapMode.Once && _time >= length) { playing = false; _time = 0; }
		}
	}

	// Clips are added by AddClip (what a scene's Animation holds); unknown names give null states and play nothing.
	public class Animation : Behaviour
	{
		public WrapMode wrapMode;
		public AnimationCullingType cullingType;
		public List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] { get { var s = states.Find(x => x.name == name); if (s != null) s.owner = this; return s; } }
		public AnimationClip GetClip(string name) { var s = this[name]; return s == null ? null : s.clip; }
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(x => x.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip, owner = this });
		}

		public bool isPlaying { get { return states.Any(s => IsPlaying(s.name)); } }
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

		// Stops the other clips of the same layer; a clip already playing goes on without rewinding.
		public bool Play(string name)
		{
			var s = this[name];
			if (s == null) { Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
			foreach (var o in states) if (o != s && o.layer == s.layer) o.enabled = false;
			if (!s.enabled) s.Start();
			return true;
		}
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		// Adds the clip to what plays, without stopping the others.
		public void Blend(string name) { var s = this[name]; if (s != null && !s.enabled) s.Start(); }
		public void Stop() { foreach (var s in states) Stop(s.name); }
		public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
	}

	// Animator: parameters by name and the state last played; there is no state machine, so nothing changes by itself.
	public class Animator : Behaviour
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		AnimatorStateInfo current;

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		// A trigger is a bool parameter that stays set (GetBool reads it).
		public void SetTrigger(string name) { parameters[name] = true; }
		// With no state machine here, a state's tag is its own name.
		public void Play(string stateName) { current = new AnimatorStateInfo { tag = stateName }; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return current; }
	}

	public struct AnimatorStateInfo
	{
		internal string tag;
		public bool IsTag(string tag) { return this.tag == tag; }
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	// A curve through its keys: straight lines between them (no tangents), flat before the first and after the last.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time == a.time ? b.value : Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
				}
			return keys[keys.Length - 1].value;
		}
	}
}
