/*
 * Builds text reports and contract files for a show-management screen from data fetched through a
 * shared pcloud instance. A refresh request is delayed by Update, which then runs the dorefresh
 * coroutine. That coroutine fetches records one at a time: each fetch subscribes a success/error
 * handler pair, and the handler parses into the cloud lists, unsubscribes itself and sets a flag
 * the coroutine waits on. The dropdown index then picks a report: transaction journal, daily
 * takings, ticket and VAT statistics, payment-method totals, people with hours, or contract
 * generation that writes JSON temp files and starts an external program.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using TMPro;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Unity component; its public fields are wired to UI controls, and all report output goes into the
/// results field as rich text with color tags.
/// </summary>
public class stats2 : MonoBehaviour
{
	/// <summary>
	/// Receives the whole report; dorefresh either appends to it or, for the ticket and payment
	/// reports, replaces it before writing.
	/// </summary>
	public TMP_InputField results;
	public InputField showfilter = null;
	public InputField roomfilter = null;
	public InputField startdatefilter = null;
	public InputField enddatefilter = null;
	/// <summary>
	/// The selected index picks the report in dorefresh: 3 journal, 7 per-day takings, 2 payment
	/// methods, 1/5/6 ticket statistics, 4/8/9 people, 9 also contracts; 0 only yields "Aucun
	/// résultat!".
	/// </summary>
	public TMP_Dropdown type;
	/// <summary>
	/// Set by refresh and consumed by Update; together with pleaserefreshtime it delays the
	/// coroutine start by at least one second after the last refresh call.
	/// </summary>
	bool pleaserefresh = false;
	int pleaserefreshtime = 0;
	/// <summary>
	/// True while dorefresh runs; Update will not start a second coroutine until it is cleared, so
	/// each return path of dorefresh must reset it.
	/// </summary>
	bool inrefresh = false;
	public pcloud cloud;
	/// <summary>
	/// Each flag is 0 while its fetch is pending, 1 after the success handler parsed the data and
	/// -1 after the error handler ran; dorefresh resets one to 0 before each fetch and waits for it
	/// to change.
	/// </summary>
	int getshowok, getresok, getroomsok, getpeoplesok, getscok, getgpmok, gettok;

	/// <summary>
	/// Both panels are hidden at the start of each refresh; nothing in this class shows them again.
	/// </summary>
	public GameObject suivicaisse, validatecaisse;


	/// <summary>
	/// Each success handler removes both itself and its matching error handler from the shared
	/// cloud events, so a later fetch does not also trigger this pair, then parses the reply into
	/// the cloud lists and sets its flag last. The show list is also sorted by date here, so later
	/// loops over p_shows run in that order.
	/// </summary>
	public void ongsok(string s) { cloud.OnSuccess -= this.ongsok; cloud.OnError -= this.ongserr; cloud.parseshows(s); cloud.sortshowbydate(); getshowok = 1; }
	/// <summary>
	/// Error handlers log the reply, unsubscribe the same pair and set the flag to -1, which makes
	/// dorefresh stop or skip that report.
	/// </summary>
	public void ongserr(string s) { Debug.LogError("ongserr:" + s); cloud.OnSuccess -= this.ongsok; cloud.OnError -= this.ongserr; getshowok = -1; }
	public void ongrok(string s) { cloud.OnSuccess -= this.ongrok; cloud.OnError -= this.ongrerr; cloud.parsereserves(s); getresok = 1; }
	public void ongrerr(string s) { Debug.LogError("ongrerr: " + s); cloud.OnSuccess -= this.ongrok; cloud.OnError -= this.ongrerr; getresok = -1; }
	public void ongrook(string s) { cloud.OnSuccess -= this.ongrook; cloud.OnError -= this.ongroerr; cloud.parserooms(s); getroomsok = 1; }
	public void ongroerr(string s) { Debug.LogError("ongroerr:" + s); cloud.OnSuccess -= this.ongrook; cloud.OnError -= this.ongroerr; getroomsok = -1; }
	public void ongscok(string s) { cloud.OnSuccess -= this.ongscok; cloud.OnError -= this.ongscerr; cloud.parsesc(s); getscok = 1; }
	public void ongscerr(string s) { Debug.LogError("ongscerr:" + s); cloud.OnSuccess -= this.ongscok; cloud.OnError -= this.ongscerr; getscok = -1; }
	/// <summary>
	/// ongpmok and ongpok parse before unsubscribing, unlike the other success handlers; the flag
	/// is still set last, so the coroutine sees the parsed list.
	/// </summary>
	public void ongpmok(string s) { cloud.parsepms(s); cloud.OnSuccess -= this.ongpmok; cloud.OnError -= this.ongpmerr; getgpmok = 1; }
	public void ongpmerr(string s) { Debug.LogError("ongpmerr:" + s); cloud.OnSuccess -= this.ongpmok; cloud.OnError -= this.ongpmerr; getgpmok = -1; }
	public void ongpok(string s) { cloud.parseusers(s); cloud.OnSuccess -= this.ongpok; cloud.OnError -= this.ongperr; getpeoplesok = 1; }
	public void ongperr(string s) { Debug.LogError("ongperr:" + s); cloud.OnSuccess -= this.ongpok; cloud.OnError -= this.ongperr; getpeoplesok = -1; }
	/// <summary>
	/// Parses the journal reply into cloud.p_journaux, which only the transaction report reads.
	/// </summary>
	public void ongtook(string s) { cloud.OnSuccess -= this.ongtook; cloud.OnError -= this.ongtoerr; cloud.parsejournaux(s); gettok = 1; }
	public void ongtoerr(string s) { Debug.LogError("ongtoerr:" + s); cloud.OnSuccess -= this.ongtook; cloud.OnError -= this.ongtoerr; gettok = -1; }

	/// <summary>
	/// Fits a string to a fixed column width for the people report: it cuts longer text and pads
	/// shorter text with spaces on the right. Example: paded("abc", 5) gives "abc  " and
	/// paded("abcdef", 3) gives "abc".
	/// </summary>
	string paded(string s, int length)
	{
		// A null argument would throw here; callers pass show names, ids, room names and formatted
		// dates.
		if (s.Length > length)
			return s.Substring(0, length);
		while (s.Length < length)
			s += " ";
		return s;
    }

	/// <summary>
	/// Runs one refresh. It fetches the cash-tracking list, rooms, users and shows in that order,
	/// stopping with a message at the first failure. Then it branches on the dropdown value.
	/// Reservations are fetched only for the shows that pass the name and room filters, and payment
	/// methods are fetched only for report 2.
	/// </summary>
	IEnumerator dorefresh()
	{
		suivicaisse.SetActive(false);
		validatecaisse.SetActive(false);

		// MinValue and MaxValue stand for an open bound, so an empty or unparsable field keeps
		// every date on that side.
		DateTime startdate = DateTime.MinValue;
		if (startdatefilter.text.Length > 0)
		{
			try
			{
				// Text is parsed with French day-first rules, so "05/03/2024" is the 5th of March;
				// a parse failure is swallowed and leaves the open bound.
				startdate = DateTime.Parse(startdatefilter.text, new CultureInfo("fr-FR"));
            }
			catch (Exception)
			{

			}
		}
		DateTime enddate = DateTime.MaxValue;
		if (enddatefilter.text.Length > 0)
		{
			try
			{
				enddate = DateTime.Parse(enddatefilter.text, new CultureInfo("fr-FR"));
			}
			catch (Exception)
			{

			}
		}

		// Placeholder text while fetching; most reports keep it at the top because they append to
		// it.
		results.text = "En cours...";

		cloud.OnSuccess += this.ongscok;
		cloud.OnError += this.ongscerr;
		getscok = 0;
		// WaitUntil evaluates its lambda every frame, so the cloud call is issued again each frame
		// until it returns a non-negative value. The second wait then holds until a handler sets
		// the flag.
		yield return new WaitUntil(() => (cloud.getsc(login.loginowner) >= 0));
		yield return new WaitUntil(() => (getscok != 0));
		// On failure the coroutine clears inrefresh before yield break; without that, Update would
		// never start another refresh.
		if (getscok < 0)
		{
			results.text = "Erreur à la récupération de la liste de suivi caisse";
			Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
			inrefresh = false;
			yield break;
		}

		// Rooms are needed before the show loops, which look up each show's room by id for the
		// room filter and the displayed names.
		cloud.OnSuccess += this.ongrook;
		cloud.OnError += this.ongroerr;
		getroomsok = 0;
		yield return new WaitUntil(() => (cloud.getrooms(login.loginowner, true) >= 0));
		yield return new WaitUntil(() => (getroomsok != 0));
		if (getroomsok < 0)
		{
			results.text = "Erreur à la récupération de la liste des salles";
			Debug.LogError("Erreur à la récupération de la liste des salles");
			inrefresh = false;
			yield break;
		}

		// The user list feeds the people reports and contract generation, which look up each
		// person by id.
		cloud.OnSuccess += this.ongpok;
		cloud.OnError += this.ongperr;
		getpeoplesok = 0;
		yield return new WaitUntil(() => (cloud.getusers(login.loginowner) >= 0));
		yield return new WaitUntil(() => (getpeoplesok != 0));
		if (getpeoplesok < 0)
		{
			results.text = "Erreur à la récupération de la liste des équipiers";
			Debug.LogError("Erreur à la récupération de la liste des équipiers");
			inrefresh = false;
			yield break;
		}

		// Shows are fetched last among the shared lists; the success handler sorts them by date
		// before the flag is set.
		cloud.OnSuccess += this.ongsok;
		cloud.OnError += this.ongserr;
		getshowok = 0;
		yield return new WaitUntil(() => (cloud.getshows(login.loginowner, true) >= 0));
		yield return new WaitUntil(() => (getshowok != 0));
		if (getshowok < 0)
		{
			results.text = "Erreur à la récupération de la liste des spectacles";
			Debug.LogError("Erreur à la récupération de la liste des spectacles");
			inrefresh = false;
			yield break;
		}

		int i, j;
		List<int> spectacles;
		string showids;
		List<int> showposs;

		// Transaction journal report: it prints one line per journal entry whose timestamp lies
		// within the date filters, bounds included. An error is written in red but still ends
		// normally.
		if (type.value == 3)
		{
			cloud.OnSuccess += this.ongtook;
			cloud.OnError += this.ongtoerr;
			gettok = 0;
			yield return new WaitUntil(() => (cloud.gettransactions(login.loginowner, true) >= 0));
			yield return new WaitUntil(() => (gettok != 0));
			if (gettok < 0)
			{
				results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
				Debug.LogError("Erreur à la récupération de la liste des transactions");
				results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
			}
			else
			{
				for (i = 0; i < cloud.p_journaux.Count; i++)
				{
					// Both bounds are inclusive; with the defaults from Start this keeps the
					// entries of the current day from 00:00:00 to 23:59:59.
					if (cloud.p_journaux[i].timestamp < startdate || cloud.p_journaux[i].timestamp > enddate)
						continue;
                    results.text += "\nid=" + cloud.p_journaux[i].id + " date&heure=" + cloud.p_journaux[i].timestamp.ToString(new CultureInfo("fr-FR")) + " ht=" + cloud.p_journaux[i].ht + " %tva=" + cloud.p_journaux[i].ttva + " tva=" + cloud.p_journaux[i].tva + " ttc=" + cloud.p_journaux[i].ttc + " paiement=" + cloud.p_journaux[i].mp + " spectacle=" + cloud.p_journaux[i].spectacle + " raison=" + cloud.p_journaux[i].reason;
                }
			}
			inrefresh = false;
			yield break;
		}

		// Accumulators shared by report 7 and the statistics summary further down; the _bigtotal
		// lists pair a VAT rate with the VAT collected at that rate.
		spectacles = new List<int>();

		showids = "";
		showposs = new List<int>();
		double bigtotalafacturer = 0;
		double bigtotalht = 0;
		double bigtotalttc = 0;
		double bigtotaltva = 0;
		int bigtotalnbplaces = 0;
		List<double> _bigtotalttva = new List<double>();
        List<double> _bigtotaltva = new List<double>();

		// Per-day takings: this branch ignores the show date filter, fetches the reservations of
		// every show that matches the name and room filters, then walks day by day and sums the
		// TTC amount and the place count of the reservations dated that day.
		if (type.value == 7)
		{
			// The first day window runs from 00:00:00 to 23:59:59 of the start date; if the start
			// field was empty it is replaced below by the day of the earliest reservation.
			DateTime startcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 0, 0, 0);
			DateTime endcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 23, 59, 59);
			showids = "";
			for (i = 0; i < cloud.p_shows.Count; i++)
			{
				if (showfilter.text.Length > 0)
				{
					if (cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
						continue;
				}
				if (roomfilter.text.Length > 0)
				{
					if (cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
						continue;
				}
				spectacles.Add(cloud.p_shows[i].id);
				showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
				// Builds a clause of the form "showid IN (12,15,20)" from the kept show ids; it is
				// opened on the first id and closed after the loop, once at least one show was
				// kept.
				if (showids.Length == 0)
					showids = "showid IN (";
				else
					showids += ",";
				showids += cloud.p_shows[i].id.ToString();
			}
			if (spectacles.Count == 0)
			{
				results.text += "\nAucun résultat!";
				inrefresh = false;
				yield break;
			}
			showids += ")";
			cloud.OnSuccess += this.ongrok;
			cloud.OnError += this.ongrerr;
			getresok = 0;
			// The clause built above is sent so only reservations of the selected shows are
			// fetched into cloud.p_reserves.
			yield return new WaitUntil(() => (cloud.getreserves2(showids, login.loginowner, true) >= 0));
			yield return new WaitUntil(() => (getresok != 0));
			if (getresok < 0)
				Debug.LogError("Erreur à la récupération de la liste des réservations");
			else
			{
				// An empty start or end date stands for the day of the first or the last
				// reservation fetched.
				DateTime firstreserve = DateTime.MaxValue, lastreserve = DateTime.MinValue;
				for (j = 0; j < cloud.p_reserves.Count; j++)
				{
					if (cloud.p_reserves[j].date < firstreserve)
						firstreserve = cloud.p_reserves[j].date;
					if (cloud.p_reserves[j].date > lastreserve)
						lastreserve = cloud.p_reserves[j].date;
				}
				// startdate still equal to MinValue means the start field gave no date, so
				// counting starts on the earliest reservation's day.
				if (startdate == DateTime.MinValue)
				{
					startcountdate = firstreserve.Date;
					endcountdate = startcountdate + new TimeSpan(23, 59, 59);
				}
				if (enddate == DateTime.MaxValue)
					enddate = lastreserve;
				// Each pass reports one day and moves both window ends forward by 24 hours.
				// Example: start day 00:00 with enddate on the third day at 20:00 gives three day
				// lines.
				while (startcountdate < enddate)
				{
					int count = 0;
					double montantsoiree = 0;
					int j2;
					List<int> reservations = new List<int>();
					// Three category slots are prepared; showstatforthesereservesposs adds
					// per-category counts and amounts into these lists by index.
					List<uint> totalnbs = new List<uint>();
					List<double> totalamounts = new List<double>();
					for (j2 = 0; j2 < 3; j2++)
					{
						totalamounts.Add(0);
						totalnbs.Add(0);
					}
					// The category list comes from the first show in p_shows and is used for every
					// day.
					string[] catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[0].id).Split(';');
					for (j = 0; j < cloud.p_reserves.Count; j++)
					{
						// Reservations are matched by their own date, not by the show date, and
						// the window bounds are inclusive.
						if (cloud.p_reserves[j].date < startcountdate || cloud.p_reserves[j].date> endcountdate)
							continue;
						reservations.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
					}
					double totalht = 0, totalttc = 0, totaltva =0, afacturerpartage50 =0;
					List<double> _ttva = new List<double>();
					List<double> tva = new List<double>();
					if (reservations.Count > 0)
					{
						// Only the TTC total and the first category count are used from this call;
						// the returned text is not shown in this report.
						showstatforthesereservesposs(ref _ttva, ref tva, out totaltva, out totalttc, out afacturerpartage50, out totalht, reservations, ref totalnbs, ref totalamounts, catandcaps);
					}
					montantsoiree += totalttc;
					// Slot 0 of totalnbs is what this report counts as the number of places.
					count += (int)totalnbs[0];

					bigtotalttc += montantsoiree;
					bigtotalnbplaces += count;
					results.text += "\n<color=black>" + startcountdate.ToString("D");
					results.text += " Montant TTC=" + montantsoiree + ", Nb places=" + count + "</color>";

                    // The window ends move together, so each later window again spans 00:00:00 to
                    // 23:59:59 of the next day.
                    startcountdate += new TimeSpan(24, 0, 0);
					endcountdate += new TimeSpan(24, 0, 0);
				}
				results.text += "\n<color=blue>Total: ";
				results.text += " Montant TTC=" + bigtotalttc + ", Nb places=" + bigtotalnbplaces + "</color>";
			}
			inrefresh = false;
			yield break;
        }


		// One contract per person, filled only by reports 8 and 9 and read by the contract
		// generation at the end.
		List<contrat> contrats = new List<contrat>();
		for (i = 0; i < cloud.p_shows.Count; i++)
		{
			// The listed report types keep only shows dated within the filters, bounds included.
			if ( 
				(type.value == 0 || type.value == 1 || type.value == 2 || type.value == 4 || type.value == 5 || type.value == 6 || type.value == 8 || type.value == 9) 
				&& (cloud.p_shows[i].dt < startdate || cloud.p_shows[i].dt > enddate))
				continue;
			if (showfilter.text.Length > 0)
			{
				if (cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
			}
			if (roomfilter.text.Length > 0)
			{
				if (cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
			}
			spectacles.Add(cloud.p_shows[i].id);
			showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
			if (showids.Length == 0)
				showids = "showid IN (";
			else
				showids += ",";
			showids += cloud.p_shows[i].id.ToString();
		}
		// Report 0 stops here after the filtering, as does any report whose filters matched no
		// show.
		if (type.value == 0 || spectacles.Count == 0)
		{
			results.text += "\nAucun résultat!";
			inrefresh = false;
			yield break;
		}
		showids += ")";
		cloud.OnSuccess += this.ongrok;
		cloud.OnError += this.ongrerr;
		getresok = 0;
		yield return new WaitUntil(() => (cloud.getreserves2(showids, login.loginowner, true) >= 0));
		yield return new WaitUntil(() => (getresok != 0));
		if (getresok < 0)
			Debug.LogError("Erreur à la récupération de la liste des réservations");
		else
		{
			// People reports: the first pass collects each distinct person id that appears with an
			// accepted code on any kept show, the second pass prints one block per person, in
			// first-seen order.
			if (type.value == 4 || type.value == 8 || type.value == 9)
			{
				List<int> pids = new List<int>();
				for (i = 0; i < showposs.Count; i++)
                {
					int showpos = showposs[i];
					if (cloud.p_shows[showpos].peoples.Length > 0)
					{
						foreach (string s3 in cloud.p_shows[showpos].peoples.Split(';'))
						{
							string[] ss3 = s3.Split(':');
							// A show's peoples field holds entries separated by ';' and fields
							// separated by ':'. Field 0 is the person id, field 1 a code, field 2
							// an amount or percentage, field 3 a role. Entries with fewer than
							// five fields or a non-numeric id are skipped.
							if (ss3.Length >= 5 && int.TryParse(ss3[0], out int peopleid))
							{
								int peoplepos = cloud.getuserposfromid(peopleid);
								if (peoplepos >= 0 && peoplepos < cloud.p_users.Count)
								{
									if (int.TryParse(ss3[1], out int caccessoir))
									{
										// Codes 0 to 7 except 3 make a person appear in the
										// report; an unparsable code excludes the entry.
										if (caccessoir == 0 || caccessoir == 1 || caccessoir == 2 || caccessoir == 4 || caccessoir == 5 || caccessoir == 6 || caccessoir==7)
										{
											if (!pids.Contains(peopleid))
												pids.Add(peopleid);
										}
									}
								}
							}
						}
					}
                }
				// Per-person block; the totals and the last-day tracking are reset for each
				// person.
				for (j = 0; j < pids.Count; j++)
				{
					double totalheures = 0;
					double totalcachets = 0;
					// Remembers the calendar day of the last show already given hours under code
					// 6, so only the first such show of a day gets hours.
					int lastday = -1, lastmonth = -1, lastyear = -1;
					int peoplepos = cloud.getuserposfromid(pids[j]);
					if (type.value == 8 || type.value == 9)
						results.text += "\n\n" + (j+1).ToString() + " " + cloud.p_users[peoplepos].firstname + " " + cloud.p_users[peoplepos].lastname;
					else
						results.text += "\n\n<color=black>" + (j + 1).ToString() + " " + cloud.p_users[peoplepos].firstname + " " + cloud.p_users[peoplepos].lastname + "</color>";
					for (i = 0; i < showposs.Count; i++)
					{
						int showpos = showposs[i];
                        if (cloud.p_shows[showpos].peoples.Length > 0)
						{
							foreach (string s3 in cloud.p_shows[showpos].peoples.Split(';'))
							{
								string[] ss3 = s3.Split(':');
								if (ss3.Length >= 5 && int.TryParse(ss3[0], out int peopleid) && peopleid == pids[j])
								{
									// Report 4 lists each show of the person with the code's
									// wording and field 2; codes 0 and 5 print as a percentage,
									// codes 1, 2, 4, 6 and 7 as euro amounts.
									if (type.value == 4)
									{
										results.text += "\n<color=blue>" + cloud.p_shows[showpos].showname + " " + cloud.p_shows[showpos].dt.ToString(new CultureInfo("fr-FR")) + "</color>";
										int index = cloud.getuserposfromid(peopleid);
										if (index >= 0 && index < cloud.p_users.Count)
										{
											if (int.TryParse(ss3[1], out int caccessoireid))
											{
												if (caccessoireid == 0)
													results.text += "\n<color=purple>%(" + ss3[2] + ")</color>";

												if (caccessoireid == 1)
													results.text += "\n<color=purple>Forfait " + ss3[2] + "€</color>";

												if (caccessoireid == 2)
													results.text += "\n<color=purple>Cachet " + ss3[2] + "€</color>";

												if (caccessoireid == 4)
													results.text += "\n<color=purple>Groupé avec cachet précédent " + ss3[2] + "€</color>";

												if (caccessoireid == 5)
													results.text += "\n<color=purple>%(" + ss3[2] + ")</color>";

												if (caccessoireid == 6)
													results.text += "\n<color=purple>Cachet " + ss3[2] + "€</color>";

												if (caccessoireid == 7)
													results.text += "\n<color=purple>Cachet " + ss3[2] + "€</color>";
											}
										}
									}
									// Reports 8 and 9 print one fixed-width row per show: name 30,
									// internal id 20, room name 20 (blank when the room is not
									// found), date 30, then a 7-character hours column filled by
									// the switch below.
									if (type.value == 8 || type.value == 9)
									{
										results.text += "\n" + paded(cloud.p_shows[showpos].showname, 30);
										results.text += " " + paded(cloud.p_shows[showpos].internalid, 20);
										string roomname = "";
										int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
										if (roompos >= 0)
											roomname = cloud.p_rooms[roompos].name;
										results.text += " " + paded(roomname, 20);
										results.text += " " + paded(cloud.p_shows[showpos].dt.ToString(new CultureInfo("fr-FR")), 30);

										int index = cloud.getuserposfromid(peopleid);
										double cachets = 0, heures = 0;

										if (index >= 0 && index < cloud.p_users.Count)
										{
											if (int.TryParse(ss3[1], out int caccessoireid))
											{
                                                switch (caccessoireid)
                                                {
                                                    case 0: //%
														break;
                                                    case 1:
                                                        break;
                                                    // Code 2 gives 6 hours and half a cachet per show,
                                                    // and records the show in this person's contract.
                                                    case 2://Cachet
														{
															heures = 6;
															cachets = 0.5;
                                                            int ci = 0;
																for (; ci < contrats.Count; ci++)
																{
																	if (contrats[ci].peopleid == cloud.p_users[index].id)
																		break;
																}
																// Reaching the end of the loop means no contract
																// exists yet for this person; one is added, and ci
																// then equals its new index.
																if (ci == contrats.Count)
																{
																	contrat con = new contrat();
																	con.peopleid = cloud.p_users[index].id;
																	con.showids = new List<int>();
																	con.heurespershows = new List<double>();
																	con.type = 0;
																	// Field 3 equal to "Comédien" makes a type 0
																	// contract; any other role makes type 1, which
																	// selects the other template file later.
																	if (ss3[3] == "Comédien")
																		con.type = 0;
																	else
																		con.type = 1;
																	contrats.Add(con);
																}
																contrats[ci].showids.Add(cloud.p_shows[showpos].id);
																contrats[ci].totalcachets += cachets;
																contrats[ci].totalheures += heures;
																contrats[ci].heurespershows.Add(heures);
														}
														break;
                                                    case 3:
                                                        break;
                                                    case 4:
                                                        break;
                                                    case 5:
                                                        break;
                                                    case 6://Cachet
														{
															// Code 6 gives 4 hours only to the first show of a
															// calendar day for this person; later shows that day
															// add 0 hours but are still recorded in the
															// contract. No cachet is added.
															if (lastday != cloud.p_shows[showpos].dt.Day || lastmonth!= cloud.p_shows[showpos].dt.Month|| lastyear != cloud.p_shows[showpos].dt.Year)
															{
																lastday = cloud.p_shows[showpos].dt.Day;
																lastmonth = cloud.p_shows[showpos].dt.Month;
																lastyear = cloud.p_shows[showpos].dt.Year;
																heures = 4 ;
															}
															int ci = 0;
															for (; ci < contrats.Count; ci++)
															{
																if (contrats[ci].peopleid == cloud.p_users[index].id)
																	break;
															}
															if (ci == contrats.Count)
															{
																contrat con = new contrat();
																con.peopleid = cloud.p_users[index].id;
																con.showids = new List<int>();
																con.heurespershows = new List<double>();
																con.type = 0;
																if (ss3[3] == "Comédien")
																	con.type = 0;
																else
																	con.type = 1;
																contrats.Add(con);
															}
															contrats[ci].showids.Add(cloud.p_shows[showpos].id);
															contrats[ci].totalcachets += cachets;
															contrats[ci].totalheures += heures;
															contrats[ci].heurespershows.Add(heures);
														}
														break;
                                                    case 7://Cachet
                                                        {
															// Code 7 gives 3 hours per show and no cachet, and
															// records the show in the contract like the other
															// paid codes.
															heures = 3;
															int ci = 0;
															for (; ci < contrats.Count; ci++)
															{
																if (contrats[ci].peopleid == cloud.p_users[index].id)
																	break;
															}
															if (ci == contrats.Count)
															{
																contrat con = new contrat();
																con.peopleid = cloud.p_users[index].id;
																con.showids = new List<int>();
																con.heurespershows = new List<double>();
																con.type = 0;
																if (ss3[3] == "Comédien")
																	con.type = 0;
																else
																	con.type = 1;
																contrats.Add(con);
															}
															contrats[ci].showids.Add(cloud.p_shows[showpos].id);
															contrats[ci].totalcachets += cachets;
															contrats[ci].totalheures += heures;
															contrats[ci].heurespershows.Add(heures);
                                                        }
														break;
													default:
														break;
                                                }
											}
											// Fills the hours column. Example: code 2 prints "6.00
											// H" and adds 6 hours and 0.5 cachet to the person's
											// totals. Codes 0, 1 and 5 print a label instead, and
											// 3 and 4 leave the column empty.
											switch (caccessoireid)
											{
												case 2:
												case 6:
												case 7:
													// A code 6 show on a day that already had hours
													// shows an empty column instead of "0.00 H".
													results.text += " " + paded(heures == 0 ? "" : heures.ToString("0.00 H"), 7);
													totalheures += heures;
													totalcachets += cachets;
													break;
												case 0:
													results.text += " " + paded("%", 7);
													break;
												case 1:
													results.text += " " + paded("forfait", 7);
													break;
												case 5:
													results.text += " " + paded("% d100%", 7);
													break;
											}
										}
									}
								}
							}
						}
                    }
					// Per-person totals are printed only when non-zero, so people paid only by
					// percentage or flat fee get no total lines.
					if(totalheures>0)
						results.text += "\nHeures totales: " + totalheures.ToString("0.00");

					if (totalcachets > 0)
						results.text += "\nTotal cachets: " + totalcachets.ToString("0.0");
				}
				//end of persons
			}

			// Payment-method report: it sums each reservation's payments per method, for each show
			// and overall, and prints only methods whose sum is non-zero.
			if (type.value == 2)
			{
				getgpmok = 0;
				yield return new WaitUntil(() => (cloud.getpms(login.loginowner) >= 0));
				cloud.OnSuccess += this.ongpmok;
				cloud.OnError += this.ongpmerr;
				yield return new WaitUntil(() => (getgpmok != 0));
				if (getgpmok < 0)
					Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");
				else
				{
					// Indexed like cloud.p_pms, so slot j2 holds the takings for the method at
					// that position across all shown shows.
					double[] totalrecettes = new double[cloud.p_pms.Count];
					double totalrecettesall = 0;
					// Replaces the placeholder text and anything written earlier with the show
					// count header.
					results.text = showposs.Count.ToString() + " spectacle(s)\n";
					for (i = 0; i < showposs.Count; i++)
					{
						results.text += "\n\n<color=black>" + (i + 1).ToString() + " " + fullshowname(showposs[i]) + "</color>";
						List<int> reservations = new List<int>();
						List<uint> totalnbs = new List<uint>();
						List<double> totalamounts = new List<double>();
						string catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
						string[] _catandcapsarr = catandcaps.Split(';');
						// A show with no category list gets only its title line and adds nothing
						// to the totals.
						if (catandcaps.Length > 0)
						{
							for (j = 0; j < _catandcapsarr.Length; j++)
							{
								totalamounts.Add(0);
								totalnbs.Add(0);
							}
							for (j = 0; j < cloud.p_reserves.Count; j++)
							{
								if (cloud.p_shows[showposs[i]].id != cloud.p_reserves[j].showid)
									continue;
								reservations.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
							}
							int j2;
							double[] showamounts = new double[cloud.p_pms.Count];
							double showamount = 0;
							for (j = 0; j < reservations.Count; j++)
							{
								// The tpayd field holds payments separated by ';', each with
								// '$'-separated fields; field 0 is the amount and field 1 the
								// payment method id. Entries with fewer than four fields are
								// ignored.
								foreach (string s2 in cloud.p_reserves[reservations[j]].tpayd.Split(';'))
								{
									string[] ss2 = s2.Split('$');
									if (ss2.Length >= 4)
									{
										double amount = 0;
										// A comma decimal separator is turned into a dot before
										// parsing with the invariant culture; an unparsable amount
										// counts as 0.
										double.TryParse(ss2[0].Replace(',', '.'), NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out amount);
										int paymentid = -1;
										int.TryParse(ss2[1], out paymentid);
										// Linear search for the method's position; an unknown id
										// is logged and its amount is left out of every total.
										for (j2 = 0; j2 < cloud.p_pms.Count; j2++)
										{
											if (paymentid == cloud.p_pms[j2].id)
												break;
										}
										if (j2 == cloud.p_pms.Count)
											Debug.LogError("Identifiant de méthode de paiement introuvable");
										else
										{
											showamounts[j2] += amount;
											showamount += amount;
											totalrecettes[j2] += amount;
											totalrecettesall += amount;
										}
									}
								}
							}
                            for (j2 = 0; j2 < cloud.p_pms.Count; j2++)
							{
								if (showamounts[j2] != 0)
								{
									// A method with a fixedvalue of 0 is shown as a plain amount;
									// otherwise the total is expected to be a whole number of
									// fixed-value units.
									if (cloud.p_pms[j2].fixedvalue == 0)
									{
										results.text += "\r\n" + cloud.p_pms[j2].title + " " + showamounts[j2].ToString("0.00€");
									}
									else
									{
										// Compares in whole cents. Example: fixedvalue 6.50 and
										// total 19.50 gives 1950 % 650 = 0, printed as
										// "3x6.50=19.50€"; a total of 20.00 gives 2000 % 650 = 50,
										// so it is flagged in red.
										if (Math.Round(showamounts[j2] * 100) % Math.Round(cloud.p_pms[j2].fixedvalue * 100) == 0)
										{
											results.text += "\r\n" + cloud.p_pms[j2].title + " " + Math.Round(showamounts[j2] / cloud.p_pms[j2].fixedvalue) + "x" + cloud.p_pms[j2].fixedvalue.ToString("0.00") + "=" + showamounts[j2].ToString("0.00€");
										}
										else
										{
											results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
											results.text += "\r\n" + cloud.p_pms[j2].title + " " + showamounts[j2].ToString("0.00€") + "</color>";
										}
									}
								}
							}
							results.text += "\n\r*** Total: " + showamount.ToString("0.00€");
						}
					}
					// The grand totals block is shown only when more than one show was reported,
					// since otherwise it would repeat the show's own totals.
					if(showposs.Count>1)
					{ 
						results.text += "\n\nTotaux pour l'ensemble des spectacles sélectionnés";
						int j2;
						for (j2 = 0; j2 < cloud.p_pms.Count; j2++)
						{
							if (totalrecettes[j2] != 0)
							{
								if (cloud.p_pms[j2].fixedvalue == 0)
								{
									results.text += "\r\n" + cloud.p_pms[j2].title + " " + totalrecettes[j2].ToString("0.00€");
								}
								else
								{
                                    if (Math.Round(totalrecettes[j2] * 100) % Math.Round(cloud.p_pms[j2].fixedvalue * 100) == 0)
                                    {
                                        results.text += "\r\n" + cloud.p_pms[j2].title + " " + Math.Round(totalrecettes[j2] / cloud.p_pms[j2].fixedvalue) + "x" + cloud.p_pms[j2].fixedvalue.ToString("0.00") + "=" + totalrecettes[j2].ToString("0.00€");
                                    }
                                    else
                                    {
                                        results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
										results.text += "\r\n" + cloud.p_pms[j2].title + " " + totalrecettes[j2].ToString("0.00€") + "</color>";
                                    }
                                }
							}
						}

						results.text += "\n\r*** Total: " + totalrecettesall.ToString("0.00€");
					}
				}
			}

			// Ticket statistics: each show gets the text from showstatforthesereservesposs, and
			// its totals feed the global sums. Types 5 and 6 ask for the place-only breakdown with
			// the split and fee lines.
			if (type.value == 1 || type.value == 5 || type.value == 6)
			{
				results.text = showposs.Count.ToString() + " spectacle(s)\n";
				for (i = 0; i < showposs.Count; i++)
				{
					results.text += "\n<color=black>" + (i + 1).ToString() + " " + fullshowname(showposs[i]) + "</color>\n";
					List<int> reservations = new List<int>();
					List<uint> totalnbs = new List<uint>();
					List<double> totalamounts = new List<double>();
					string catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
					string[] _catandcapsarr = catandcaps.Split(';');

					if (catandcaps.Length > 0)
													{
						int j2;
						for (j2 = 0; j2 < _catandcapsarr.Length; j2++)
						{
							totalamounts.Add(0);
							totalnbs.Add(0);
						}
						for (j = 0; j < cloud.p_reserves.Count; j++)
						{
							if (cloud.p_shows[showposs[i]].id != cloud.p_reserves[j].showid)
								continue;
							reservations.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
						}

						double totalht = 0, totalttc = 0, totaltva =0, afacturerpartage50 =0 ;
						List<double> _ttva = new List<double>();
						List<double> tva = new List<double>();
						// The show's author rights rate, fees and astpcnv rate are passed through,
						// and the place-only flag is set only for types 5 and 6; the method fills
						// _ttva and tva with this show's per-rate VAT.
						results.text += showstatforthesereservesposs(ref _ttva, ref tva, out totaltva, out totalttc,out  afacturerpartage50, out totalht, reservations, ref totalnbs, ref totalamounts, _catandcapsarr, false, cloud.p_shows[showposs[i]].dauteur, 0, (type.value == 5 || type.value == 6), cloud.p_shows[showposs[i]].frais, cloud.p_shows[showposs[i]].astpcnv);
						// Merges this show's per-rate VAT into the global lists, matching rates by
						// exact double equality.
						for (j2 = 0; j2 < _ttva.Count; j2++)
						{
							int k = _bigtotalttva.IndexOf(_ttva[j2]);
							if (k < 0)
							{
								_bigtotalttva.Add(_ttva[j2]);
								_bigtotaltva.Add(tva[j2]);
							}
							else
							{
								_bigtotaltva[k] += tva[j2];
							}
						}
						bigtotaltva += totaltva;
						bigtotalafacturer += afacturerpartage50;
						bigtotalht += totalht;
						bigtotalttc += totalttc;
						// Slot 0 of the category counts is what is used as the place count in the
						// averages.
						bigtotalnbplaces += (int)totalnbs[0];
					}
				}
            }
			// Only the place-only reports (5, 6) produce a non-zero amount to invoice, since
			// showstatforthesereservesposs leaves it at 0 otherwise.
			if (bigtotalafacturer > 0)
			{
				results.text += "\n<color=black>Total global à facturer HT: " + bigtotalafacturer.ToString("0.00") + "€</color>";
			}
			// Report 5 shows only the invoice total; the other reports get the averages and global
			// totals.
			if (type.value != 5) { 
				if (bigtotalht > 0 && showposs.Count>0)
				{
					// Integer division: 25 places over 2 shows prints 12.
					results.text += "\n<color=black>Moyenne nombre de places par spectacle: " + (bigtotalnbplaces / showposs.Count).ToString() + "</color>";
				}
				if (bigtotalht > 0)
				{
					results.text += "\n<color=black>Total global HT: " + bigtotalht.ToString("0.00") + "€</color>";
					// HT and TTC averages divide by the place count; their guards check only the
					// money totals, not the place count.
					results.text += "\n<color=black>Moyenne prix des places HT: " + (bigtotalht / bigtotalnbplaces).ToString("0.00") + "€</color>";
					results.text += "\n<color=black>Moyenne ca HT par spectacle: " + (bigtotalht / showposs.Count).ToString("0.00") + "€</color>";
				}
				if (bigtotalttc > 0)
				{
					results.text += "\n<color=black>Total global TTC: " + bigtotalttc.ToString("0.00") + "€</color>";
					results.text += "\n<color=black>Moyenne prix des places TTC: " + (bigtotalttc / bigtotalnbplaces).ToString("0.00") + "€</color>";
					results.text += "\n<color=black>Moyenne ca TTC par spectacle: " + (bigtotalttc / showposs.Count).ToString("0.00") + "€</color>";
				}
				if (bigtotaltva > 0)
				{
					results.text += "\n<color=black>Total global TVA : " + bigtotaltva.ToString("0.00") + "€</color>";
				}
				if (_bigtotalttva.Count > 0)
				{
					for (j = 0; j < _bigtotalttva.Count; j++)
					{
						results.text += "\nTotal global tva à " + _bigtotalttva[j].ToString("0.00") + "% " + _bigtotaltva[j].ToString("0.00") + "€";
					}
				}
			}
            results.text += "\nFait!";
        }
		// Contract generation: each contract collected by the report 9 pass becomes one JSON data
		// file plus one JSON file of the person's record, handed to an external program with a
		// template chosen by contract type.
		if (type.value == 9)
		{
			for (int k = 0; k < contrats.Count; k++)
			{
				topdf ptopdf = new topdf();
				// Fixed amount per cachet used in both the cachet line and the total line.
				// Example: 2.5 cachets gives "2.5 cachets de 118 euros bruts" and a total of 295.
				double cout = 118;
				ptopdf.type = contrats[k].type;
				ptopdf.LISTECACHETETMONTANT = "- " + contrats[k].totalcachets.ToString() + " cachets de "+ cout.ToString()+ " euros bruts,";
				ptopdf.TOTALCACHETETMONTANT = "- Soit un total de " + (contrats[k].totalcachets* cout).ToString() + " euros.";
				ptopdf.DATEDUJOUR = System.DateTime.Now.ToShortDateString();
				// The first recorded show seeds the name list and the min/max dates, so the loop
				// below only adds other names and widens the range.
				j = cloud.getshowposfromid(contrats[k].showids[0]);
				DateTime mindt = cloud.p_shows[j].dt;
				DateTime maxdt = cloud.p_shows[j].dt;
				ptopdf.LISTENOMSPECTACLESAVECNUMEROOBJETS = "- " + cloud.p_shows[j].showname+ "  (n° d’objet :" + cloud.p_shows[j].internalid + ")";
				List<string> _nomsspectacles = new List<string>();
				_nomsspectacles.Add(ptopdf.LISTENOMSPECTACLESAVECNUMEROOBJETS);
				// The venues are listed in the loop below.
				ptopdf.LISTELIEUXREPRESENTATION = "";
				List<string> _lieuxrepresentation = new List<string>();

				//On tri les représentations par ordre chronlogique
				for (i=0; i < contrats[k].showids.Count-1; i++)
				{
					// One pass of adjacent swaps over the contract's shows; each swap moves a show
					// id and its hours together, so showids and heurespershows stay aligned index
					// by index.
					int pos1 = cloud.getshowposfromid(contrats[k].showids[i]);
					int pos2 = cloud.getshowposfromid(contrats[k].showids[i+1]);
					if (cloud.p_shows[pos1].dt>cloud.p_shows[pos2].dt)
					{
						//echangeons les spectacles
						int spect = contrats[k].showids[i];
						contrats[k].showids[i] = contrats[k].showids[i + 1];
						contrats[k].showids[i+1] = spect;
						//et les heures
						double heures = contrats[k].heurespershows[i];
						contrats[k].heurespershows[i] = contrats[k].heurespershows[i + 1];
						contrats[k].heurespershows[i + 1] = heures;
					}
				}

				ptopdf.LISTESEMAINESAVECHEURES = "";
				// Starts from the date part of the first show in the list and then steps back to
				// Monday; a show on a Wednesday starts the week two days earlier.
				DateTime debutsem = cloud.p_shows[cloud.getshowposfromid(contrats[k].showids[0])].dt.Date;
				// Steps back to the Monday of the first show's week, at midnight.
				while (debutsem.DayOfWeek != DayOfWeek.Monday)
				{
					// Subtracts whole days so debutsem stays at midnight.
					debutsem -= new System.TimeSpan(1, 0, 0, 0);
				}
				// One line per week that has hours, from Monday to Sunday, until the week start
				// passes the last listed show's date; weeks with no hours produce no line.
				do
				{
					double totheures = 0;
					for (int m = 0; m < contrats[k].showids.Count; m++)
					{
						// A week counts shows from Monday 00:00 up to, but not including, the next
						// Monday 00:00.
						if (cloud.p_shows[cloud.getshowposfromid(contrats[k].showids[m])].dt >= debutsem
							&&
							cloud.p_shows[cloud.getshowposfromid(contrats[k].showids[m])].dt < (debutsem + new System.TimeSpan(7,0,0,0)))
						{
							totheures += contrats[k].heurespershows[m];
						}
					}
					if (totheures > 0)
					{
						if (ptopdf.LISTESEMAINESAVECHEURES.Length > 0)
							ptopdf.LISTESEMAINESAVECHEURES += "\r\n";
						ptopdf.LISTESEMAINESAVECHEURES += "Semaine du " + debutsem.ToLongDateString() + " au " + (debutsem + new System.TimeSpan(6, 0, 0, 0)).ToLongDateString();
						ptopdf.LISTESEMAINESAVECHEURES += " : " + totheures.ToString() + " heures";
					}
					debutsem += new System.TimeSpan(7, 0, 0, 0);
				} while (debutsem < cloud.p_shows[cloud.getshowposfromid(contrats[k].showids[contrats[k].showids.Count - 1])].dt);

				// Collects each distinct venue (name plus postal address) and each distinct show
				// line, in list order, and finds the earliest and latest show dates for the
				// contract period.
				for (i = 0; i<contrats[k].showids.Count; i++)
				{
					j = cloud.getshowposfromid(contrats[k].showids[i]);
					int roompos = cloud.getroomposfromid(cloud.p_shows[j].room);
					if (roompos >= 0)
					{
						string lieu = cloud.p_rooms[roompos].name + " " + cloud.p_rooms[roompos].postaladdress;
						if (!_lieuxrepresentation.Contains(lieu))
						{
							_lieuxrepresentation.Add(lieu);
							ptopdf.LISTELIEUXREPRESENTATION += "\r\n" + lieu;
						}
					}

					string newcon = "- " + cloud.p_shows[j].showname + "  (n° d’objet :" + cloud.p_shows[j].internalid + ")";
					if (!_nomsspectacles.Contains(newcon))
					{
						_nomsspectacles.Add(newcon);
						ptopdf.LISTENOMSPECTACLESAVECNUMEROOBJETS += "\r\n" + newcon;
					}
					if (mindt > cloud.p_shows[j].dt)
						mindt = cloud.p_shows[j].dt;
					if (maxdt < cloud.p_shows[j].dt)
						maxdt = cloud.p_shows[j].dt;
				}
				// Engagement and start dates are both the earliest show date; the end date is the
				// latest one, in the short format of the current culture.
				ptopdf.DATEENGAGEMENT = mindt.ToShortDateString();
				ptopdf.DATEFINCONTRAT = maxdt.ToShortDateString();
				ptopdf.DATEDEBUTCONTRAT = ptopdf.DATEENGAGEMENT;
				// The total hours of all the contract's shows are written as a monthly figure.
				ptopdf.TOTALHEURESPARMOIS = contrats[k].totalheures.ToString() + " heures par mois";
				int userpos = cloud.getuserposfromid(contrats[k].peopleid);
				//On controle si on a le titre, nationilité, numéro ss date et lieu de naissance
				if (cloud.p_users[userpos].titre.Length==0)
				{
					// Missing personal fields only add red warnings to the report; the contract
					// files are still written and the program still started.
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname+" "+ cloud.p_users[userpos].lastname+": Titre non documenté</color>";
				}
				if (cloud.p_users[userpos].nationalite.Length == 0)
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Nationalité non documentée</color>";
				}
				if (cloud.p_users[userpos].numss.Length == 0)
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro sécurité sociale non documenté</color>";
				}
				if (cloud.p_users[userpos].numcongesspectacle.Length == 0)
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro congés spectacle non documenté</color>";
				}
				if (cloud.p_users[userpos].datenaissance.Year == 1990 )
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Date de naissance non documentée</color>";
				}
				if (cloud.p_users[userpos].lieunaissance.Length == 0)
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Lieu de naissance non documenté</color>";
				}
				if (cloud.p_users[userpos].postaladd.Length == 0)
				{
					results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Adresse postale non documentée</color>";
				}

				// The person's record is written as JSON to a new temp file; append mode on a
				// fresh empty temp file leaves one line of JSON.
				string people = UnityEngine.JsonUtility.ToJson(cloud.p_users[userpos]);
				string peopletempfile = Path.GetTempFileName();
				var writer = new StreamWriter(peopletempfile, true);
				writer.WriteLine(people);
				writer.Close();

				//Envoyons à pdf.exe pour transformation en pdf.
				string s = UnityEngine.JsonUtility.ToJson(ptopdf);
				// The contract fields go to a second temp file; the field names of topdf become
				// the JSON keys the external program receives.
				string tempfile = Path.GetTempFileName();
				var writer2 = new StreamWriter(tempfile, true);
				writer2.WriteLine(s);
				writer2.Close();

				// The program and both templates are read from the streaming assets folder with
				// backslash separators.
				string pdfpath = Application.streamingAssetsPath + "\\Release\\net8.0\\pdf.exe";
				string contratpath = "";
				if (ptopdf.type == 0)
				{
					contratpath = Application.streamingAssetsPath + "\\Release\\net8.0\\contratcomedien.txt";
				}
				else
				{
					contratpath = Application.streamingAssetsPath + "\\Release\\net8.0\\contratregisseur.txt";
				}

				// Arguments are, in order, the person file, the template and the contract data
				// file, each wrapped in quotes so paths with spaces stay single arguments.
				string arguments = "\"" + peopletempfile + "\" \"" + contratpath + "\" \"" + tempfile + "\"";
				System.Diagnostics.Process.Start(pdfpath, arguments);
			}

		}
		// Clears the flag for paths that reach the end, including reports 2, 4, 8 and 9 and a
		// failed reservation fetch.
		inrefresh = false;
    }
    /// <summary>
    /// Aggregates the given reservation positions into ticket, category and VAT figures and returns
    /// them as display text. It adds into the caller's totalnbs, totalamounts, _ttva and tva lists
    /// and reports HT, TTC and VAT totals through the out parameters. With onlyplace it also
    /// deducts astpcnv and author rights and halves the result into afacturerpartage50, which is 0
    /// otherwise.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> _ttva, ref List<double> tva, out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts, string[] catandcaps, bool nortf = false, double droits = 0, double prcdu = 0, bool onlyplace = false, double frais = 0, double astpcnv = 0)
    {
		string ret = "";
		int i, j, k;

		List<string> prices = new List<string>();
		List<double> _prices = new List<double>();
        List<uint> _nbprices = new List<uint>();
        List<double> tvas = new List<double>();
        bool portionremboursee = false;
        for (j = 0; j < reserveposs.Count; j++)
		{
			List<uint> nbs = new List<uint>();
			List<double> atc = new List<double>();
			List<double> tvs = new List<double>();
			List<uint> nbtpc = new List<uint>();
			int i_reserve = reserveposs[j];
			// Positions beyond the reservation list are skipped instead of throwing.
			if (i_reserve >= cloud.p_reserves.Count)
				continue;
			string[] showprices = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[i_reserve].showid)].prices.Split(';');

			string[] tvss = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[i_reserve].showid)].tva.Split(';');

			// The first call fills nbs and atc per category and nbtpc per price index; these feed
			// the category totals and the per-price ticket counts.
			reservelist.toplacestr(cloud, cloud.p_reserves[i_reserve].showid, cloud.p_reserves[i_reserve].types, ref nbs, ref tvs, ref atc, ref nbtpc, cloud.p_reserves[i_reserve].printed, cloud.p_reserves[i_reserve].refunded, true, true,false,onlyplace);


			List<uint> nbr = new List<uint>();
			List<double> atr = new List<double>();
			List<double> tvr = new List<double>();
			List<uint> nbt = new List<uint>();
			// The second call, with the other flag combination, is used only for its returned
			// text; any non-empty result marks that refunds exist.
			string portionrembouseestr = reservelist.toplacestr(cloud, cloud.p_reserves[i_reserve].showid, cloud.p_reserves[i_reserve].types, ref nbr, ref tvr, ref atr, ref nbt, cloud.p_reserves[i_reserve].printed,cloud.p_reserves[i_reserve].refunded, true,false,true,onlyplace);
			// totalamounts and totalnbs must already hold at least as many slots as toplacestr
			// puts in nbs, or this indexing throws.
			for (i = 0; i < nbs.Count; i++)
			{
				totalamounts[i] += atc[i];
				totalnbs[i] += nbs[i];
			}
			if (portionrembouseestr.Length>0)
			{
				portionremboursee = true;
            }
			for (i = 0; i < nbtpc.Count; i++)
			{
				if (nbtpc[i] > 0)
				{
					// A show's prices field holds ';'-separated entries with ':'-separated fields:
					// field 0 the label, field 1 the price, field 3 an index into the show's tva
					// list. Entries whose index or values do not parse are left out.
					string s = showprices[i].Split(':')[0];
					double p;
					int ptva;
					if (int.TryParse(showprices[i].Split(':')[3], out ptva) && ptva>=0 && ptva<tvss.Length && double.TryParse(showprices[i].Split(':')[1].Replace(',', '.'), NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out p))
					{
						double tv = 0;
						if(ptva<tvss.Length && double.TryParse(tvss[ptva].Replace(',', '.'), NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tv))
						{
							// Tickets are grouped by label, price and rate together, so the same
							// label at two prices gives two lines.
							for (k = 0; k < prices.Count; k++)
							{
								if (prices[k] == s && _prices[k] == p && tvas[k]==tv)
									break;
							}
							if (k == prices.Count)
							{
								prices.Add(s);
								_prices.Add(p);
								_nbprices.Add(0);
								tvas.Add(tv);
							}
							_nbprices[k] += nbtpc[i];
						}
					}
				}
			}
		}
		// The refund notice is shown once, whatever the number of reservations with refunds.
		if (portionremboursee)
		{
			if (!nortf)
			{
				ret += "<color=red>";
			}
			ret += "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
			if (!nortf)
			{
				ret += "</color>";
			}
		}
		// nortf false wraps each section in color tags; true gives plain text.
		if (!nortf)
		{
			ret += "<color=#008000ff>";
		}
		// The distinct VAT rates, in first-seen order, with TTC and VAT sums per rate at the same
		// index.
		List<double> tauxtva = new List<double>();
		List<double> ttcpertva = new List<double>();
		List<double> tvapertva = new List<double>();
		for (i=0; i<prices.Count; i++)
				{
			if (!tauxtva.Contains(tvas[i]))
			{
				tauxtva.Add(tvas[i]);
				tvapertva.Add(0);
				ttcpertva.Add(0);
			}
		}
		for (i = 0; i < prices.Count; i++)
		{
			if (_nbprices[i] > 0)
			{
				ret += "\n" + _nbprices[i].ToString() + " Ticket(s) " + prices[i] + " " + _prices[i].ToString() + "€ Tva " + tvas[i].ToString() + "%";
				for(j=0; j<tauxtva.Count; j++)
				{
					if (tauxtva[j]==tvas[i])
					{
						// The TTC per rate is rebuilt as price times count from the price list,
						// not taken from the amounts toplacestr returned.
						ttcpertva[j]+= _prices[i]* _nbprices[i];
					}
				}
			}
		}
		for (k = 0; k < tauxtva.Count; k++)
		{
			// Splits TTC at the given rate. Example: 110 TTC at 10% gives 100 HT and 10 VAT.
			double remiseht = ttcpertva[k] / (1 + tauxtva[k] / 100);
			double remisetva = ttcpertva[k] - remiseht;
			// The VAT part is what remains of the TTC after taking out HT.
			tvapertva[k] = remisetva;
		}
		if (!nortf)
		{
			ret += "</color>";
			ret += "<color=purple>";
		}
		// One line per category with a count, using field 0 of the matching catandcaps entry as
		// the name; the average is amount divided by count.
		for (j = 0; j < totalnbs.Count; j++)
		{
			if (totalnbs[j] > 0)
			{
				string[] ss = catandcaps[j].Split(':');
				ret += "\n" + totalnbs[j].ToString() + " " + ss[0] + " " + totalamounts[j].ToString("0.00") + "€ Moyenne prix:" + (totalamounts[j] / totalnbs[j]).ToString("0.00") + "€";
			}
		}
		if (!nortf)
		{
			ret += "</color>";
			ret += "<color=#808000ff>";
		}
		double totalttc2 = 0;
		double totalht2 = 0;
		double totaltva2 = 0;
		for (k = 0; k < tauxtva.Count; k++)
		{
			// Rates that took nothing are left out of the HT/TTC/TVA totals and of _ttva.
			if (ttcpertva[k] > 0)
			{
				totalttc2 += ttcpertva[k];
				double htexhtva = ttcpertva[k] / (1 + tauxtva[k] / 100.0);
				totalht2 += htexhtva;
				totaltva2 += tvapertva[k];
				ret += "\nTva à " + tauxtva[k].ToString("0.00") + "% HT:" + htexhtva.ToString("0.00") + " TVA:" + tvapertva[k].ToString("0.00") + "€ TTC:" + ttcpertva[k].ToString("0.00") + "€";
				// Finds the caller's slot for this rate or appends one, then adds this call's VAT,
				// so repeated calls accumulate per rate.
				for (j=0; j<_ttva.Count; j++)
                {
					if (_ttva[j] == tauxtva[k])
						break;
                }
				if (j == _ttva.Count)
				{
					_ttva.Add(0);
					tva.Add(0);
				}
				_ttva[j] = tauxtva[k];
				tva[j] += tvapertva[k];
			}
		}
		if (!nortf)
		{
			ret += "</color>";
		}
		// totalht holds the full HT here so the deductions below start from it.
		totalht = totalht2;
		ret+= "\nTotaux HT:" + totalht2.ToString("0.00") + "€ TTC:" + totalttc2.ToString("0.00") + "€ TVA:" + totaltva2.ToString("0.00")+"€";
		double droitsdauteurs = 0, partsdelastpcnv = 0;
		afacturerpartage50 = 0;
		// Example: HT 100, TTC 110, astpcnv 3.5 and droits 10. astpcnv takes 3.5 of HT and author
		// rights take 11 of TTC, so 100 - 14.5 = 85.5, halved to 42.75, and fees of 20 give 62.75
		// to invoice.
		if (onlyplace)
		{
			if (astpcnv > 0)
			{
				partsdelastpcnv = totalht * astpcnv / 100;
				ret += "\nAstp Cnv " + astpcnv.ToString() + "% calculé sur total HT: " + partsdelastpcnv.ToString("0.00") + "€";
				if (droits == 0)
				{
					ret += "\nTotaux HT-astpcnv: " + (totalht - partsdelastpcnv).ToString("0.00") + "€";
				}
				totalht = totalht - partsdelastpcnv;
			}
			if (droits > 0)
			{
				droitsdauteurs = totalttc2 * droits / 100;
				ret += "\nDroits d'auteur " + droits.ToString() + "% calculé sur total TTC: " + droitsdauteurs.ToString("0.00") + "€";
                if (astpcnv == 0)
                {
					ret += "\nTotaux HT-droits d'auteurs: " + (totalht - droitsdauteurs).ToString("0.00") + "€";
				}
				totalht = totalht2 - droitsdauteurs;
			}
			if (astpcnv > 0 && droits>0)
            {
				totalht = totalht2 - (droitsdauteurs + partsdelastpcnv);
				ret += "\nTotaux HT-(droits d'auteurs+astpcnv): " + (totalht2 - droitsdauteurs - partsdelastpcnv).ToString("0.00") + "€";
			}
			// The halved amount is the 50% share; fees, when present, are added on top of it but
			// not halved.
			totalht = totalht / 2;
			afacturerpartage50 = totalht;
			if (frais > 0)
			{
				ret += "\nPour info, si partage (50%): " + (totalht).ToString("0.00") + "€" + " +" + (frais).ToString("0.00") + "€ (frais) = " + (totalht + frais).ToString("0.00") + "€";
				afacturerpartage50 = totalht + frais;
			}
			else
			{
				ret += "\nPour info, si partage (50%): " + (totalht).ToString("0.00") + "€";
				afacturerpartage50 = totalht;
			}
		}
		// The reductions above only affect the text and afacturerpartage50; the caller always gets
		// the full HT back.
		totalht = totalht2;
		ret += "\n";
		totalttc = totalttc2;
		totaltva = totaltva2;
		return ret;
    }
    /// <summary>
    /// Show label of name, room short name and date in French format; it looks up the room by id
    /// and indexes p_rooms with the result.
    /// </summary>
    private string fullshowname(int pos)
	{
		pcloud.p_show S = cloud.p_shows[pos];
		return S.showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(S.room)]) + " " + S.dt.ToString(new CultureInfo("fr-FR"));
	}

	/// <summary>
	/// Contract data serialized by JsonUtility for the external program; its public field names are
	/// the JSON keys, so renaming one changes the file it reads.
	/// </summary>
	private class topdf
	{
		public int type;

		public string DATEENGAGEMENT;
		public string DATEDUJOUR;
		public string LISTENOMSPECTACLESAVECNUMEROOBJETS;
		public string DATEDEBUTCONTRAT;
		public string DATEFINCONTRAT;
		public string LISTELIEUXREPRESENTATION;
		public string LISTECACHETETMONTANT;
		public string TOTALCACHETETMONTANT;
		public string TOTALHEURESPARMOIS;
		public string LISTESEMAINESAVECHEURES;

	}
	/// <summary>
	/// Per-person accumulator for report 9, built while walking the shows. showids and
	/// heurespershows grow together and must keep the same length and order.
	/// </summary>
	private class contrat
	{
		public int type;// 0=com, 1=régie
		public int peopleid;
		public List<int> showids;
		public double totalcachets;
		public double totalheures;
		public List<double> heurespershows;
	}

	/// <summary>
	/// Room text used in show labels; only the short name is used.
	/// </summary>
	string getroominfos(pcloud.p_room R)
	{
		return R.shortname;
	}


	/// <summary>
	/// Starts a refresh once a request is pending, none is running and more than 1000 ms passed
	/// since the last refresh call; TickCount is compared by difference.
	/// </summary>
	void Update()
	{
		if (pleaserefresh && !inrefresh && System.Environment.TickCount - pleaserefreshtime > 1000)
		{
			pleaserefresh = false;
			inrefresh = true;
			StartCoroutine(dorefresh());
		}
	}
	/// <summary>
	/// Loads the scene at build index 1.
	/// </summary>
	public void onback()
	{ 
		SceneManager.LoadScene(1);
	}

	/// <summary>
	/// Only records the request; calling it again within the second restarts the wait, so quick
	/// filter edits lead to a single refresh.
	/// </summary>
	public void refresh()
	{
		pleaserefresh = true;
		pleaserefreshtime = System.Environment.TickCount;
	}
	/// <summary>
	/// Fills the date filters with today from 00:00:00 to 23:59:59 in French format and requests a
	/// first refresh; enddatefilter is assumed set whenever startdatefilter is.
	/// </summary>
	void Start()
	{
		if (startdatefilter != null)
		{
			DateTime dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
			startdatefilter.text = dt1.ToString(new CultureInfo("fr-FR"));
			dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
			enddatefilter.text = dt1.ToString(new CultureInfo("fr-FR"));
			refresh();
		}
	}
}
