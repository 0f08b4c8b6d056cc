/*
 * Records a quantity, identified by its QR id, moved to a destination site, along with the
 * parameter values it carried.
 */
using System;
using System.Collections.Generic;

namespace DrameTia
{
	public class TransferHistory : Java.Lang.Object
	{
		public SiteEx SiteTo { get; set; }

		public double Qty { get; set; }
		public string QrUniqueId { get; set; }
		public List<ParameterValue> ParameterValues { get; set; }

		public TransferHistory()
			: base()
		{
			QrUniqueId = "";
		}

		/// <summary>
		/// Lists every parameter value, hidden ones included, one per line. ParameterValues has no
		/// default, so it must be set before this is called.
		/// </summary>
		public string ParameterValueToString()
		{
			string s = "";

			foreach (ParameterValue pv in ParameterValues)
			{
				if (!string.IsNullOrEmpty(s))
					s = s + "\n";

				s = s + pv.ToString();
			}

			return s;
		}
	}
}
