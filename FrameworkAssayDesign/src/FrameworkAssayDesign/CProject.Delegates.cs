/*
 * Declares a callback signature that receives the affected CProject and event arguments.
 */
namespace FrameworkAssayDesign
{
	#region using statements
		using System;
	#endregion

	#region delegates
		public delegate void ProjectHandler(CProject project, System.EventArgs e);
	#endregion
}
