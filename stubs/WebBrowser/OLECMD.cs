// Stand-in for the command enums of the Internet Explorer browser interop (SHDocVw), which does not
// exist here. It holds only the values the assay code passes to AxWebBrowser.ExecWB.
namespace SHDocVw
{
	/// <summary>
	/// The command ExecWB carries out.
	/// </summary>
	public enum OLECMDID
	{
		OLECMDID_SAVEAS,
		OLECMDID_PRINT,
		OLECMDID_PRINTPREVIEW
	}

	/// <summary>
	/// How ExecWB carries out its command.
	/// </summary>
	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DODEFAULT
	}
}
