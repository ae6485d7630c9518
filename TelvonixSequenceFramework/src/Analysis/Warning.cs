using System.Xml;
using System.Globalization;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Represents a warning defined in the configuration.
	/// </summary>
	public class Warning
	{
		/// <summary>
		/// Flag whether the warning is used at all.
		/// </summary>
		private bool warningActive;


		/// <summary>
		/// Penalty above which the warning is active (if its on).
		/// </summary>
		private double warningPenaltyLimit;


		/// <summary>
		/// Message that appears on the screen.
		/// </summary>
		private string warningMessage;


		/// <summary>
		/// Sets up the warning.
		/// </summary>
		/// <param name="warning">XML definition of the warning.</param>
		public Warning (XmlNode warning)
		{
			// Numbers are read with en-US formats, so '.' is always the decimal separator whatever
			// the machine culture.
			CultureInfo provider = new CultureInfo ("en-US");

			// A null node leaves the warning inactive with a limit of 0 and a null message.
			if(warning != null)
			{
				// A missing child throws NullReferenceException. bool.Parse accepts "true" or
				// "false" in any letter case.
				warningActive = bool.Parse (warning.SelectSingleNode ("Active").InnerText);
				warningPenaltyLimit = double.Parse (warning.SelectSingleNode ("AbovePenalty").InnerText,
													provider.NumberFormat);
				warningMessage = warning.SelectSingleNode ("WarningMessage").InnerText;
			}
		}


		/// <summary>
		/// Getter function for warningActive.
		/// </summary>
		/// <returns>flag whether the warning is used</returns>
		public bool Active
		{
			get
			{
				return warningActive;
			}
		}


		/// <summary>
		/// Getter function to return warningPenaltyLimit
		/// </summary>
		/// <returns>penalty above which the warning is on</returns>
		public double PenaltyLimit
		{
			get
			{
				return warningPenaltyLimit;
			}
		}


		/// <summary>
		/// Getter function to get the warning message
		/// </summary>
		/// <returns>warning message</returns>
		public string Message
		{
			get
			{
				return warningMessage;
			}
		}
	}
}
