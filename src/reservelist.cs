using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class reservelist : MonoBehaviour
{
	/// <summary>
	/// The show's seat categories, ';'-separated "name:seats" entries; "" for an unknown show.
	/// </summary>
	public static string getcapacity(pcloud cloud, int showid)
	{
		int pos = cloud.getshowposfromid(showid);
		return pos < 0 ? "" : cloud.p_shows[pos].capacity;
	}

	static int count(string[] counts, int i)
	{
		int n;
		return i < counts.Length && int.TryParse(counts[i], out n) ? n : 0;
	}

	/// <summary>
	/// Counts a reservation's tickets, one entry of types, printed and refunded per entry of the
	/// show's prices ("name:ttcprice:category:vatindex"): the kept ones (types - refunded) when
	/// withkept, plus the refunded ones when withrefunded, less the printed ones when not
	/// withprinted, never below 0; with onlyplace, entries that are not seats (category -1) count
	/// nothing. Fills nbtpc per price entry and nbs, atc (TTC) and tvs (VAT inside atc) per seat
	/// category, and returns the tickets as text, such as "2 Plein tarif, 1 Réduit".
	/// </summary>
	public static string toplacestr(pcloud cloud, int showid, string types, ref List<uint> nbs, ref List<double> tvs, ref List<double> atc, ref List<uint> nbtpc, string printed, string refunded, bool withprinted, bool withkept, bool withrefunded, bool onlyplace)
	{
		string ret = "";
		int pos = cloud.getshowposfromid(showid);
		if (pos < 0)
			return ret;
		pcloud.p_show S = cloud.p_shows[pos];
		int ncat = S.capacity.Length > 0 ? S.capacity.Split(';').Length : 0;
		for (int c = 0; c < ncat; c++)
		{
			nbs.Add(0);
			tvs.Add(0);
			atc.Add(0);
		}
		string[] prices = S.prices.Split(';'), rates = S.tva.Split(';');
		string[] _types = types.Split(';'), _printed = printed.Split(';'), _refunded = refunded.Split(';');
		for (int i = 0; i < prices.Length; i++)
		{
			string[] p = prices[i].Split(':');
			int cat = int.Parse(p[2]);
			int n = 0;
			if (withkept)
				n += count(_types, i) - count(_refunded, i);
			if (withrefunded)
				n += count(_refunded, i);
			if (!withprinted)
				n -= count(_printed, i);
			if (n < 0 || (onlyplace && cat < 0))
				n = 0;
			nbtpc.Add((uint)n);
			if (n == 0)
				continue;
			if (cat >= 0 && cat < ncat)
			{
				double ttc = n * double.Parse(p[1].Replace(',', '.'), CultureInfo.InvariantCulture);
				double rate = double.Parse(rates[int.Parse(p[3])].Replace(',', '.'), CultureInfo.InvariantCulture);
				nbs[cat] += (uint)n;
				atc[cat] += ttc;
				tvs[cat] += ttc - ttc / (1 + rate / 100);
			}
			ret += (ret.Length > 0 ? ", " : "") + n + " " + p[0];
		}
		return ret;
	}
}
