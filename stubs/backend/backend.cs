// Stand-in for the company's backend, which pcloud calls: an HttpListener on 127.0.0.1 that answers
// each request with its table's rows of the given owner, from an in-memory SQLite database made
// from schema.sql (beside the program) and an SQL script.
// backend.exe <port> <script.sql>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

public static class backend
{
	static readonly Dictionary<string, string> queries = new Dictionary<string, string>
	{
		{ "getsc", "SELECT id, dt, amount FROM sc" },
		{ "getrooms", "SELECT id, name, shortname, postaladdress FROM rooms" },
		{ "getusers", "SELECT id, firstname, lastname, titre, nationalite, numss, numcongesspectacle, datenaissance, lieunaissance, postaladd FROM users" },
		{ "getshows", "SELECT id, showname, room, dt, internalid, prices, tva, capacity, peoples, dauteur, frais, astpcnv FROM shows" },
		{ "getreserves2", "SELECT id, showid, date, types, printed, refunded, tpayd FROM reserves" },
		{ "getpms", "SELECT id, title, fixedvalue FROM pms" },
		{ "gettransactions", "SELECT id, timestamp, ht, ttva, tva, ttc, mp, spectacle, reason FROM transactions" },
	};

	/// <summary>
	/// Loads the database and answers requests on http://127.0.0.1:port/ from a background thread.
	/// </summary>
	public static void serve(int port, string script)
	{
		SqliteConnection db = new SqliteConnection("Data Source=:memory:");
		db.Open();
		using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + script, db))
			command.ExecuteNonQuery();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() => { while (true) answer(listener.GetContext(), db); }) { IsBackground = true }.Start();
	}

	/// <summary>
	/// POST /request with the form fields owner and, for getreserves2, where: one row a line,
	/// fields separated by tabs.
	/// </summary>
	static void answer(HttpListenerContext context, SqliteConnection db)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in new StreamReader(context.Request.InputStream).ReadToEnd().Split('&'))
		{
			string[] kv = pair.Split('=');
			if (kv.Length == 2)
				form[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv[1]);
		}
		string sql, text = "";
		if (!queries.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out sql))
			context.Response.StatusCode = 404;
		else
		{
			try
			{
				sql += " WHERE owner=@owner";
				if (sql.Contains("FROM reserves"))
					sql += " AND (" + form["where"] + ")";
				using (SqliteCommand command = new SqliteCommand(sql, db))
				{
					command.Parameters.AddWithValue("@owner", form["owner"]);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							string[] fields = new string[reader.FieldCount];
							for (int i = 0; i < fields.Length; i++)
								fields[i] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
							text += string.Join("\t", fields) + "\n";
						}
					}
				}
			}
			catch (Exception e)
			{
				context.Response.StatusCode = 500;
				text = e.Message;
			}
		}
		byte[] body = Encoding.UTF8.GetBytes(text);
		context.Response.ContentType = "text/plain; charset=utf-8";
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static void Main(string[] args)
	{
		serve(int.Parse(args[0]), File.ReadAllText(args[1]));
		Console.WriteLine("backend on http://127.0.0.1:" + args[0] + "/");
		Thread.Sleep(Timeout.Infinite);
	}
}
