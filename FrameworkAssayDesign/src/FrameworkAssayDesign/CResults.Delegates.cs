/*
 * Declares a callback signature that receives the affected CResults and event arguments.
 */
namespace FrameworkAssayDesign
{
	#region using statements
		using System;
	#endregion

	public delegate void ResultHandler(CResults results, System.EventArgs e);
}
