/*
 * Opens one page of a compiled HTML help file in the running program's folder, picking the page
 * from a numeric topic code given to the constructor. All the work happens while the object is
 * built, and the object keeps no state. Any exception while finding or showing help is caught and
 * dropped, so the user sees nothing when help fails.
 */
using System;
using System.Windows.Forms;

namespace GUIAssayDesign 
{
	/// <summary>
	/// Opens the right NorlaroMark Assay Design help topic.
	/// </summary>
	public class NorlaroHelp
	{
		public NorlaroHelp(int intTopic, System.Windows.Forms.Control caller)
		{
			try
			{
				string strHelpTopic;
				string strPath = Application.ExecutablePath;
				// Keeps everything up to and including the last backslash, so a path like
				// C:\Tools\App.exe gives C:\Tools\ as the folder.
				string strExePath = strPath.Substring(0,(strPath.LastIndexOf("\\")+1));
				string strHelpFileName = 
					strExePath + "QUARERA_Assay_Design_Online_Help.chm";

				// Codes step by ten. 100 and 140 open the same page, and a code with no case, such
				// as 120, gets an empty topic.
				switch (intTopic)
				{
					case 10:
						strHelpTopic = 
							"Start_screen\\QUARERA_Assay_Design_start_screen.htm";
						break;
					case 20:
						strHelpTopic = "Start_screen\\Menu_bar.htm";
						break;
					case 30:
						strHelpTopic = "Dialogs_AD\\Assay_window.htm";
						break;
					case 40:
						strHelpTopic = "Dialogs_AD\\AW_Top_area.htm";
						break;
					case 50:
						strHelpTopic = "Dialogs_AD\\AW_Sequence_Editor_tab.htm";
						break;
					case 60:
						strHelpTopic = "Dialogs_AD\\AW_Sequence_tab.htm";
						break;
					case 70:
						strHelpTopic = "Dialogs_AD\\AW_Summary_tab.htm";
						break;
					case 80:
						strHelpTopic = "Dialogs_AD\\Assay_Overview.htm";
						break;
					case 90:
						strHelpTopic = "Dialogs_AD\\Analysis_results.htm";
						break;
					case 100:
						strHelpTopic = "Dialogs_AD\\Report_dialog_01.htm";
						break;
					case 110:
						strHelpTopic = "Dialogs_AD\\Polymorphisms.htm";
						break;
					case 130:
						strHelpTopic = "Dialogs_AD\\Assay_Settings_01.htm";
						break;
					case 140:
						strHelpTopic = "Dialogs_AD\\Report_dialog_01.htm";
						break;
					case 150:
						strHelpTopic = "Dialogs_AD\\License_dialog.htm";
						break;
					case 160:
						strHelpTopic = "Dialogs_AD\\Align_Position_dialog.htm";
						break;
					default:
						strHelpTopic = "";
						break;
				}

				Help.ShowHelp(
					caller, 
					strHelpFileName, 
					HelpNavigator.Topic,
					strHelpTopic);
				


			}
			catch
			{
			}
		}

	}
}
