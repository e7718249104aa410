/*
 * Fetches one owner's tables from an HTTP backend and turns them into typed lists. A get… call
 * builds the form fields, starts the send coroutine and returns at once. The body arrives on a
 * later frame through OnSuccess, and the caller must then pass it to the parse… method for the
 * table it asked for, since the body carries no table name. The busy flag lets only one request be
 * pending, so a body always belongs to the last accepted get…. Each parse… refills its list in row
 * order, and the …posfromid helpers then map an id to a list index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Client of the company's backend. Each get… posts one request to url and answers on a later
/// frame through OnSuccess (the body) or OnError (the message); it returns -1 while another
/// request is under way. The body holds one row a line, fields separated by tabs.
/// </summary>
public class pcloud : MonoBehaviour
{
	/// <summary>
	/// The request name is appended to this with no separator, so it must end with '/'.
	/// </summary>
	public string url;
	/// <summary>
	/// Raised from the coroutine with the raw response body. busy is already false by then, so a
	/// handler may start the next request.
	/// </summary>
	public event Action<string> OnSuccess;
	/// <summary>
	/// Receives one of three texts: the innermost exception message, "cancelled", or the HTTP
	/// status code followed by a space and the response body.
	/// </summary>
	public event Action<string> OnError;
	public List<p_sc> p_scs = new List<p_sc>();
	public List<p_room> p_rooms = new List<p_room>();
	public List<p_user> p_users = new List<p_user>();
	public List<p_show> p_shows = new List<p_show>();
	public List<p_reserve> p_reserves = new List<p_reserve>();
	public List<p_pm> p_pms = new List<p_pm>();
	/// <summary>
	/// Filled by parsejournaux from the body of gettransactions.
	/// </summary>
	public List<p_journal> p_journaux = new List<p_journal>();
	/// <summary>
	/// Set by post and cleared only in send, once the task has finished, whatever its outcome.
	/// </summary>
	bool busy = false;
	/// <summary>
	/// Static, so every pcloud instance shares one client, while busy stays per instance.
	/// </summary>
	static HttpClient client = new HttpClient();

	[Serializable]
	public class p_sc { public int id; public DateTime dt; public double amount; }
	[Serializable]
	public class p_room { public int id; public string name, shortname, postaladdress; }
	[Serializable]
	public class p_user { public int id; public string firstname, lastname, titre, nationalite, numss, numcongesspectacle; public DateTime datenaissance; public string lieunaissance, postaladd; }
	/// <summary>
	/// prices, tva, capacity and peoples stay as raw ';'-separated text; reservelist.toplacestr
	/// splits prices, tva and capacity.
	/// </summary>
	[Serializable]
	public class p_show { public int id; public string showname; public int room; public DateTime dt; public string internalid, prices, tva, capacity, peoples; public double dauteur, frais, astpcnv; }
	[Serializable]
	public class p_reserve { public int id, showid; public DateTime date; public string types, printed, refunded, tpayd; }
	[Serializable]
	public class p_pm { public int id; public string title; public double fixedvalue; }
	[Serializable]
	public class p_journal { public int id; public DateTime timestamp; public double ht, ttva, tva, ttc; public string mp, spectacle, reason; }

	public int getsc(string owner) { return post("getsc", owner, true, null); }
	public int getrooms(string owner, bool all) { return post("getrooms", owner, all, null); }
	public int getusers(string owner) { return post("getusers", owner, true, null); }
	public int getshows(string owner, bool all) { return post("getshows", owner, all, null); }
	/// <summary>
	/// The where text is sent only with this request, as an extra form field.
	/// </summary>
	public int getreserves2(string where, string owner, bool all) { return post("getreserves2", owner, all, where); }
	public int getpms(string owner) { return post("getpms", owner, true, null); }
	public int gettransactions(string owner, bool all) { return post("gettransactions", owner, all, null); }

	/// <summary>
	/// Returns -1 without sending while a request is pending, else 0 once the coroutine has
	/// started; the outcome is not known here.
	/// </summary>
	int post(string request, string owner, bool all, string where)
	{
		if (busy)
			return -1;
		busy = true;
		// all is sent as "1" or "0"; getsc, getusers and getpms always send "1".
		Dictionary<string, string> fields = new Dictionary<string, string> { { "owner", owner }, { "all", all ? "1" : "0" } };
		if (where != null)
			fields["where"] = where;
		StartCoroutine(send(url + request, fields));
		return 0;
	}

	IEnumerator send(string address, Dictionary<string, string> fields)
	{
		// PostAsync starts the request at once and the coroutine only polls the task, so the HTTP
		// work runs outside the frame loop.
		Task<HttpResponseMessage> answer = client.PostAsync(address, new FormUrlEncodedContent(fields));
		// The predicate is checked once per frame until the task has completed, faulted or been
		// cancelled.
		yield return new WaitUntil(() => answer.IsCompleted);
		// Cleared before the events fire, so a handler can call the next get… without getting -1.
		busy = false;
		// A faulted or cancelled task has no Result and reading it would throw, so this test must
		// come first. Reading the body through .Result blocks the frame until the body has
		// arrived.
		if (answer.Status != TaskStatus.RanToCompletion)
			OnError?.Invoke(answer.Exception == null ? "cancelled" : answer.Exception.GetBaseException().Message);
		else if (answer.Result.StatusCode != HttpStatusCode.OK)
			OnError?.Invoke((int)answer.Result.StatusCode + " " + answer.Result.Content.ReadAsStringAsync().Result);
		else
			OnSuccess?.Invoke(answer.Result.Content.ReadAsStringAsync().Result);
	}

	/// <summary>
	/// Splits a body into rows of fields. Lines may end in "\n" or "\r\n", and blank lines are
	/// skipped, so an empty body gives no rows. Empty fields are kept, so "1\t\tx" gives three
	/// fields.
	/// </summary>
	static List<string[]> rows(string s)
	{
		List<string[]> ret = new List<string[]>();
		foreach (string line in s.Split('\n'))
		{
			if (line.Trim('\r').Length > 0)
				ret.Add(line.Trim('\r').Split('\t'));
		}
		return ret;
	}
	/// <summary>
	/// The invariant culture makes "3.5" parse the same under any current culture, such as the
	/// fr-FR that the tests set.
	/// </summary>
	static double todouble(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
	// An empty date reads as 1990-01-01, which stats2 takes as a date never filled in.
	static DateTime todate(string s) { return s.Length == 0 ? new DateTime(1990, 1, 1) : DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	/// <summary>
	/// Each parse… clears its list first, so a call replaces the previous fetch. Columns are read
	/// by position and must follow the backend's column order. A bad number, a date not in
	/// "yyyy-MM-dd HH:mm:ss" form, or a row with too few fields throws, and the list then holds
	/// only the rows before it.
	/// </summary>
	public void parsesc(string s)
	{
		p_scs.Clear();
		foreach (string[] f in rows(s))
			p_scs.Add(new p_sc { id = int.Parse(f[0]), dt = todate(f[1]), amount = todouble(f[2]) });
	}
	public void parserooms(string s)
	{
		p_rooms.Clear();
		foreach (string[] f in rows(s))
			p_rooms.Add(new p_room { id = int.Parse(f[0]), name = f[1], shortname = f[2], postaladdress = f[3] });
	}
	public void parseusers(string s)
	{
		p_users.Clear();
		foreach (string[] f in rows(s))
			p_users.Add(new p_user { id = int.Parse(f[0]), firstname = f[1], lastname = f[2], titre = f[3], nationalite = f[4], numss = f[5], numcongesspectacle = f[6], datenaissance = todate(f[7]), lieunaissance = f[8], postaladd = f[9] });
	}
	/// <summary>
	/// Rows keep the order the backend sent them in; sorting is left to sortshowbydate.
	/// </summary>
	public void parseshows(string s)
	{
		p_shows.Clear();
		foreach (string[] f in rows(s))
			p_shows.Add(new p_show { id = int.Parse(f[0]), showname = f[1], room = int.Parse(f[2]), dt = todate(f[3]), internalid = f[4], prices = f[5], tva = f[6], capacity = f[7], peoples = f[8], dauteur = todouble(f[9]), frais = todouble(f[10]), astpcnv = todouble(f[11]) });
	}
	public void parsereserves(string s)
	{
		p_reserves.Clear();
		foreach (string[] f in rows(s))
			p_reserves.Add(new p_reserve { id = int.Parse(f[0]), showid = int.Parse(f[1]), date = todate(f[2]), types = f[3], printed = f[4], refunded = f[5], tpayd = f[6] });
	}
	public void parsepms(string s)
	{
		p_pms.Clear();
		foreach (string[] f in rows(s))
			p_pms.Add(new p_pm { id = int.Parse(f[0]), title = f[1], fixedvalue = todouble(f[2]) });
	}
	public void parsejournaux(string s)
	{
		p_journaux.Clear();
		foreach (string[] f in rows(s))
			p_journaux.Add(new p_journal { id = int.Parse(f[0]), timestamp = todate(f[1]), ht = todouble(f[2]), ttva = todouble(f[3]), tva = todouble(f[4]), ttc = todouble(f[5]), mp = f[6], spectacle = f[7], reason = f[8] });
	}

	/// <summary>
	/// List.Sort is not stable, so shows with equal dt may swap places. Indexes taken from
	/// getshowposfromid before the sort no longer point to the same show.
	/// </summary>
	public void sortshowbydate() { p_shows.Sort((a, b) => a.dt.CompareTo(b.dt)); }

	/// <summary>
	/// FindIndex returns -1 when no row has the id, and the first match when ids repeat. An index
	/// stays valid only until the next parse or sort of that list.
	/// </summary>
	public int getshowposfromid(int id) { return p_shows.FindIndex(x => x.id == id); }
	public int getroomposfromid(int id) { return p_rooms.FindIndex(x => x.id == id); }
	public int getuserposfromid(int id) { return p_users.FindIndex(x => x.id == id); }
	public int getreserveposfromid(int id) { return p_reserves.FindIndex(x => x.id == id); }
}
