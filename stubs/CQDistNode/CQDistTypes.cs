// Stands in for the codes, errors, log levels and callback types of the CQDist messaging library
// that the CQDistWrapper assembly wraps (see CQDistNode.cs). Own definitions written from the callers.
using System;

namespace CQDistWrapper {
	public enum CQDistVerbosity { Error, Info, Verbose, Trace }

	public enum CQDistError { FAILED = 1, NOT_FOUND, BAD_ARGUMENTS }

	/// <summary>Codes posted between the nodes; the numbers are this stand-in's own.</summary>
	public enum CQIDCode {
		CQ_DISCONNECT = 1, Startup,
		CQID_Quit = 100, CQID_RunExecutable, CQID_ApplicationQuery, CQID_FileName, CQID_ApplyRecipe, CQID_Abort,
		CQID_RecipeQuery, CQID_Shutdown, CQID_AbortAndQuit, CQID_ExecComplete, CQID_ApplicationQueryDone,
		CQID_RecipeQueryDone, CQID_RecipeLicenseQueryDone,
		CQ_ID_POST_CONTINUE_MEASUREMENT = 200, CQ_ID_POST_LOAD_LICENSE, CQ_ID_POST_SHUTDOWN_HANDLE,
		CQ_ID_POST_CREATE_FILE_MAPPING, CQ_ID_POST_LOAD_FILE, CQ_ID_POST_CANCEL_MEASUREMENT, CQ_ID_POST_RESULT_SUCCEEDED,
		CQ_ID_POST_RESULT_FAILED, CQ_ID_POST_UPDATE_EXPERIMENT, CQ_ID_POST_INITIALIZE_RECIPE, CQ_ID_POST_SHUTDOWN_APP,
	}

	public class CQDistException : Exception {
		public CQDistException(CQDistError error, string message) : base(message) { Error = error; }
		public CQDistException(CQDistError error) : this(error, error.ToString()) { }
		public CQDistError Error { get; private set; }
	}

	public delegate void CQDistLogHandler(CQDistVerbosity level, string message);
	public delegate void CQDistPostHandler(int id);
	public delegate Experiment CQDistExperimentHandler(int id);
	public delegate ChanData CQDistChanHandler(int exp, YZTCM pos);
	public delegate MaskData CQDistMaskHandler(int exp, int index, YZTCM pos);
	public delegate TagData CQDistTagHandler(int exp, int index);
}
