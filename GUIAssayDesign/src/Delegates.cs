/*
 * Declares a delegate type for callbacks that take a ProjectWindow and EventArgs.
 */
using System;

namespace GUIAssayDesign
{
	public delegate void ProjectWindowHandler(ProjectWindow projectwindow, EventArgs e);
}
