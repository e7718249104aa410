using System;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part for the statistics screen and no more. It builds the objects that
/// the scene holds, opens the screen, types the filters and report type of its command line,
/// presses Refresh, prints the result once the run is over, and presses Back when asked:
/// start.exe url=ADDRESS owner=ACCOUNT [type=N] [show=NAME] [room=SHORTNAME] [start=DATE] [end=DATE] [back]
/// </summary>
public static class scene
{
	/// <summary>
	/// Creates the scene's objects, wires stats2 to them and runs the first frame (Start).
	/// </summary>
	public static stats2 build(string url, string owner)
	{
		login.loginowner = owner;
		stats2 screen = new GameObject("stats2").AddComponent<stats2>();
		screen.cloud = new GameObject("pcloud").AddComponent<pcloud>();
		screen.cloud.url = url;
		screen.results = new GameObject("results").AddComponent<TMP_InputField>();
		screen.showfilter = new GameObject("showfilter").AddComponent<InputField>();
		screen.roomfilter = new GameObject("roomfilter").AddComponent<InputField>();
		screen.startdatefilter = new GameObject("startdatefilter").AddComponent<InputField>();
		screen.enddatefilter = new GameObject("enddatefilter").AddComponent<InputField>();
		screen.type = new GameObject("type").AddComponent<TMP_Dropdown>();
		screen.suivicaisse = new GameObject("suivicaisse");
		screen.validatecaisse = new GameObject("validatecaisse");
		engine.frame();
		return screen;
	}

	/// <summary>
	/// Presses Refresh, then runs frames until the run is over: more than a second after the click
	/// and no coroutine left. Returns the result text.
	/// </summary>
	public static string refresh(stats2 screen)
	{
		screen.refresh();
		int clicked = Environment.TickCount, now;
		do
		{
			Thread.Sleep(10);
			now = Environment.TickCount;
			engine.frame();
		}
		while (now - clicked <= 1000 || engine.busy);
		return screen.results.text;
	}

	static void Main(string[] args)
	{
		Dictionary<string, string> a = new Dictionary<string, string>();
		foreach (string arg in args)
		{
			string[] kv = arg.Split(new[] { '=' }, 2);
			a[kv[0]] = kv.Length > 1 ? kv[1] : "";
		}
		stats2 screen = build(a["url"], a["owner"]);
		if (a.ContainsKey("type"))
			screen.type.value = int.Parse(a["type"]);
		if (a.ContainsKey("show"))
			screen.showfilter.text = a["show"];
		if (a.ContainsKey("room"))
			screen.roomfilter.text = a["room"];
		if (a.ContainsKey("start"))
			screen.startdatefilter.text = a["start"];
		if (a.ContainsKey("end"))
			screen.enddatefilter.text = a["end"];
		Console.WriteLine(refresh(screen));
		if (a.ContainsKey("back"))
			screen.onback();
	}
}
