// Stand-in engine's host side (Unity is not rebuilt): the frame loop, scenes, messages, and the members Unity
// itself does not have (run frames, register a scene, post work, press keys, touches), for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static List<Action> posted = new List<Action>();
		static List<MonoBehaviour> pendingAwake;
		static int levelToLoad = -1;
		internal static int loadedLevel;

		public static float frameTime = 0.05f;
		public static string dataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HeroesGame");
		// Run once a frame after FixedUpdate: the physics stand-in hooks its step here.
		public static Action physicsStep = Physics.Step;
		public static List<string> log = new List<string>();
		public static bool echoLog = true;

		static Dictionary<string, int> sceneNames = new Dictionary<string, int>();
		public static void RegisterScene(int index, Action build, string name = null) { scenes[index] = build; if (name != null) sceneNames[name] = index; }

		// Builds objects as a scene holds them: Awake and OnEnable run when the builder ends.
		public static void Build(Action build)
		{
			var outer = pendingAwake;
			pendingAwake = new List<MonoBehaviour>();
			try { build(); }
			finally
			{
				var list = pendingAwake;
				pendingAwake = outer;
				foreach (var mb in list) if (!mb.destroyed && mb.go.activeInHierarchy) Wake(mb);
			}
		}

		// Marks a built object as a prefab: an asset outside the scene that Instantiate copies.
		public static GameObject Prefab(GameObject go) { go.isPrefab = true; return go; }

		public static void LoadLevel(int index) { levelToLoad = index; }
		public static void LoadLevel(string name)
		{
			int index;
			if (sceneNames.TryGetValue(name, out index)) levelToLoad = index;
			else Debug.LogError("Scene " + name + " is not registered");
		}
		public static void Post(Action action) { lock (posted) posted.Add(action); }

		// Forgets every object, scene and queued work: a fresh engine for the next test.
		public static event Action resetting;
		public static void Reset()
		{
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			if (resetting != null) resetting();
			objects.Clear(); destroyQueue.Clear(); scenes.Clear(); sceneNames.Clear(); posted.Clear(); log.Clear();
			levelToLoad = -1; loadedLevel = 0; physicsStep = Physics.Step;
			Time.Reset(); Input.Reset(); Random.Reset();
		}

		public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }
		public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / frameTime)); }
		// Runs frames until the condition holds or the frame limit passes; tells whether it held.
		public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
		{
			for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
			return condition();
		}

		public static void Frame()
		{
			Time.Advance(frameTime);
			var behaviours = Live();
			foreach (var mb in behaviours)
				if (!mb.started && Runs(mb)) { mb.started = true; Call(mb, "Start", null, false); }
			// Network and web answers arrive after the Starts, as a network script's Update delivers them.
			Action[] work;
			lock (posted) { work = posted.ToArray(); posted.Clear(); }
			foreach (var a in work) Guard(a);
			// FixedUpdate runs exactly once each frame, right after the posted work, with a step
			// equal to the frame step; Unity runs it as many times, zero or more, as fixed steps
			// fit into the elapsed time.
			foreach (var mb in behaviours) if (Runs(mb)) Call(mb, "FixedUpdate", null, false);
			if (physicsStep != null) Guard(physicsStep);
			foreach (var mb in behaviours) if (Runs(mb)) Call(mb, "Update", null, false);
			foreach (var mb in behaviours) RunInvokes(mb);
			foreach (var mb in behaviours) Resume(mb, false);
			foreach (var mb in behaviours) if (Runs(mb)) Call(mb, "LateUpdate", null, false);
			foreach (var mb in behaviours) Resume(mb, true);
			foreach (var d in destroyQueue.ToArray())
				if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			Input.EndFrame();
			if (levelToLoad >= 0) DoLoad();
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy && mb.awoken; }
		static List<MonoBehaviour> Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
				foreach (var c in go.components)
					if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}
		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void DoLoad()
		{
			int index = levelToLoad;
			levelToLoad = -1;
			foreach (var go in objects.ToArray())
				if (go.transform.parent == null && !go.keep && !go.isPrefab) DestroyNow(go);
			loadedLevel = index;
			Time.timeSinceLevelLoad = 0;
			Action build;
			if (!scenes.TryGetValue(index, out build)) { Debug.LogError("Scene " + index + " is not registered"); return; }
			Build(build);
			foreach (var mb in Live()) if (Runs(mb)) Call(mb, "OnLevelWasLoaded", index, false);
		}

		// ---- messages ----
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[key] = m;
		}

		// Calls a message on a behaviour; returns whether it has one. A value is passed when the method takes it.
		internal static bool Call(MonoBehaviour mb, string name, object value, bool passValue)
		{
			var m = Find(mb.GetType(), name);
			if (m == null) return false;
			var ps = m.GetParameters();
			if (passValue && value != null && ps.Length == 1 && !ps[0].ParameterType.IsInstanceOfType(value))
			{
				var withValue = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value));
				if (withValue != null) { m = withValue; ps = m.GetParameters(); }
			}
			object[] args = ps.Length == 0 ? null : new[] { value };
			try
			{
				var r = m.Invoke(mb, args);
				if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}

		// ---- life cycle ----
		internal static void Added(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			Cloner.FillDefaults(mb, 0);
			if (pendingAwake != null) pendingAwake.Add(mb);
			else if (c.go.activeInHierarchy) Wake(mb);
		}
		static void Wake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Call(mb, "Awake", null, false);
			if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnEnable", null, false);
		}
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (var c in go.components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (nowActive)
				{
					if (pendingAwake != null && !mb.awoken) { if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb); }
					else if (!mb.awoken) Wake(mb);
					else if (mb.enabled) Call(mb, "OnEnable", null, false);
				}
				else if (mb.awoken)
				{
					if (mb.enabled) Call(mb, "OnDisable", null, false);
					mb.StopAllCoroutines();
				}
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				// As Unity: the object's scripts are all disabled (their siblings still there) before any is destroyed.
				foreach (var c in go.components.ToArray())
					if (active && c is MonoBehaviour && ((MonoBehaviour)c).awoken && ((MonoBehaviour)c).enabled) Call((MonoBehaviour)c, "OnDisable", null, false);
				foreach (var c in go.components.ToArray()) DestroyComponent(c, false);
				if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp != null && !(comp is Transform)) { DestroyComponent(comp, comp.go.activeInHierarchy); comp.go.components.Remove(comp); }
			else obj.destroyed = true;
		}
		static void DestroyComponent(Component c, bool active)
		{
			var mb = c as MonoBehaviour;
			if (mb != null && mb.awoken)
			{
				if (active && mb.enabled) Call(mb, "OnDisable", null, false);
				Call(mb, "OnDestroy", null, false);
				mb.StopAllCoroutines();
				mb.CancelInvoke();
			}
			c.destroyed = true;
		}

		// ---- coroutines and Invoke ----
		static void Resume(MonoBehaviour mb, bool endOfFrame)
		{
			if (mb.coroutines.Count == 0 || mb.destroyed || !mb.go.activeInHierarchy) return;
			foreach (var co in mb.coroutines.ToArray())
			{
				if (co.done) continue;
				var w = co.waitFor;
				// Any yield other than WaitForEndOfFrame, WaitForSeconds or an unfinished
				// Coroutine resumes in the pass after Update and Invoke; Unity resumes
				// WaitForFixedUpdate after the physics step instead.
				if (endOfFrame != (w is WaitForEndOfFrame)) continue;
				if (w is WaitForSeconds && Time.time < co.wakeTime) continue;
				if (w is Coroutine && !((Coroutine)w).done) continue;
				Step(co);
			}
		}
		internal static void Step(Coroutine co)
		{
			while (co.stack.Count > 0 && !co.done)
			{
				var e = co.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); co.stack.Clear(); break; }
				if (!more) { co.stack.Pop(); continue; }
				var y = e.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.waitFor = y;
				if (y is WaitForSeconds) co.wakeTime = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			co.done = true;
			co.owner.coroutines.Remove(co);
		}
		static void RunInvokes(MonoBehaviour mb)
		{
			if (mb.invokes.Count == 0 || mb.destroyed || !mb.go.activeInHierarchy) return;
			foreach (var i in mb.invokes.ToArray())
			{
				if (i.time > Time.time) continue;
				if (i.rate < 0) mb.invokes.Remove(i); else i.time += Mathf.Max(i.rate, frameTime);
				Call(mb, i.method, null, false);
			}
		}
	}
}
