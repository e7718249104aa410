// Stand-in for the PDF tool that stats2 starts (StreamingAssets\Release\net8.0\pdf.exe).
// pdf.exe <person JSON> <contract template> <contract-field JSON>: replaces each {NAME} of the
// template by the field NAME of either JSON file, writes the text as
// "contrat <firstname> <lastname>.pdf" in the working folder and prints that path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

static class pdf
{
	static void Main(string[] args)
	{
		// Started by stats2 through a Windows path, Mono looks for the libraries in the folder
		// above; they lie beside pdf.exe.
		string dir = Path.GetDirectoryName(typeof(pdf).Assembly.Location.Replace('\\', '/'));
		AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
		{
			string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
			return File.Exists(file) ? Assembly.LoadFrom(file) : null;
		};
		write(args);
	}

	static void write(string[] args)
	{
		JObject person = JObject.Parse(File.ReadAllText(args[0])), fields = JObject.Parse(File.ReadAllText(args[2]));
		string text = Regex.Replace(File.ReadAllText(args[1]), @"\{(\w+)\}", m =>
		{
			JToken v = person[m.Groups[1].Value] ?? fields[m.Groups[1].Value];
			if (v == null)
				return m.Value;
			return v.Type == JTokenType.Date ? ((DateTime)v).ToString("dd/MM/yyyy") : v.ToString();
		});

		PdfDocument document = new PdfDocument();
		XFont font = new XFont("DejaVu Sans", 10);
		XGraphics gfx = null;
		double y = 0;
		foreach (string paragraph in text.Replace("\r", "").Split('\n'))
		{
			foreach (string line in wrap(paragraph))
			{
				if (gfx == null || y > 790)
				{
					gfx = XGraphics.FromPdfPage(document.AddPage());
					y = 50;
				}
				gfx.DrawString(line, font, XBrushes.Black, 50, y);
				y += 14;
			}
		}
		string path = Path.GetFullPath("contrat " + person["firstname"] + " " + person["lastname"] + ".pdf");
		document.Save(path);
		Console.WriteLine(path);
	}

	// Cuts a paragraph into lines of about 90 characters, at spaces.
	static IEnumerable<string> wrap(string paragraph)
	{
		string line = "";
		foreach (string word in paragraph.Split(' '))
		{
			if (line.Length > 0 && line.Length + word.Length >= 90)
			{
				yield return line;
				line = "";
			}
			line += (line.Length > 0 ? " " : "") + word;
		}
		yield return line;
	}
}
