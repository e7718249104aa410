// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement, TMPro):
// only the members that the project's code uses, plus the engine's own loop (engine.frame), which
// the start runs in place of Unity's player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject
	{
		public string name;
		public bool activeSelf = true;
		public GameObject(string name) { this.name = name; }
		public void SetActive(bool value) { activeSelf = value; }
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			engine.behaviours.Add(component);
			return component;
		}
	}

	public class MonoBehaviour
	{
		internal bool started;
		/// <summary>
		/// Runs the routine up to its first yield now; the engine steps it on the following frames.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
				engine.coroutines.Add(routine);
		}
	}

	public sealed class WaitUntil
	{
		public readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}

	/// <summary>
	/// The engine's loop. Each frame calls Start once and Update every time on each component, then
	/// steps each coroutine that was running when the step began: a WaitUntil is evaluated once and
	/// the coroutine resumes in that step when it is true.
	/// </summary>
	public static class engine
	{
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<IEnumerator> coroutines = new List<IEnumerator>();
		public static bool busy { get { return coroutines.Count > 0; } }

		public static void frame()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.started)
				{
					b.started = true;
					call(b, "Start");
				}
				call(b, "Update");
			}
			foreach (IEnumerator c in coroutines.ToArray())
			{
				WaitUntil w = c.Current as WaitUntil;
				if ((w == null || w.predicate()) && !c.MoveNext())
					coroutines.Remove(c);
			}
		}

		static void call(MonoBehaviour b, string name)
		{
			MethodInfo m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null)
				m.Invoke(b, null);
		}
	}

	public static class Application
	{
		public static string streamingAssetsPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); } }
	}

	public static class Debug
	{
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj) { return Newtonsoft.Json.JsonConvert.SerializeObject(obj); }
	}
}

namespace UnityEngine.UI
{
	public class InputField : MonoBehaviour
	{
		public string text = "";
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Console.WriteLine("LoadScene " + sceneBuildIndex); }
	}
}

namespace TMPro
{
	public class TMP_InputField : UnityEngine.MonoBehaviour
	{
		public string text = "";
	}

	public class TMP_Dropdown : UnityEngine.MonoBehaviour
	{
		public int value;
	}
}
