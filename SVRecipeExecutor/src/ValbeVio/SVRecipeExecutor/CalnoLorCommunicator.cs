/*
 * Links this application to one external peer process over a CQDistNode channel. The peer sends
 * integer request codes. PostCallBack moves each code onto the UI thread, takes postLock and
 * passes it to a handler. A handler pulls its string arguments with Request calls in a fixed
 * order, does its work (loading a recipe, stitching an image, or applying a recipe and exporting
 * results) and answers by posting a result code. Reply payloads go into requestedData, which the
 * peer reads back through TagRequestCallback. Long jobs run on a BackgroundWorker and update
 * statusCode and progressController, which status queries and abort requests read. Start must run
 * before any traffic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CQDistWrapper;
using DravoNia.Communication;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using ValbeVio.SVInterface;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.ViewModels.BioCT;
using System.ComponentModel;
using DravoNia.Recipe;
using DravoNia.Modeling;


namespace ValbeVio.SVRecipeExecutor
{
	/// <summary>
	/// Implementation of the communication interface between this application and the external CLQ process.
	/// </summary>
	public class CalnoLorCommunicator : ICommunicator
	{
        /// <summary>
        /// Filled by decodeApplyFramesAndChannels with a plane, a component and the frame ranges
        /// taken from a decoded integer buffer.
        /// </summary>
        private class RecipeApplyParameters
        {
            public string RecipeName {get; set;}
            public uint SelectedPlane {get; set;}
            public int SelectedComponent { get; set; }
            public ZTRange[] ApplyRanges { get; set; }
        }

        //Identifier used to register this side of the connection.
		public const string COMMUNICATOR_ID = "default";
        /// <summary>
        /// Every Post and Request in this class addresses the peer by this id.
        /// </summary>
        public const string OTHER_PROCESS_ID = "clq-ae";
        public static LogMessenger log = new LogMessenger("CLQ Communicator");

		/// <summary>
		/// Created in the constructor. It only takes part in the exchange once Start has registered
		/// the callbacks on it.
		/// </summary>
		private CQDistNode commNode;
		
		/// <summary>
		/// Checked by HandleAppFormClosed. Stop clears it, and from then on closing the form no
		/// longer posts a shutdown code.
		/// </summary>
		private bool isRegistered;
		private bool isRunning;

		/// <summary>
		/// Keeps one peer request and a CheckRecipeLicenses round trip from running at the same
		/// time, because both write requestedData and talk on the same channel. A Mutex belongs to
		/// the thread that took it, so ReleaseMutex must run on that same thread.
		/// </summary>
		private Mutex postLock;

        /// <summary>
        /// Keyed by the 32-bit value that OnLoadFile sends to the peer, which later comes back as
        /// the recipe id in OnProcessJob. Loading a model that maps to the same key replaces the
        /// earlier entry.
        /// </summary>
        private Dictionary<int, IModel> loadedRecipes = new Dictionary<int, IModel>();
        /// <summary>
        /// The single reply buffer. Each handler replaces it before it posts, so the peer must read
        /// it through TagRequestCallback before the next request overwrites it.
        /// </summary>
        private TagData requestedData;
        /// <summary>
        /// Starts idle. Start sets it to done, and each job sets it to its running state and then
        /// to done or stopped. Workers write it from their own thread, and OnStatusQueried reads it
        /// on the UI thread.
        /// </summary>
        private CLQAEStatusCode statusCode = CLQAEStatusCode.CLQ_IDLE;

        /// <summary>
        /// Null until the first job runs, then replaced by each new job. Status percentages and
        /// abort requests therefore always refer to the most recent job.
        /// </summary>
        private ProgressJobController progressController = null;

        public CalnoLorCommunicator()
		{
            commNode = new CQDistNode();

			// The false argument creates the mutex without an owner, so the first WaitOne succeeds
			// immediately.
			postLock = new Mutex(false);
        }

        /// <summary>
        /// Registers the post callback and the four request callbacks under COMMUNICATOR_ID. Until
        /// this runs the peer cannot deliver codes to PostCallBack.
        /// </summary>
        public void Start()
		{
			commNode.Register(COMMUNICATOR_ID, PostCallBack, ExperimentRequestCallback,
				ChanRequestCallback, MaskRequestCallback, TagRequestCallback);
			isRegistered = true;
			isRunning = true;

			MainForm mainForm = SVRecipeExecutor.MF;
			// Detaching before attaching keeps a repeated Start from subscribing the handler
			// twice, which would post the shutdown code twice.
			mainForm.AppForm.FormClosed -= HandleAppFormClosed;
            mainForm.AppForm.FormClosed += HandleAppFormClosed;
            statusCode = CLQAEStatusCode.CLQ_DONE;
		}

		public void Stop()
		{
			// A second call returns here. It only resets the two flags and makes no call on
			// commNode.
			if (!isRegistered)
				return;
			isRegistered = false;
			isRunning = false;
		}

		//Posts a code to the other process.
		public void Post(CQIDCode id)
		{
			// The enum is sent as its int value. The peer receives it through its own post
			// callback.
			commNode.Post(OTHER_PROCESS_ID, (int)id);
		}

		//Called from the other process via the post function.
		public void PostCallBack(int callCode)
        {
            // The peer can call in on another thread. BeginInvoke queues this same call on the UI
            // thread and returns at once, so every handler runs on the UI thread and is never
            // re-entered from another thread.
            if (SVRecipeExecutor.MF.InvokeRequired)
            {
                SVRecipeExecutor.MF.BeginInvoke(new Proc(() => PostCallBack(callCode)));
                return;
            }
			// Blocks while CheckRecipeLicenses holds the lock on another thread, so a license
			// round trip finishes before the next peer request is handled.
			postLock.WaitOne();
            log.Debug("Mutex locked");
            log.Debug("Code {0} received", (CLQAERequestCode)callCode);
			try
			{
				// Casting to CLQAERequestCode selects the request-code overload of
				// respondToPostId.
				respondToPostId((CLQAERequestCode)callCode);
			}
			catch (Exception e)
			{
				log.Error("Error occurred in PostCallBack function.  \n{0}\n\n{1}", e.Message, e.StackTrace);
			}
            finally
            {
                log.Debug("Mutex unlocked");
                postLock.ReleaseMutex();
            }
		}

		/// <summary>
		/// Handed to Register in Start. Any experiment request from the peer throws
		/// NotSupportedException here, as do the channel and mask requests below.
		/// </summary>
		public CQDistWrapper.Experiment ExperimentRequestCallback(int expirementId)
		{
			throw new NotSupportedException();
		}

		public ChanData ChanRequestCallback(int exp, YZTCM pos)
		{
			throw new NotSupportedException();
		}

		public MaskData MaskRequestCallback(int exp, int index, YZTCM pos)
		{
			throw new NotSupportedException();
		}

		public bool IsRunning { get { return isRunning; } }

		private void respondToPostId(CLQAERequestCode requestID)
		{
			// Each known code runs exactly one handler. An unknown code is only logged and nothing
			// is posted back, so the peer gets no result for it.
			switch (requestID)
			{
                case CLQAERequestCode.CLQ_REQ_POST_CHECKLIC:
					OnCheckLicense();
					break;
				case CLQAERequestCode.CLQ_REQ_POST_STATUS:
					OnStatusQueried();
					break;
                case CLQAERequestCode.CLQ_REQ_POST_STITCH_IMAGE:
                    OnStitchImage();
                    break;
                case CLQAERequestCode.CLQ_REQ_POST_LOAD_RECIPE:
					OnLoadFile();
					break;
				case CLQAERequestCode.CLQ_REQ_POST_PROCESS:
					OnProcessJob();
                    break;
				case CLQAERequestCode.CLQ_REQ_POST_STOP_PROCESS:
                    OnAbortProcessing();
                    break;
				case CLQAERequestCode.CLQ_REQ_POST_CLOSE_APP:
					OnShutDown();
					break;
				default:
					log.Error("Unhandled/unknown CLQAERequestCode encountered {0}", requestID);
                    break;
			}
		}

		private void respondToPostId(CQIDCode callID)
		{
			// Maps CQIDCode values onto the same handlers as the request-code overload, plus the
			// -100 code that OnStressTest echoes back.
			switch (callID)
			{
                //Ping
                case (CQIDCode)(-100):
                    OnStressTest();
                    break;
                //Stitching function
                case CQIDCode.CQ_ID_POST_CONTINUE_MEASUREMENT:
                    OnStitchImage();
                    break;
                //License Check
                case CQIDCode.CQ_ID_POST_LOAD_LICENSE:
                    OnCheckLicense();
					break;
				case CQIDCode.CQ_ID_POST_SHUTDOWN_HANDLE:
					OnShutDown();
					break;
                case CQIDCode.CQ_ID_POST_CREATE_FILE_MAPPING:
                    OnProcessJob();
                    break;
				case CQIDCode.CQ_ID_POST_LOAD_FILE:
					OnLoadFile();
					break;
                case CQIDCode.CQ_ID_POST_CANCEL_MEASUREMENT:
                    OnAbortProcessing();
                    break;
                default:
                    log.Error("Unhandled/unknown CQIDCode encountered {0}", callID);
                    break;
			}
        }

        /// <summary>
        /// Reads one string from the peer and logs it. It then stages the current time as text in
        /// requestedData and posts -100 back, so the peer can fetch that text through
        /// TagRequestCallback.
        /// </summary>
        private void OnStressTest()
        {
            log.Debug("Stress test post received");
            TagData message = new TagData();
            commNode.Request(OTHER_PROCESS_ID, ref message);
            string testString = ByteToStr(message.Data);
            log.Debug("Message retrieved {0}", testString);

            requestedData = new TagData();
            requestedData.Data = StrToByte(DateTime.Now.ToString());
            commNode.Post(OTHER_PROCESS_ID, -100);
        }

        private void OnCheckLicense()
        {
            // The flag becomes true only after the log call. If logging throws, the finally block
            // posts the failure code and the exception reaches PostCallBack's catch.
            bool success = false;
			try
			{
				log.Debug("License check queried");
                success = true;
			}
			finally
			{
                if (success)
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_SUCCEEDED);
                else
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_FAILED);
			}
		}

        /// <summary>
        /// Stages a reply of the form "&lt;status&gt;,&lt;percent&gt;", where status is the enum's
        /// int value and percent is TopBarProgress times 100, rounded. For example, a progress of
        /// 0.456 gives 46. Math.Round rounds halves to even, so 0.125 gives 12. Before any job has
        /// run, the percent is 0.
        /// </summary>
        private void OnStatusQueried()
        {
            log.Debug("Status queried; returning " + statusCode);
            Console.WriteLine("Status queried; returning " + statusCode);

            requestedData = new TagData();

            int statusCodeInt = (int)statusCode;
            int percentInt = (progressController != null) ? (int)Math.Round(progressController.TopBarProgress * 100) : 0;
            string response = string.Format("{0},{1}", statusCodeInt.ToString(), percentInt.ToString());
            requestedData.Data = StrToByte(response);
            log.Debug("Status string returning: ", response);
            //Post the result
            commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_SUCCEEDED);
        }

        /// <summary>
        /// Requests an application name from the peer, then stages that application's recipe names
        /// as a comma-separated list. It answers with the update-experiment code rather than a
        /// success code.
        /// </summary>
        private void OnRecipeListQueried()
        {
            log.Debug("Recipe List queried");

            //Get application name;
            TagData appData;
            appData = new TagData();
            commNode.Request(OTHER_PROCESS_ID, ref appData);
            string appName = ByteToStr(appData.Data);
            log.Debug("Application name retrieved: {0}", appName);

            requestedData = retrieveApplicationRecipes(appName);

            commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_UPDATE_EXPERIMENT);
            log.Debug("Sent {0} response.", CQIDCode.CQ_ID_POST_UPDATE_EXPERIMENT);
        }

        /// <summary>
        /// On success the peer receives two posts: first the success code, then the
        /// initialize-recipe code with the recipe key staged as decimal text. On failure it
        /// receives only the failure code.
        /// </summary>
        private void OnLoadFile()
        {
            //Load a recipe
            log.Debug("Load recipe queried");

            //Get recipe path;
            TagData recipePathData;
            recipePathData = new TagData();
            // The path arrives as UTF-16 bytes (see ByteToStr).
            commNode.Request(OTHER_PROCESS_ID, ref recipePathData);
			string recipePath = ByteToStr(recipePathData.Data);
			log.Debug("Received path: {0}", recipePath);

            IModel model = ObjectManager.Instance.Load(recipePath);
            if (model != null)
                commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_SUCCEEDED);

            else
            {
                commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_FAILED);
                return;
            }

            // Only the low 32 bits of the model id are used as the key. The peer must send this
            // same number back as text to OnProcessJob.
            int uuid = PrettyPrinter.GetLast32(model.ID);
            loadedRecipes[uuid] = model;

            // A new reply buffer is staged here, so this works before any status or list query.
            requestedData = new TagData();
            requestedData.Data = StrToByte(uuid.ToString());
            commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_INITIALIZE_RECIPE);

            log.Debug("Sent UUID {0}.", uuid.ToString());
        }

        /// <summary>
        /// Returns as soon as the worker has started. The stitch itself runs on a background
        /// thread, and its outcome is visible only through statusCode.
        /// </summary>
        public void DoStitchImage(string inputImagePath, string outputImagePath)
        {
            //Create background task
            BackgroundWorker processWorker = new BackgroundWorker();

            processWorker.DoWork += (s, args) =>
            {
                bool success = true;
                try
                {
                    // A fresh controller for each job makes status percentages and
                    // OnAbortProcessing apply to this job. The previous controller is dropped.
                    progressController = new ProgressJobController();
                    this.statusCode = CLQAEStatusCode.CLQ_STITCH_IMAGE;
                    int mode = 0;
                    int ch = 1;
                    log.Debug("Input: {0}\nOutput: {1}\nMode: {2}\nChannel: {3}", inputImagePath, outputImagePath, mode, ch);

                    IModel model = ValbeVio.MainGUI.ObjectManager.Instance.Load(inputImagePath);
                    Field field = null;
                    // Accepts a Field, or a FieldList with exactly one field. A null model, a list
                    // with any other count, or any other type leaves field null and fails the job.
                    if (model is Field)
                    {
                        field = model as Field;
                    }
                    else if (model is FieldList && ((FieldList)model).Fields.Count == 1)
                    {
                        field = ((FieldList)model).Fields[0];
                    }

                    if (field == null)
                    {
                        log.Error("Failed to load input image from {0}", inputImagePath);
                        success = false;
                        return;
                    }

                    //Save result image to specific path.
                    string resultFilePath = outputImagePath;
                    // If the output is an existing directory, the file is named after the input.
                    // For example, input C:\in\a.nd2 with output C:\out gives C:\out\a.tif.
                    if (Directory.Exists(outputImagePath))
                        resultFilePath = Path.Combine(outputImagePath, Path.GetFileNameWithoutExtension(inputImagePath) + ".tif");

                    ImageFileFormat resultFormat = ImageFormatUtil.FormatOfExtension(FileUtil.GetLastExtension(resultFilePath));
                    // Any other extension is swapped for tif, so out.png is written as out.tif,
                    // with a warning.
                    if (resultFormat != ImageFileFormat.Tif)
                    {
                        resultFilePath = FileUtil.ChangeExtension(resultFilePath, "tif");
                        log.Warning("The specified output file format is not supported. The result will be saved to a different file format at: {0}", resultFilePath);
                    }

                    try { 
                        // A false return and an exception both end the job as failed. These early
                        // returns skip the Remove below, so the loaded model stays in
                        // ObjectManager.
                        bool ret = MainGUI.Modules.CoreModule.Instance.SaveFov(field, resultFilePath, progressController, ErrorPolicy.Default);
                        if (!ret)
                        {
                            success = false;
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to save result to {0} ({1}).", resultFilePath, e.ToString());
                        success = false;
                        return;
                    }

                    // Releases the loaded input only after a successful save.
                    if (model != null)
                        ValbeVio.MainGUI.ObjectManager.Instance.Remove(model, true);
                }
                catch (AbortException)
                {
                    success = false;
                }
                catch (Exception e)
                {
                    log.Error("Stitch job failed ({0}).", e.ToString());
                    success = false;
                }
                finally
                {
                    if (success)
                        this.statusCode = CLQAEStatusCode.CLQ_DONE;
                    else
                    {
                        this.statusCode = CLQAEStatusCode.CLQ_STOPPED;
                        args.Cancel = true;
                    }
                }
            };

            //Handle finished measuring
            processWorker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    throw args.Error;
                }
            };

            //Run the thread
            processWorker.RunWorkerAsync();
        }

        private void OnStitchImage()
        {
            bool success = true;
            try
            {
                log.Debug("OnStitchImage called");
                TagData inBuff = new TagData();
                TagData outBuff = new TagData();
                // Order matters: the first request returns the input path and the second the
                // output path. The peer must answer in that order.
                commNode.Request(OTHER_PROCESS_ID, ref inBuff);
                string inputPath = ByteToStr(inBuff.Data);

                commNode.Request(OTHER_PROCESS_ID, ref outBuff);
                string outputPath = ByteToStr(outBuff.Data);

                // Success here means only that the job started without an exception. The peer has
                // to poll the status code to learn when it has finished.
                this.DoStitchImage(inputPath, outputPath);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (success)
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_SUCCEEDED);
                else
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_FAILED);
            }
        }

		private void OnProcessJob()
		{
            bool success = true;
			try
			{
                log.Debug("OnProcessJob called");
				TagData inputData = new TagData();
				TagData outputData = new TagData();
				TagData recipeData = new TagData();

				// Three requests in fixed order: input path, output folder, then the recipe key as
				// decimal text. If the key text is not a valid int, int.Parse throws and the
				// failure code is posted.
				commNode.Request(OTHER_PROCESS_ID, ref inputData);
				string inputPath = ByteToStr(inputData.Data);
                log.Debug("input: " + inputPath);

				commNode.Request(OTHER_PROCESS_ID, ref outputData);
				string outputPath = ByteToStr(outputData.Data);
                log.Debug("output: " + outputPath);

                commNode.Request(OTHER_PROCESS_ID, ref recipeData);
                string recipeIndex = ByteToStr(recipeData.Data);
                int recipeUUID = int.Parse(recipeIndex);
                log.Debug("recipeID: " + recipeUUID);

                // As with stitching, the result posted afterwards reports only that the job was
                // launched.
                this.DoProcessImage(inputPath, outputPath, recipeUUID);
            }
			catch (Exception)
			{
                success = false;
			}
			finally
			{
                if (success)
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_SUCCEEDED);
                else
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQ_ID_POST_RESULT_FAILED);
			}
		}

        /// <summary>
        /// Runs in the background: loads the input, fetches the recipe by its key, applies it to
        /// the single field, saves the image and measurement workbooks, and then releases the
        /// model. The job's outcome is reported only through statusCode.
        /// </summary>
        public void DoProcessImage(string inputImagePath, string outputFolderPath, int recipeUUID)
        {
            //Create background task
            BackgroundWorker processWorker = new BackgroundWorker();

            processWorker.DoWork += (s, args) =>
            {
                bool success = true;
                try
                {
                    progressController = new ProgressJobController();
                    this.statusCode = CLQAEStatusCode.CLQ_PROCESS_RECIPE;
                    RecipeApplyParameters applyParameters = new RecipeApplyParameters();
                    applyParameters.ApplyRanges = null;

                    IModel model = ValbeVio.MainGUI.ObjectManager.Instance.Load(inputImagePath);
                    Field field = null;
                    // Same input rule as DoStitchImage: a Field, or a FieldList holding exactly
                    // one field.
                    if (model is Field)
                    {
                        field = model as Field;
                    }
                    else if (model is FieldList && ((FieldList)model).Fields.Count == 1)
                    {
                        field = ((FieldList)model).Fields[0];
                    }

                    if (field == null)
                    {
                        log.Error("Failed to load input image from {0}", inputImagePath);
                        success = false;
                        return;
                    }

                    // The key must have been registered by an earlier load request. If it was
                    // never loaded, getRecipe throws and the outer catch marks the job as stopped.
                    IRecipe recipe = getRecipe(recipeUUID);
                    if (recipe == null)
                    {
                        success = false;
                        return;
                    }

                    try
                    {
                        ZTRange applyRange = null;
                        IRecipe[] recipeList = { recipe };
                        RecipeApplyStatus applyStatus = ValbeVio.SVInterface.SVInterface.ApplyRecipe(recipeList, new Field[] { field }, applyRange, progressController);
                        // A cancelled apply counts as done, not stopped, so the peer does not see
                        // a cancel as a failure. It returns without saving and without removing
                        // the model.
                        if (applyStatus == RecipeApplyStatus.Cancelled)
                        {
                            statusCode = CLQAEStatusCode.CLQ_DONE;
                            success = true;
                            args.Cancel = true;
                            return;
                        }
                        else if (applyStatus != RecipeApplyStatus.Ok)
                        {
                            success = false;
                            return;
                        }
                    }
                    catch
                    {
                        success = false;
                        return;
                    }

                    //Save result image to specific path.
                    try
                    {
                        // A false return from SaveResults or a thrown exception marks the job as
                        // failed.
                        if (!SaveResults(field, inputImagePath, outputFolderPath))
                        {
                            success = false;
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to save result to {0} ({1}).", outputFolderPath, e.ToString());
                        success = false;
                        return;
                    }

                    // The model is released only after the results have been saved. All earlier
                    // returns leave it loaded.
                    if (model != null)
                        ValbeVio.MainGUI.ObjectManager.Instance.Remove(model, true);
                }
                catch (Exception)
                {
                    success = false;
                }
                finally
                {
                    if (success)
                        this.statusCode = CLQAEStatusCode.CLQ_DONE;
                    else
                    {
                        this.statusCode = CLQAEStatusCode.CLQ_STOPPED;
                        args.Cancel = true;
                    }
                }
            };

            //Handle finished measuring
            processWorker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    throw args.Error;
                }
            };

            //Run the thread
            processWorker.RunWorkerAsync();
        }

        private void OnAbortProcessing()
        {
            // Does nothing before the first job. Otherwise it stops the jobs of the latest
            // controller only, and nothing is posted back to the peer.
            if (progressController != null)
                progressController.KillAllJobs();
		}

		/// <summary>
		/// Must run inside PostCallBack's locked region on the UI thread, because it releases
		/// postLock itself. If the thread does not own the mutex, ReleaseMutex throws and
		/// ForceShutdown falls back to a plain exit.
		/// </summary>
		private void OnShutDown()
		{
            log.Debug("Shutdown called");
			//Release the lock
			log.Debug("Mutex unlocked");
			postLock.ReleaseMutex();
            MainForm mainForm = MainForm.Instance;
            // Stopping before the forms close clears isRegistered, so HandleAppFormClosed does not
            // post a shutdown code back to the peer.
            this.Stop();
			//Good faith attempt to kill it.
			if (mainForm != null)
            {
                if (mainForm.AppForm != null)
                    mainForm.AppForm.Close();
                mainForm.Close();

            }

			// Ends the process with code 0, so nothing after this point in PostCallBack runs.
			Environment.Exit(0);
        }

        /// <summary>
        /// For callers outside the post path. Any exception from OnShutDown, such as releasing a
        /// mutex this thread does not own, still ends the process.
        /// </summary>
        public void ForceShutdown()
        {
            try
            {
                this.OnShutDown();
            }
            catch(Exception)
            {
                Environment.Exit(0);
            }
        }

        //Used to trigger shutdown if the main form closes.
        private void HandleAppFormClosed(object sender, FormClosedEventArgs e)
        {
            // Posts only while registered. This tells the peer the application is going away when
            // a user closes the window.
            if (this.isRegistered)
            {
                this.Post(CQIDCode.CQ_ID_POST_SHUTDOWN_APP);
            }
        }

        /// <summary>
        /// Writes four files into the folder, named from the input file's base name. For example,
        /// input sample.tif gives sample_Result.tif, sample_Field.xlsx, sample_Object.xlsx and
        /// sample_Tracks.xlsx. A blank base name becomes noname. The folder is created if it is
        /// missing.
        /// </summary>
        protected bool SaveResults(Field field, string inputImagePath, string outputFolderPath)
        {
            string exAlias = Path.GetFileNameWithoutExtension(inputImagePath);
            if (string.IsNullOrWhiteSpace(exAlias))
                exAlias = "noname";

            ZTRange zt = ZTRange.GetRange(field);
            bool success = true;
            try
            {
                string resultFilePath = Path.Combine(outputFolderPath, exAlias + "_Result.tif");
                if(!Directory.Exists(outputFolderPath))
                    Directory.CreateDirectory(outputFolderPath);
                // A failed image save still lets the three workbook exports run, but the method
                // then returns false.
                if (!MainGUI.Modules.CoreModule.Instance.SaveFov(field, resultFilePath, progressController, ErrorPolicy.Default))
                {
                    log.Error("Failed to save output image to: " + resultFilePath);
                    success = false;
                }

                string fieldMeasurementFile = Path.Combine(outputFolderPath, exAlias + "_Field.xlsx");
                BioCTUtil.ExportFieldMeasures(field, fieldMeasurementFile);

                string objectMeasurementFile = Path.Combine(outputFolderPath, exAlias + "_Object.xlsx");
                BioCTUtil.ExportObjectMeasures(field, objectMeasurementFile);

                string trackMeasurementFile = Path.Combine(outputFolderPath, exAlias + "_Tracks.xlsx");
                BioCTUtil.ExportTrackMeasures(field, trackMeasurementFile);
            }
            catch(Exception e)
            {
                log.Error("Failed to save result to {0} ({1}).", outputFolderPath, e.ToString());
                success = false;
            }

            return success;
        }

		/// <summary>
		/// Both index arguments are ignored. The peer always receives whatever the last handler or
		/// CheckRecipeLicenses staged in requestedData.
		/// </summary>
		public TagData TagRequestCallback(int expirement, int index)
		{
			log.Debug("Sending message: {0}", ByteToStr(requestedData.Data));
			return requestedData;
		}

		/// <summary>
		/// Joins the application names with commas, for example A, B and C become "A,B,C". An empty
		/// list is sent as a single comma.
		/// </summary>
		private TagData retrieveApplications()
		{
			log.Debug("Responding to application list query");
            //Fill response string.
            StringBuilder recipeListBuilder = new StringBuilder();
            string[] recipeList = getApplications();

            // "," delimit the list
            if (recipeList.Length > 0)
            {
                for (int i = 0; i < recipeList.Length - 1; ++i)
                {
                    recipeListBuilder.Append(recipeList[i]);
                    recipeListBuilder.Append(",");
                }

                recipeListBuilder.Append(recipeList[recipeList.Length - 1]);
            }

            //Insert 'empty' string to keep the remote parser from deleting empty recipe sets.
            if (recipeListBuilder.Length <= 0)
                recipeListBuilder.Append(",");

            TagData response = new TagData();
            response.Data = StrToByte(recipeListBuilder.ToString());
            log.Debug("Sending {0} application(s)", recipeList.Length);
            return response;
		}

        /// <summary>
        /// Same encoding as retrieveApplications, applied to the recipe names of one application.
        /// </summary>
        private TagData retrieveApplicationRecipes(string applicationName)
        {
			log.Debug("RecipeList tag request received");
			
            string[] recipeList = getApplicationRecipes(applicationName);

            //Fill response string.
            StringBuilder recipeListBuilder = new StringBuilder();

            // "," delimit the list
            if (recipeList.Length > 0)
            {
                for (int i = 0; i < recipeList.Length - 1; ++i)
                {
                    recipeListBuilder.Append(recipeList[i]);
                    recipeListBuilder.Append(",");
                }

                recipeListBuilder.Append(recipeList[recipeList.Length - 1]);
            }

            //Insert 'empty' string to keep the remote parser from deleting empty recipe sets.
            if (recipeListBuilder.Length <= 0)
                recipeListBuilder.Append(",");

            TagData response = new TagData();
            response.Data = StrToByte(recipeListBuilder.ToString());
            log.Debug("Recipe list sent AppName: {0}  RecipeCount: {1}", applicationName, recipeList.Length);
            return response;
        }

        /// <summary>
        /// Joins each recipe's LicenseID with commas and substitutes # for a blank id. For example,
        /// ids L1, empty and L3 give "L1,#,L3", one entry per recipe in input order.
        /// </summary>
        private TagData getRecipeLicenses(IRecipe[] recipesToCheck)
        {
			log.Debug("Recipe license tag data created");
            string licenseStr;

            //Fill response string.
            StringBuilder recipeListBuilder = new StringBuilder();

            // "," delimit the list
            if (recipesToCheck.Length > 0)
            {
                for (int i = 0; i < recipesToCheck.Length - 1; ++i)
                {
                    licenseStr = recipesToCheck[i].LicenseID;
                    recipeListBuilder.Append((string.IsNullOrWhiteSpace(licenseStr)) ? "#" : licenseStr);
                    recipeListBuilder.Append(",");
                }

                licenseStr = recipesToCheck[recipesToCheck.Length - 1].LicenseID;
                recipeListBuilder.Append((string.IsNullOrWhiteSpace(licenseStr)) ? "#" : licenseStr);
            }

            //Insert 'empty' string to keep the remote parser from deleting empty recipe sets.
            if (recipeListBuilder.Length <= 0)
                recipeListBuilder.Append(",");

            TagData response = new TagData();
            response.Data = StrToByte(recipeListBuilder.ToString());
			log.Debug("Recipe licenses tag data created.  Number of licenses to check {0}", recipesToCheck.Length);
            return response;
        }

        /// <summary>
        /// A synchronous round trip started from this side. It stages the license list, posts the
        /// load-license code, then requests the peer's answer, reading one byte per recipe where
        /// nonzero means true. An empty input returns an empty array without taking the lock.
        /// </summary>
        public bool[] CheckRecipeLicenses(params IRecipe[] recipesToCheck)
        {
            if (recipesToCheck.Length <= 0)
            {
                return new bool[0];
            }

            bool[] returnStates = new bool[recipesToCheck.Length];
            try
            {
                //Lock the post mutex
                postLock.WaitOne();
                //Put these buffer into the transfer area.
                requestedData = getRecipeLicenses(recipesToCheck);
                Post(CQIDCode.CQ_ID_POST_LOAD_LICENSE);

                TagData responseTag = new TagData();
                commNode.Request(OTHER_PROCESS_ID, ref responseTag);

                for (int index = 0; index < returnStates.Length; index++)
                {
                    // The reply needs at least one byte per recipe. A shorter reply throws
                    // IndexOutOfRangeException, and the catch then reports every recipe as false.
                    returnStates[index] = (responseTag.Data[index] == 0) ? false : true;
                }
            }
            catch (Exception e)
            {
				log.Error("Error checking recipe licenses", e.Message);
                for (int index = 0; index < returnStates.Length; index++)
                {
                    returnStates[index] = false;
                }
            }
            finally
            {
                postLock.ReleaseMutex();
            }

            return returnStates;
        }

		public void Ping()
		{
            // Pings the peer process registered under OTHER_PROCESS_ID.
            commNode.Ping(OTHER_PROCESS_ID);
		}

		/// <summary>
		/// Returns the sorted, distinct application names of all loaded recipes.
		/// </summary>
		/// <returns></returns>
		private string[] getApplications()
		{
            // SortedSet orders the names with the default string comparer and drops repeats. Blank
            // names never enter it.
            SortedSet<string> amRecipeNames = new SortedSet<string>();
            List<IRecipeCollection> recipeNames = SVRecipeExecutor.GetLoadedRecipes();
            // The foreach casts each collection entry to IRecipe, so an entry that is not an
            // IRecipe throws InvalidCastException.
            foreach (IRecipe recipe in recipeNames)
            {
                //Ignore empty names.
                if (string.IsNullOrWhiteSpace(recipe.ApplicationName))
                    continue;

                //Ignore repeat names.
                if (!amRecipeNames.Contains(recipe.ApplicationName))
                    amRecipeNames.Add(recipe.ApplicationName);
            }

            string[] returnString = amRecipeNames.ToArray();
            return returnString;
		}


		private string[] getApplicationRecipes(string applicationName)
		{
			SortedSet<string> recipeSet = new SortedSet<string>();
			List<IRecipeCollection> recipeNames = SVRecipeExecutor.GetLoadedRecipes();
			foreach (IRecipe recipe in recipeNames)
			{
                // Matches with string equality, which is ordinal and case-sensitive. Duplicate
                // recipe names collapse into one, and the result is sorted.
                if (recipe.ApplicationName == applicationName)
                {
                    recipeSet.Add(recipe.Name);
                }
			}

			string[] recipes = recipeSet.ToArray();
			return recipes;
		}

        private IRecipe getRecipe(int recipeUUID)
        {
            // The dictionary indexer throws KeyNotFoundException for a key that was never loaded.
            // A loaded model that is not an IRecipe yields null.
            IRecipe recipe = loadedRecipes[recipeUUID] as IRecipe;
            if (recipe == null)
            {
                log.Debug("No recipe exists with given UUID: ", recipeUUID);
            }

            return recipe;
        }

        //Convert array of bytes to string.
        private string ByteToStr(byte[] str)
        {
            // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so "A" decodes
            // from {0x41,0x00}. The peer must use the same encoding.
            return Encoding.Unicode.GetString(str);
        }

        //Convert string to array of bytes.
        private byte[] StrToByte(string str)
        {
            return Encoding.Unicode.GetBytes(str);
        }
		//Converts a TagData to an array of uints (it just casts so only works from 16 to 64 bit stuff).
        private uint[] decodeIntBuffer(TagData intDataBuffer)
        {
			byte[] data = intDataBuffer.Data;

            byte decodingSize = data[0];
            uint[] outBuffer = new uint[(data.Length - 1) / decodingSize];

            switch (decodingSize)
            {
                case 2:
                    for (int buffPos = 1, outPos = 0; buffPos < data.Length; buffPos += decodingSize, outPos++)
                    {
                        outBuffer[outPos] = BitConverter.ToUInt16(data, buffPos);
                    }
                    break;
                case 4:
                    for (int buffPos = 1, outPos = 0; buffPos < data.Length; buffPos += decodingSize, outPos++)
                    {
                        outBuffer[outPos] = BitConverter.ToUInt32(data, buffPos);
                    }
                    break;
                case 8:
                    for (int buffPos = 1, outPos = 0; buffPos < data.Length; buffPos += decodingSize, outPos++)
                    {
                        // The cast keeps only the low 32 bits of each 8-byte value.
                        outBuffer[outPos] = (uint)BitConverter.ToUInt64(data, buffPos);
                    }
                    break;
                default:
                    throw new Exception("Encoding size not supported");
            }

            return outBuffer;
        }

		/// <summary>
		/// The buffer layout is plane, component, then frame numbers. For example, {1, 2, 5, 6, 7}
		/// sets plane 1, component 2 and the single range 5 to 7. Three or more entries are needed.
		/// With fewer, plane and component become 0 and the range becomes ZTRange.Infinite.
		/// </summary>
		private void decodeApplyFramesAndChannels(RecipeApplyParameters applyParams, uint[] framesAndChannelsBuffer)
		{
			//Short circuit if output cannot physically exist.
			if (framesAndChannelsBuffer.Length <= 2)
			{
				log.Debug("Incomplete sequence data transmitted.  Making range infinite T");
				applyParams.SelectedPlane = 0;
				applyParams.SelectedComponent = 0;
                applyParams.ApplyRanges = new ZTRange[] { ZTRange.Infinite };
                return;
			}
		
			applyParams.SelectedPlane = framesAndChannelsBuffer[0];
			applyParams.SelectedComponent = (int)framesAndChannelsBuffer[1];
			uint[] shortenedBuffer = new uint[framesAndChannelsBuffer.Length - 2];
			// Drops the first two entries, so decodeFrameRanges receives at least one frame
			// number.
			Array.Copy(framesAndChannelsBuffer, 2, shortenedBuffer, 0, shortenedBuffer.Length);
			applyParams.ApplyRanges = decodeFrameRanges(shortenedBuffer);
		}

        /// <summary>
        /// Sorts the frames in place, labels each run of consecutive values, and emits one range
        /// per run. For example, {7,3,4,5,9,10} sorts to {3,4,5,7,9,10}, gets labels {1,1,1,2,3,3},
        /// and yields the runs 3-5, 7-7 and 9-10. A repeated frame breaks a run, so {4,4} gives two
        /// ranges of 4.
        /// </summary>
        private static ZTRange[] decodeFrameRanges(uint[] rangeBuffer)
		{
			const int dummyVal = 0;
			List<ZTRange> zVectors = new List<ZTRange>();
			Array.Sort(rangeBuffer);
			short[] frameCondensedBuff = new short[rangeBuffer.Length];
			short inc = 1;
			for (int loop = 0; loop < (rangeBuffer.Length - 1); loop++)
			{
                frameCondensedBuff[loop] = inc;
				// The input is sorted, so this unsigned difference cannot wrap below zero.
				if (rangeBuffer[loop + 1] - rangeBuffer[loop] != 1)
						inc++;
			}
			frameCondensedBuff[rangeBuffer.Length - 1] = inc;
			
			int SequentialNumber = 1;
			//Push all data as time dimension vectors.
			inc = 1;
			for (int i = 0; i < frameCondensedBuff.Length;)
			{
                SequentialNumber = 1;
				// Counts how many following entries share label i, which gives the length of the
				// run starting at i.
				while ((i + SequentialNumber) < frameCondensedBuff.Length &&
					frameCondensedBuff[i + SequentialNumber] == frameCondensedBuff[i + SequentialNumber - 1])
				{
					SequentialNumber++;
				}

                // The second argument is the run's first frame and the fourth its last. The other
                // arguments are the constants shown.
                zVectors.Add(new ZTRange(dummyVal, (int)rangeBuffer[i], dummyVal, (int)rangeBuffer[i] + SequentialNumber - 1, 1, 1));

				inc++;
				i += SequentialNumber;
			}

            return zVectors.ToArray();
		}
	}
}
