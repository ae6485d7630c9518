namespace FrameworkAssayDesign
{
	#region using statements
		using System;
		using Telvonix.SequenceFramework.Exceptions;
	#endregion

	#region delegate declarations
		
		/// <summary>
		/// Delegate that represents that an exception has occured
		/// </summary>
		public delegate void AnalysisFailureHandler(CAssay assay, NorlaroExceptionArgs args);
		
	#endregion
}
