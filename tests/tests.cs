/*
 * Checks the statistics screen end to end. A backend on a free local port is loaded once with the
 * SQL in data. Each report test builds the scene with scene.build, types a report type, filters
 * and dates, runs frames until the run is over, and compares the result text with expected
 * strings. Owner "o" owns the rows that reports should show, while rows of owner "x" and one
 * transaction dated before the default range check that the owner and date filters leave rows out.
 * Two tests call pcloud and reservelist directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of the statistics screen, run through the scene that the start builds against the
/// backend stand-in on this class's own data.
/// </summary>
public class tests
{
	/// <summary>
	/// Loaded after schema.sql. Show 1 has three price entries: two seat categories at 5.5% and a
	/// non-seat entry (category -1) at 20%. Reservation 1 holds 2, 1 and 1 of them, 73 TTC.
	/// Reservation 2 sold 3 at 20 and refunded 1, so its two kept tickets make 40. That gives 113
	/// in all.
	/// </summary>
	const string data = @"
INSERT INTO sc VALUES (1, 'o', '2026-12-04 23:00:00', 73);
INSERT INTO rooms VALUES (1, 'o', 'Grande salle', 'GS', '1 rue A'), (2, 'o', 'Salle du Marché', 'MAR', '2 rue B');
INSERT INTO users VALUES
 (1, 'o', 'Jeanne', 'Martin', 'Madame', 'française', '2850369123456', 'CS1', '1985-03-12 00:00:00', 'Lyon', '8 rue C'),
 (2, 'o', 'Paul', 'Durand', 'Monsieur', 'française', '', 'CS2', '1978-06-20 00:00:00', 'Nantes', '9 rue D');
INSERT INTO shows VALUES
 (1, 'o', 'Cyrano', 1, '2026-12-04 20:30:00', 'CYR-01', 'Plein tarif:25:0:0;Balcon:18:1:0;Programme:5:-1:1', '5.5;20', 'Orchestre:200;Balcon:80', '1:2:120:Comédien:0;2:6:90:Régisseur:0', 10, 100, 3.5),
 (2, 'o', 'Misanthrope', 2, '2026-12-07 19:00:00', 'MIS-01', 'Plein tarif:20:0:0', '5.5', 'Salle:120', '1:1:300:Comédien:0;2:7:60:Régisseur:0', 0, 0, 0),
 (3, 'x', 'Autre', 1, '2026-12-05 20:30:00', 'AUT-01', 'Plein tarif:10:0:0', '5.5', 'Salle:50', '', 0, 0, 0);
INSERT INTO reserves VALUES
 (1, 'o', 1, '2026-12-02 10:00:00', '2;1;1', '', '', '30$2$2026-12-02 10:00:00$A;43$1$2026-12-02 10:00:00$A'),
 (2, 'o', 2, '2026-12-07 11:00:00', '3', '', '1', '40$1$2026-12-07 11:00:00$A'),
 (3, 'x', 3, '2026-12-02 10:00:00', '1', '', '', '10$1$2026-12-02 10:00:00$A');
INSERT INTO pms VALUES (1, 'o', 'Espèces', 0), (2, 'o', 'Chèque culture', 15);
INSERT INTO transactions VALUES
 (1, 'o', '2026-12-04 19:45:00', 28.44, 5.5, 1.56, 30, 'Chèque culture', 'Cyrano', 'Vente'),
 (2, 'o', '2026-11-04 19:45:00', 9.48, 5.5, 0.52, 10, 'Espèces', 'Cyrano', 'Avant'),
 (3, 'x', '2026-12-04 19:45:00', 9.48, 5.5, 0.52, 10, 'Espèces', 'Autre', 'Autre');
";
	/// <summary>
	/// Starts the backend once, when the class is first used, so every test shares this one
	/// in-memory database.
	/// </summary>
	static readonly string url = serve(data);

	/// <summary>
	/// xUnit creates a new instance for each test, so every test runs under fr-FR, which gives the
	/// comma decimals and French day and month names in the expected strings.
	/// </summary>
	public tests() { CultureInfo.CurrentCulture = new CultureInfo("fr-FR"); }

	/// <summary>
	/// Port 0 lets the system pick a free port. The listener is stopped again so that
	/// backend.serve, or a fetch that must fail, can use that port.
	/// </summary>
	static int freeport()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static string serve(string script)
	{
		int port = freeport();
		backend.serve(port, script);
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>Runs frames for ms milliseconds, then on until no coroutine is left.</summary>
	static void frames(int ms)
	{
		// Each frame follows a 10 ms sleep; past ms, the loop keeps going while engine.busy shows
		// a coroutine left.
		for (int end = Environment.TickCount + ms; Environment.TickCount < end || engine.busy; engine.frame())
			Thread.Sleep(10);
	}

	/// <summary>Opens the screen, types the report type, filters and dates, presses Refresh.</summary>
	static string report(int type, string show = "", string room = "", string start = "01/12/2026 00:00:00", string end = "08/12/2026 23:59:59")
	{
		// Every call builds a fresh screen. The default range covers both of owner o's shows and
		// reservations but leaves out the earlier transaction.
		stats2 screen = scene.build(url, "o");
		screen.type.value = type;
		screen.showfilter.text = show;
		screen.roomfilter.text = room;
		screen.startdatefilter.text = start;
		screen.enddatefilter.text = end;
		return scene.refresh(screen);
	}

	[Fact]
	public void open_fills_today_and_refreshes()
	{
		stats2 screen = scene.build(url, "o");
		// Start fills today's range in the dd/MM/yyyy HH:mm:ss form that report types, then
		// presses Refresh.
		Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy") + " 00:00:00", screen.startdatefilter.text);
		Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy") + " 23:59:59", screen.enddatefilter.text);
		// Past the one-second wait, the run finds nothing for today.
		frames(1500);
		Assert.Equal("En cours...\nAucun résultat!", screen.results.text);
	}

	[Fact]
	public void clicks_within_a_second_make_one_run()
	{
		stats2 screen = scene.build(url, "o");
		// This click falls within a second of the one from Start. The empty text 600 ms later
		// shows that the run waits a second after the last click, and the single "En cours..."
		// afterwards shows that only one run took place.
		frames(600);
		screen.refresh();
		frames(600);
		Assert.Equal("", screen.results.text);
		frames(1000);
		Assert.Equal("En cours...\nAucun résultat!", screen.results.text);
	}

	[Fact]
	public void back_loads_the_menu()
	{
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		// LoadScene prints to the console, so the output is captured here and restored before the
		// assert.
		Console.SetOut(output);
		scene.build(url, "o").onback();
		Console.SetOut(console);
		Assert.Equal("LoadScene 1", output.ToString().Trim());
	}

	[Fact]
	public void failed_fetch_prints_its_error_and_the_next_refresh_runs()
	{
		// Nothing listens on this port yet, so the first fetch fails and the screen prints the
		// error for the first list it fetches.
		int port = freeport();
		stats2 screen = scene.build("http://127.0.0.1:" + port + "/", "o");
		Assert.Equal("Erreur à la récupération de la liste de suivi caisse", scene.refresh(screen));
		// Serving on the same port afterwards shows that the failure left the screen able to run
		// again.
		backend.serve(port, data);
		Assert.Equal("En cours...\nAucun résultat!", scene.refresh(screen));
	}

	[Fact]
	public void name_and_room_filters_leave_shows_out()
	{
		// Filters match regardless of case and anywhere inside the text: "cyr" finds the show and
		// "mar" the room's short name, while both together match nothing.
		string r = report(1, "cyr");
		Assert.StartsWith("1 spectacle(s)", r);
		Assert.Contains("1 Cyrano GS", r);
		r = report(1, "", "mar");
		Assert.StartsWith("1 spectacle(s)", r);
		Assert.Contains("1 Misanthrope MAR", r);
		Assert.EndsWith("Aucun résultat!", report(1, "cyr", "mar"));
	}

	[Fact]
	public void type1_tickets_per_show()
	{
		// For Cyrano, 50 and 18 TTC at 5.5% make 68, so HT is 68/1.055 = 64.45 and VAT 3.55. The 5
		// at 20% gives HT 4.17 and VAT 0.83, for totals of HT 68.62 and VAT 4.38. The non-seat
		// entry gets no category line. Misanthrope's refund adds the remark, and its two kept
		// seats make 40. The seat average is 5 seats over 2 shows, printed as 2, and 73 + 40 =
		// 113.
		string r = report(1);
		Assert.StartsWith("2 spectacle(s)", r);
		Assert.Contains("\n2 Ticket(s) Plein tarif 25€ Tva 5,5%\n1 Ticket(s) Balcon 18€ Tva 5,5%\n1 Ticket(s) Programme 5€ Tva 20%", r);
		Assert.Contains("\n2 Orchestre 50,00€ Moyenne prix:25,00€\n1 Balcon 18,00€ Moyenne prix:18,00€", r);
		Assert.Contains("\nTva à 5,50% HT:64,45 TVA:3,55€ TTC:68,00€\nTva à 20,00% HT:4,17 TVA:0,83€ TTC:5,00€", r);
		Assert.Contains("\nTotaux HT:68,62€ TTC:73,00€ TVA:4,38€", r);
		Assert.Contains("Remarque : des remboursements existent", r);
		Assert.Contains("\n2 Salle 40,00€ Moyenne prix:20,00€", r);
		Assert.Contains("Moyenne nombre de places par spectacle: 2<", r);
		Assert.Contains("Total global TTC: 113,00€", r);
		Assert.DoesNotContain("facturer", r);
	}

	[Fact]
	public void type2_takings_per_payment_method()
	{
		// Reservation 1's tpayd holds 43 and 30. They show as cash and as the method with fixed
		// value 15, printed 2x15,00. Reservation 2 pays 40 in cash, making 83 in cash over both
		// shows. The mixed "\r\n" and "\n\r" separators are matched exactly.
		string r = report(2);
		Assert.Contains("Espèces 43,00€\r\nChèque culture 2x15,00=30,00€\n\r*** Total: 73,00€", r);
		Assert.Contains("Espèces 40,00€\n\r*** Total: 40,00€", r);
		Assert.Contains("Totaux pour l'ensemble des spectacles sélectionnés\r\nEspèces 83,00€\r\nChèque culture 2x15,00=30,00€\n\r*** Total: 113,00€", r);
	}

	[Fact]
	public void type3_cash_journal_between_the_dates()
	{
		// Only transaction 1 is listed, since transaction 2 falls before the start date and
		// transaction 3 belongs to owner x. Amounts print with comma decimals, and 30 prints
		// without any.
		Assert.Equal("En cours...\nid=1 date&heure=04/12/2026 19:45:00 ht=28,44 %tva=5,5 tva=1,56 ttc=30 paiement=Chèque culture spectacle=Cyrano raison=Vente", report(3));
	}

	[Fact]
	public void type4_shows_per_person()
	{
		// Each person lists every show whose peoples field holds their id, each with a cachet or
		// forfait line and its amount.
		string r = report(4);
		Assert.Contains("1 Jeanne Martin</color>\n<color=blue>Cyrano 04/12/2026 20:30:00</color>\n<color=purple>Cachet 120€</color>\n<color=blue>Misanthrope 07/12/2026 19:00:00</color>\n<color=purple>Forfait 300€</color>", r);
		Assert.Contains("2 Paul Durand</color>\n<color=blue>Cyrano 04/12/2026 20:30:00</color>\n<color=purple>Cachet 90€</color>\n<color=blue>Misanthrope 07/12/2026 19:00:00</color>\n<color=purple>Cachet 60€</color>", r);
	}

	[Fact]
	public void types5_and_6_author_rights_and_share()
	{
		// For Cyrano only seat entries count. HT is 68/1.055 = 64.455, astpcnv at 3.5% is 2.256
		// and the rights at 10% of 68 are 6.80. Then 64.455 - 9.056 = 55.399, which prints as
		// 55,40, so the unrounded values are used. Half of that is 27.70, plus frais of 100.
		// Misanthrope's half of 40/1.055 is 18.96, and 127.70 + 18.96 = 146.66.
		string r = report(5);
		Assert.Contains("\nTotaux HT:64,45€ TTC:68,00€ TVA:3,55€\nAstp Cnv 3,5% calculé sur total HT: 2,26€\nDroits d'auteur 10% calculé sur total TTC: 6,80€\nTotaux HT-(droits d'auteurs+astpcnv): 55,40€\nPour info, si partage (50%): 27,70€ +100,00€ (frais) = 127,70€", r);
		Assert.Contains("\nPour info, si partage (50%): 18,96€", r);
		Assert.Contains("Total global à facturer HT: 146,66€", r);
		Assert.DoesNotContain("Programme", r);
		Assert.DoesNotContain("Moyenne nombre", r);
		// Type 6 adds the seat average that type 5 leaves out.
		Assert.Contains("Moyenne nombre de places par spectacle: 2<", report(6));
	}

	[Fact]
	public void type7_takings_per_day()
	{
		// Days with no takings still get a line of zeros; reservation 1's 73 falls on the second
		// day.
		string r = report(7, "", "", "01/12/2026 00:00:00", "03/12/2026 23:59:59");
		Assert.Contains("mardi 1 décembre 2026 Montant TTC=0, Nb places=0<", r);
		Assert.Contains("mercredi 2 décembre 2026 Montant TTC=73, Nb places=2<", r);
		Assert.Contains("jeudi 3 décembre 2026 Montant TTC=0, Nb places=0<", r);
		Assert.EndsWith("Total:  Montant TTC=73, Nb places=2</color>", r);
		// With both dates empty, the expected days run from the first reservation's day to the
		// last one's. The report runs in a task with a 20-second limit, so a run that never ends
		// fails the test instead of hanging it. The culture is set inside the task because the
		// task may run on another thread.
		Task<string> all = Task.Run(() => { CultureInfo.CurrentCulture = new CultureInfo("fr-FR"); return report(7, "", "", "", ""); });
		Assert.True(all.Wait(20000));
		Assert.Contains("En cours...\n<color=black>mercredi 2 décembre 2026 Montant TTC=73, Nb places=2<", all.Result);
		Assert.EndsWith("lundi 7 décembre 2026 Montant TTC=40, Nb places=2</color>\n<color=blue>Total:  Montant TTC=113, Nb places=4</color>", all.Result);
	}

	[Fact]
	public void type8_hours_and_cachets()
	{
		string r = report(8);
		// Columns are fixed-width: name, internalid, room name and date. Person 1 has one show
		// counted in hours and one forfait, and person 2 has two shows in hours, 4 + 3 = 7.
		Assert.Contains("\n\n1 Jeanne Martin\nCyrano                         CYR-01               Grande salle         04/12/2026 20:30:00            6,00 H \nMisanthrope                    MIS-01               Salle du Marché      07/12/2026 19:00:00            forfait\nHeures totales: 6,00\nTotal cachets: 0,5", r);
		Assert.Contains("\n\n2 Paul Durand\nCyrano                         CYR-01               Grande salle         04/12/2026 20:30:00            4,00 H \nMisanthrope                    MIS-01               Salle du Marché      07/12/2026 19:00:00            3,00 H \nHeures totales: 7,00\nFait!", r);
	}

	[Fact]
	public void type9_writes_one_contract_per_person()
	{
		// The files are deleted first, so finding them afterwards proves this run wrote them.
		// pdf.exe writes them in the working folder, named from first and last name.
		string[] pdfs = { "contrat Jeanne Martin.pdf", "contrat Paul Durand.pdf" };
		foreach (string pdf in pdfs)
			File.Delete(pdf);
		// Compared with each temp file's write time, in UTC on both sides, to tell this run's
		// contract files from older ones.
		DateTime started = DateTime.UtcNow;
		string r = report(9);
		// Person 2's empty numss gives a warning, yet both PDFs are still expected.
		Assert.Contains("<color=red>Paul Durand: Numéro sécurité sociale non documenté</color>", r);
		Assert.DoesNotContain("Jeanne Martin: ", r);
		// pdf.exe runs as a separate process, so the files are awaited for up to 300 × 100 ms = 30
		// s.
		for (int i = 0; i < 300 && !(File.Exists(pdfs[0]) && File.Exists(pdfs[1])); i++)
			Thread.Sleep(100);
		Assert.True(File.Exists(pdfs[0]) && File.Exists(pdfs[1]));
		// The contract fields that stats2 wrote to a temp file for pdf.exe: venues and weekly hours.
		List<string> contracts = new List<string>();
		foreach (string file in Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"))
		{
			if (File.GetLastWriteTimeUtc(file) < started)
				continue;
			string text = File.ReadAllText(file);
			if (!text.Contains("LISTESEMAINESAVECHEURES"))
				continue;
			JObject fields = JObject.Parse(text);
			contracts.Add(fields["LISTELIEUXREPRESENTATION"] + "|" + fields["LISTESEMAINESAVECHEURES"]);
		}
		// Sorted because GetFiles returns the files in no fixed order.
		contracts.Sort();
		Assert.Equal(new[] {
			"\r\nGrande salle 1 rue A\r\nSalle du Marché 2 rue B|Semaine du lundi 30 novembre 2026 au dimanche 6 décembre 2026 : 4 heures\r\nSemaine du lundi 7 décembre 2026 au dimanche 13 décembre 2026 : 3 heures",
			"\r\nGrande salle 1 rue A|Semaine du lundi 30 novembre 2026 au dimanche 6 décembre 2026 : 6 heures" }, contracts);
	}

	[Fact]
	public void toplacestr_counts_kept_refunded_printed_and_places()
	{
		// Show 1 as the report tests have it, parsed directly without the backend.
		pcloud cloud = new GameObject("pcloud").AddComponent<pcloud>();
		cloud.parseshows("1\tCyrano\t1\t2026-12-04 20:30:00\tCYR-01\tPlein tarif:25:0:0;Balcon:18:1:0;Programme:5:-1:1\t5.5;20\tOrchestre:200;Balcon:80\t\t0\t0\t0");
		List<uint> nbs = new List<uint>(), nbtpc = new List<uint>();
		List<double> tvs = new List<double>(), atc = new List<double>();
		// toplacestr appends to the lists, so they are cleared before every call. Per entry, types
		// are 3;2;1, printed 1;2;0 and refunded 1;0;0.
		Func<bool, bool, bool, bool, string> count = (withprinted, withkept, withrefunded, onlyplace) =>
		{
			nbs.Clear(); nbtpc.Clear(); tvs.Clear(); atc.Clear();
			return reservelist.toplacestr(cloud, 1, "3;2;1", ref nbs, ref tvs, ref atc, ref nbtpc, "1;2;0", "1;0;0", withprinted, withkept, withrefunded, onlyplace);
		};
		// Kept is types - refunded = 2, 2, 1. The two seat categories get 2 × 25 = 50 and 2 × 18 =
		// 36, and the category -1 entry adds to none.
		Assert.Equal("2 Plein tarif, 2 Balcon, 1 Programme", count(true, true, false, false));
		Assert.Equal(new uint[] { 2, 2, 1 }, nbtpc);
		Assert.Equal(new uint[] { 2, 2 }, nbs);
		Assert.Equal(new double[] { 50, 36 }, atc);
		Assert.Equal(50 - 50 / 1.055, tvs[0], 6);
		// Only refunded tickets: 1, 0, 0.
		Assert.Equal("1 Plein tarif", count(true, false, true, false));
		// Kept less printed: 2-1, 2-2 and 1-0 give 1, 0, 1, and an entry of 0 is left out of the
		// text.
		Assert.Equal("1 Plein tarif, 1 Programme", count(false, true, false, false));
		// onlyplace zeroes the non-seat entry, but its 0 still goes into nbtpc.
		Assert.Equal("2 Plein tarif, 2 Balcon", count(true, true, false, true));
		Assert.Equal(new uint[] { 2, 2, 0 }, nbtpc);
		// Refunded less printed: 1-1, 0-2 and 0-0. The -2 is raised to 0, so nothing is listed.
		Assert.Equal("", count(false, false, true, false));
	}

	[Fact]
	public void parse_reads_every_row_and_an_empty_body_as_none()
	{
		pcloud cloud = new GameObject("pcloud").AddComponent<pcloud>();
		// Lines end in "\r\n" with a trailing newline, and row 1 has empty fields through to the
		// end, its birth date included.
		cloud.parseusers("1\tJeanne\tMartin\t\t\t\t\t\t\t\r\n2\tPaul\tDurand\tM.\tfr\t1\t2\t1978-06-20 00:00:00\tNantes\t9 rue D\r\n");
		Assert.Equal(2, cloud.p_users.Count);
		Assert.Equal(new DateTime(1990, 1, 1), cloud.p_users[0].datenaissance);
		Assert.Equal("9 rue D", cloud.p_users[1].postaladd);
		// Index 1, the second row, holds id 2.
		Assert.Equal(1, cloud.getuserposfromid(2));
		// The list is cleared and the empty body adds no rows.
		cloud.parseusers("");
		Assert.Empty(cloud.p_users);
	}
}
