using System;
using System.Xml;
using System.Globalization;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Base of every analysis step. The step's setup node gives its Type (the element name), its
	/// Name (the name attribute, else the Type), its Description (the description attribute) and
	/// its ScoreWeight (child ScoreWeight; -1 switches the step off). The warnings node of the
	/// step gives its Warning.
	/// </summary>
	public abstract class AnalysisStep
	{
		protected AnalysisStepResult result;
		protected AssayType assayType;
		private string type = "";
		private string name = "";
		private string description = "";
		private double scoreWeight = 0;
		private Warning warning = new Warning(null);

		public AnalysisStep()
		{
		}

		public AnalysisStep(XmlNode setup, XmlNode warnings, AssayType assayType)
		{
			this.assayType = assayType;
			warning = new Warning(warnings);
			if(setup == null)
				return;
			try
			{
				type = setup.Name;
				name = setup.Attributes["name"] != null ? setup.Attributes["name"].Value : type;
				if(setup.Attributes["description"] != null)
					description = setup.Attributes["description"].Value;
				scoreWeight = double.Parse(setup.SelectSingleNode("ScoreWeight").InnerText, new CultureInfo("en-US").NumberFormat);
			}
			catch(Exception e)
			{
				throw new NorlaroException("Analysis step " + type + " initialization failed.", e);
			}
		}

		public string Type
		{
			get { return type; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		public double ScoreWeight
		{
			get { return scoreWeight; }
		}

		/// <summary>
		/// Writes the step's warning message into the current result when the warning is active
		/// and the penalty is above its limit.
		/// </summary>
		protected void AddWarning(double penalty)
		{
			AddWarning(result, penalty);
		}

		protected void AddWarning(AnalysisStepResult stepResult, double penalty)
		{
			if(warning.Active && penalty > warning.PenaltyLimit)
				stepResult.AddWarning(warning.Message, true);
		}

		protected void AddResult(string key, object value, bool includeInBrief)
		{
			result.AddResult(key, value, includeInBrief);
		}
	}
}
