/*
 * Declares a callback signature that receives the affected CPolymorphism and event arguments.
 */
namespace FrameworkAssayDesign {
	#region using statements
	using System;
	#endregion

	public delegate void PolymorphismHandler(CPolymorphism polymorphism, System.EventArgs e);
}
