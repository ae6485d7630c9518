using System;
using System.Xml;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	#region Interfaces
	/// <summary>
	/// ProgressObject states that the current object can report the progress of longer operations.
	/// </summary>
	public interface ProgressObject
	{
		/// <summary>
		/// Count is the total number of steps and Index the current one, reported through
		/// AnalysisProgress.
		/// </summary>
		int Count{get; set;}
		int Index{get; set;}
		event AnalysisProgressEventHandler AnalysisProgress;
	}

	/// <summary>
	/// Penalizing states that the current object, or related subobjects, should downgrade its value if any penaltys has
	/// occured.
	/// </summary>
	public interface IPenalizing
	{
		void Penalize(object obj);
	}

	//
	// Analyzable concerns designs. It means that the object contains all required parameters. For cloning operations
	// and logs
	//
	public interface IAnalyzable
	{
		void AddAnalysisResult(AnalysisStepResult result);
		double Score{get;}
		AnalysisResult AnalysisResult{get;}
	}

	//
	// Test case states that the object is a test case, for example Melting Temperature.
	// 
	public interface ITestCase
	{
		void Load(XmlNode xmlTestCase);
		double Penalty {get; set;}
	}

	/// <summary>
	/// IPenaltyFunction states that the object has a fuctional penalty expression.
	/// </summary>
	public interface IPenaltyFunction
	{
		//
		// Function for calculating the penalty for a property
		// 
		double CalculatePenalty(double val, double minimum, double maximum, double optimum);
		/// <summary>
		/// The overload with minPenalty and maxPenalty sets the penalty bounds.
		/// </summary>
		double CalculatePenalty(double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty);
		// square or circular plateau >= 1 default is 1, means square plateau
		double Plateau {get; set;}
	}

	/// <summary>
	/// Filters a collection of primers.
	/// </summary>
	public interface IResultFilter
	{
		/// <summary>
		/// Returns the primers kept from inCollection.
		/// </summary>
		PrimerCollection Filter(PrimerCollection inCollection);
	}
	#endregion

	/// <summary>
	/// Keys for ordering primer results.
	/// </summary>
	public enum SortOrder { PrimerSetScore, PCRPairScore, SequencingPrimerScore, SequencingPrimerPosition, PrimerSetId }
}
