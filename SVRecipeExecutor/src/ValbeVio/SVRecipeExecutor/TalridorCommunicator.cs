/*
 * Bridges this application and a second process over a CQDistNode link, turning numeric codes
 * posted by that process into UI actions such as loading an image, applying a recipe over frame
 * ranges, listing applications or recipes, and shutting down. Inbound codes arrive through
 * PostCallBack, which moves onto the UI thread, takes postLock and dispatches in respondToPostId;
 * handlers then pull their inputs with commNode.Request in a fixed order. Replies go the other
 * way: a handler stores the payload in requestedData and posts a matching done code, and the other
 * process collects it through TagRequestCallback. Start must run before any traffic, since it
 * registers the callbacks.
 */
namespace ValbeVio.SVRecipeExecutor
{
    using ValbeVio.MainGUI;
    using ValbeVio.MainGUI.Utility.WPF;
    using ValbeVio.MainGUI.Views.Imaging;
    using ValbeVio.SVInterface;
    using ValbeVio.SVRecipeExecutor.Controls;
    using DravoNia.Communication;
    using DravoNia.Recipe;
    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Utility;
    using ValbeVio.Presentation.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using CQDistWrapper;
    using ValbeVio.MainGUI.Modules;

    [ModuleAttribute("RecipeExecutor")]
    [DocumentationAttribute("SVRecipeExecutor", Category="Modules")]
    [Spec(2638)]
    [Spec(2639)]
    public class TalridorCommunicator : ICommunicator
    {
        /// <summary>
        /// Name this node registers under in Start; OTHER_PROCESS_ID below is the name that every
        /// Post, Request and Ping targets.
        /// </summary>
        public const string COMMUNICATOR_ID = "default";
        public const string OTHER_PROCESS_ID = "anon";

        public static DravoNia.Utility.LogMessenger log = new DravoNia.Utility.LogMessenger("Talridor Communicator");

        private CQDistNode commNode;

        /// <summary>
        /// Both flags are set together by Start and cleared together by Stop; only isRunning is
        /// exposed, through IsRunning.
        /// </summary>
        private bool isRegistered;
        private bool isRunning;

        /// <summary>
        /// Serializes inbound handling in PostCallBack with the outbound exchange in
        /// CheckRecipeLicenses, since both write requestedData and pull data with commNode.Request.
        /// A Mutex is owned by the thread that waited on it, so each WaitOne is paired with
        /// ReleaseMutex on the same thread in a finally block.
        /// </summary>
        private Mutex postLock;

        /// <summary>
        /// Single outbound reply slot. Each reply handler overwrites it before posting its done
        /// code, and TagRequestCallback hands out whatever it holds at that moment, so a reply must
        /// be collected before the next one is stored.
        /// </summary>
        private CQDistWrapper.TagData requestedData;
		private string imageFilePath;

        public TalridorCommunicator()
        {
            commNode = new CQDistNode();
            postLock = new Mutex(initiallyOwned: false);
        }

        public void Start()
        {
            // Registers the callback set under COMMUNICATOR_ID; from here on the other process can
            // post codes and request tag data.
            commNode.Register(COMMUNICATOR_ID, PostCallBack, ExperimentRequestCallback, ChanRequestCallback,
                MaskRequestCallback, TagRequestCallback);

            isRegistered = true;
            isRunning = true;
            MainForm form = SVRecipeExecutor.MF;
            // Removing the handler before adding it keeps a single subscription even if Start is
            // called more than once, so one form close posts CQID_Quit only once.
            form.AppForm.FormClosed -= new System.Windows.Forms.FormClosedEventHandler(HandleAppFormClosed);
            form.AppForm.FormClosed += new System.Windows.Forms.FormClosedEventHandler(HandleAppFormClosed);
        }

        public void Stop()
        {
            // Returns early when Start hasn't run; otherwise only the two flags are cleared, and
            // the registration on commNode is left as it is.
            if (!isRegistered)
            {
                return;
            }

            isRegistered = false;
            isRunning = false;
        }

        [Spec(2641)]
        public void Post(CQIDCode id)
        {
            log.Debug("Posting message: {0}:", id.ToString());
            // The enum goes over the link as its int value.
            commNode.Post(OTHER_PROCESS_ID, (int)id);
        }

        [Spec(2640)]
        public void PostCallBack(int callCode)
        {
            MainForm form = SVRecipeExecutor.MF;
            // Callbacks can arrive on a non-UI thread; the call re-queues itself onto the form's
            // thread with BeginInvoke and returns, so everything past this point, including the
            // mutex wait, runs on the UI thread.
            if (form.InvokeRequired)
            {
                form.BeginInvoke(new Proc(() => PostCallBack(callCode)));
                return;
            }
            // Blocks while CheckRecipeLicenses holds the lock on another thread, so an inbound
            // code never interleaves its Request calls with a license exchange.
            postLock.WaitOne();
            log.Debug("Mutex locked");

            
            log.Debug("Code {0} received", (CQIDCode)callCode);
            CQIDCode callID = (CQIDCode)callCode;
            try
            {
                respondToPostId(callID); 
            }
            catch (Exception e)
            {
                log.Error("Error occurred in PostCallBack function.  \n{0}\n\n{1}", e.Message, e.StackTrace);
                // Only when the app form isn't visible does a failure also post CQID_Quit to the
                // other process; with the form visible the error is only logged.
                if (!form.AppForm.Visible)
                {
                    commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQID_Quit);
                }
            }
            finally
            {
                log.Debug("Mutex unlocked");
                postLock.ReleaseMutex();
            }
        }

        public Experiment ExperimentRequestCallback(int expirementId)
        {
            throw new NotImplementedException();
        }

        public ChanData ChanRequestCallback(int exp, YZTCM pos)
        {
            throw new NotImplementedException();
        }

        public MaskData MaskRequestCallback(int exp, int index, YZTCM pos)
        {
            throw new NotImplementedException();
        }
        public bool IsRunning
        {
            get { return isRunning; }
        }

        [Spec(2640)]
        private void respondToPostId(CQIDCode callID)
        {
            
            // Each handler either answers with requestedData plus a done code or reads its inputs
            // with commNode.Request; unknown codes are only logged and get no reply.
            switch (callID)
            {
                case CQIDCode.CQID_RunExecutable:
                {
                    this.OnStressTest();
                    break;
                }
                case CQIDCode.CQID_ApplicationQuery:
                {
                    this.OnApplicationListQueried();
                    break;
                }
                case CQIDCode.CQID_FileName:
                {
                    // The trial state is rechecked on each file request; when the trial has
                    // expired without a license, the incoming path tag is still read with one
                    // Request before the dialog is shown.
                    SVRecipeExecutor.InitTrialPeriod(false);
                    if (ApplicationStateModel.IsTrialPeriodExpired && !ApplicationStateModel.IsLicensed)
                    {
                        TagData tagData = new CQDistWrapper.TagData();
                        commNode.Request(OTHER_PROCESS_ID, ref tagData);
                        this.DisplayTrialPeriodOver();

                    }
                    else
                    {
                        this.OnLoadImage();
                    }
                    break; 
                }
                case CQIDCode.CQID_ApplyRecipe:
                {
                    // Same license gate as CQID_FileName; in the expired case the same three tags
                    // OnProcessJob reads are read in the same order before the dialog.
                    SVRecipeExecutor.InitTrialPeriod(false);    
                    if (ApplicationStateModel.IsTrialPeriodExpired && !ApplicationStateModel.IsLicensed)
                    {
                        TagData recipeTag = new TagData();
                        TagData imageTag = new TagData();
                        TagData frameData = new TagData();
                        RecipeApplyParameters applyParams = new RecipeApplyParameters();
                        commNode.Request(OTHER_PROCESS_ID, ref recipeTag);
                        applyParams.RecipeName = ByteToStr(recipeTag.Data);
                        commNode.Request(OTHER_PROCESS_ID, ref imageTag);
                        string imagePath = ByteToStr(imageTag.Data);
                        commNode.Request(OTHER_PROCESS_ID, ref frameData);
                        this.decodeApplyFramesAndChannels(applyParams, decodeIntBuffer(frameData));
                        this.DisplayTrialPeriodOver();

                    }
                    else
                    {
                        this.OnProcessJob();
                    }
                    
                    break;
                }
                case CQIDCode.CQID_Abort:
                {
                    this.OnAbortProcessing();
                    break;
                }
                case CQIDCode.CQID_RecipeQuery:
                {
                    this.OnRecipeListQueried();
                    break;
                }
                case CQIDCode.CQID_Shutdown:
                {
                    this.OnShutDown();
                    break;
                }
                default:
                {
                    TalridorCommunicator.log.Error("Unhandled/unknown CQIDCode encountered {0}", callID);
                    break;
                }
            }

        }

        private void DisplayTrialPeriodOver()
        {
            // ShowDialog blocks until the user closes the window, so both quit codes are posted
            // only afterwards, CQID_AbortAndQuit first.
            Window temp = new Window();
            temp.Content = new PleaseBuyOurSoftwareWindow();
            temp.ShowDialog();
            this.Post(CQIDCode.CQID_AbortAndQuit);
            this.Post(CQIDCode.CQID_Quit);
        }

        private void OnStressTest()
        {
            TalridorCommunicator.log.Debug("Stress test post received");

            // Round-trip check: reads one tag from the other process, logs it, and answers with
            // the current local time as text, which is collected through TagRequestCallback after
            // CQID_ExecComplete.
            CQDistWrapper.TagData msg = new CQDistWrapper.TagData();
            commNode.Request(OTHER_PROCESS_ID, ref msg);
            string tagString = ByteToStr(msg.Data);
            TalridorCommunicator.log.Debug("Message retrieved {0}", tagString);
            requestedData = new CQDistWrapper.TagData();
            requestedData.Data = StrToByte(DateTime.Now.ToString());
            commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQID_ExecComplete);
            
        }


        [Spec(2642)]
        private void OnApplicationListQueried()
        {
            TalridorCommunicator.log.Debug("Application List queried");
            this.requestedData = new CQDistWrapper.TagData();
            // requestedData must hold the comma list before the done code is posted, since the
            // reply is served from requestedData by TagRequestCallback.
            this.requestedData = retrieveApplications();
            this.commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQID_ApplicationQueryDone);
            return;
        }


        [Spec(2643)]
        private void OnRecipeListQueried()
        {
            log.Debug("Recipe List queried");
            this.requestedData = new CQDistWrapper.TagData();
            // An empty BufferedRecipeList is sent as "_", so the payload is never empty; a
            // non-empty list goes as its existing text, UTF-16 encoded.
            this.requestedData.Data = this.StrToByte((SVRecipeExecutor.BufferedRecipeList.Length > 0) ? 
                SVRecipeExecutor.BufferedRecipeList : "_");
            this.commNode.Post(OTHER_PROCESS_ID, (int)CQIDCode.CQID_RecipeQueryDone);
            log.Debug("Sent {0} response.", CQIDCode.CQID_RecipeQueryDone);
        }

        [Spec(2644)]
        private void OnLoadImage()
        {
            DravoNia.Utility.ProfileUtil.RedGateProfileEvent("TalridorComm: Start Loading Image");
            TalridorCommunicator.log.Debug("Load image queried");

            CQDistWrapper.TagData strMsg = new CQDistWrapper.TagData();
            // Pulls the image path from the other process; the path is only used when
            // MainForm.Instance exists.
            commNode.Request(OTHER_PROCESS_ID, ref strMsg);
            string filePath = ByteToStr(strMsg.Data);

            TalridorCommunicator.log.Debug("Received path: {0}", filePath);
            MainForm form = MainForm.Instance;
            
            if (form != null)
            {
                MainGUI.Views.Imaging.RecognitionFrame appFrame = MainForm.Instance.AppForm as MainGUI.Views.Imaging.RecognitionFrame;
                // Signals loading start before the frame is reset; the matching loaded signal
                // comes from the completion delegate.
                ApplicationStateModel.PushCQFieldsLoading(this, new EventArgs());
                SVRecipeExecutor.reinitAppFrame(appFrame);
                // LoadPaths takes the completion delegate and the path; the delegate runs the
                // post-load updates (recent items, wizard image, command requery), while Show on
                // the frame is called as soon as LoadPaths returns.
                form.LoadPaths(new LoadCompleteEvent(delegate(ObjectManager.LoadWorker parent)
                    {
                        ApplicationStateModel.PushCQFieldsLoaded(this, new EventArgs());
                        DravoNia.Utility.ProfileUtil.RedGateProfileEvent("Talridor: Done loading image");
                        SVRecipeExecutor.Instance.UpdateRecentItemMenu(appFrame);
                        SVRecipeExecutor.Instance.UpdateRecipeWizardImage(appFrame.FList);
                        CommandManager.InvalidateRequerySuggested();
                    }), 
                    filePath);

                appFrame.Show();
                DravoNia.Utility.ProfileUtil.RedGateProfileEvent("Talridor: Done Showing Frame");
            }
        }

        [Spec(2645)]
        private void OnProcessJob()
        {
            log.Debug("OnProcessJob called");
            
            CQDistWrapper.TagData recipeTag = new CQDistWrapper.TagData();
            CQDistWrapper.TagData imageTag = new CQDistWrapper.TagData();
            CQDistWrapper.TagData frameData = new CQDistWrapper.TagData();
            RecipeApplyParameters applyParams = new RecipeApplyParameters();

            // The three Requests carry no key, so their order (recipe name, image path, then the
            // frame and channel buffer) is what tells the fields apart.
            commNode.Request(OTHER_PROCESS_ID, ref recipeTag);
            applyParams.RecipeName = ByteToStr(recipeTag.Data);

            commNode.Request(OTHER_PROCESS_ID, ref imageTag);
            string imagePath = ByteToStr(imageTag.Data);

            commNode.Request(OTHER_PROCESS_ID, ref frameData);
            this.decodeApplyFramesAndChannels(applyParams, decodeIntBuffer(frameData));

            MainForm form = MainForm.Instance;
            
            if (form != null)
            {
                MainGUI.Views.Imaging.RecognitionFrame appFrame = MainForm.Instance.AppForm as MainGUI.Views.Imaging.RecognitionFrame;
                SVRecipeExecutor.reinitAppFrame(appFrame);
                // getRecipe returns null for an unknown name; the load still runs and
                // processLoadedImage logs and stops at that point.
                IRecipe recipe = getRecipe(applyParams.RecipeName);
                SVRecipeExecutor.Instance.SelectedRecipe = recipe;
                form.LoadPaths(new LoadCompleteEvent(delegate(ObjectManager.LoadWorker parent)
                    {
                        ApplicationStateModel.PushCQFieldsLoaded(this, new EventArgs());
                        processLoadedImage(applyParams, appFrame, recipe, parent);
                        CommandManager.InvalidateRequerySuggested();
                    }),
                    imagePath);
                appFrame.Show();
            }
        }

        [Spec(2645)]
        private void processLoadedImage(TalridorCommunicator.RecipeApplyParameters applyParams, 
                                        MainGUI.Views.Imaging.RecognitionFrame appFrame,
                                        IRecipe recipe,
                                        ObjectManager.LoadWorker parent)
        {
            // Stops with an exception when the load produced no models or the first model isn't a
            // FieldList.
            if(parent.Models == null || parent.Models.Length == 0 || !(parent.Models[0] is FieldList))
            {
                throw new ApplicationException("Image not loaded successfully.");
            }

            FieldList fields = parent.Models[0] as FieldList;
            FieldListViewModel flvm = new FieldListViewModel(fields);

            // The loaded model only feeds the wizard preview; the apply below works on
            // appFrame.FList, which replaces it in fields.
            SVRecipeExecutor.Instance.UpdateRecipeWizardImage(flvm); 
            SVRecipeExecutor.Instance.SelectedRecipe = recipe;

            fields = appFrame.FList;

            if (recipe == null)
            {
                log.Error("Recipe {0} not found, nothing applied.", applyParams.RecipeName);
                return;
            }

            ZTRange[] zRanges = applyParams.ApplyRanges;

            log.Debug("Apply recipe on image.  Recipe:{0}   Range Count: {1}  Plane/Component: {2}/{3}",
                applyParams.RecipeName, 
                applyParams.ApplyRanges.Length,
                applyParams.SelectedPlane,
                applyParams.SelectedComponent);

            // Start value only; each field recomputes channelIndex below. After the loop it holds
            // the last field's value, which the completion delegate uses as the active channel.
            int channelIndex = (int)applyParams.SelectedPlane;
            FieldList modifiedFields = null;
            List<int> modifiedChannels = new List<int>();
            
            foreach(Field fld in fields.Fields)
            {
                // Set all channels read-only so multi-range apply works on recipes with SelectChannel
                foreach (Image img in fld.Channels)
                {
                    img.ReadOnly = true;
                }

                // Plane 0 means the component picks the channel: for multi-component fields
                // component 0, 1, 2 map to channel 2, 1, 0 and anything else gives -1, an
                // intensity image; single-component fields use the component as the index
                // directly. A non-zero plane is the channel index itself. Example: plane 0,
                // component 0 on a colour field gives channel 2.
                if(applyParams.SelectedPlane == 0)
                {
                    if(fld.IsMultiComponent)
                    {
                        switch (applyParams.SelectedComponent)
	                    {
                            case 0:
                                channelIndex = 2; // Blue 
                                break;
                            case 1:
                                channelIndex = 1; // Green
                                break;
                            case 2:
                                channelIndex = 0; // Red
                                break;
                            case -1:
                            default:
                                channelIndex = -1;
                                break;
	                    }
                    }
                    else
                    {
                        channelIndex = applyParams.SelectedComponent;
                    }
                }
                else
                {
                    channelIndex = (int)applyParams.SelectedPlane;
                }

                // A positive index moves that channel to position 0 so the recipe runs on it, then
                // fixes mask links for the new order; index 0 is already first and needs no
                // change. Example: channel 2 of [R,G,B] gives [B,R,G].
                if (channelIndex > 0)
                {
                    Image selChan = ImagingUtility.GetChannel(fld, channelIndex);

                    if (selChan != null)
                    {
                        fld.Channels.RemoveAt(channelIndex);
                        fld.Channels.Insert(0, selChan);
                        ImagingUtility.FixupMaskAssignments(fld);

                        if (modifiedFields == null)
                        {
                            modifiedFields = new FieldList();
                        }

                        modifiedFields.Fields.Add(fld);
                    }
                }
                else if (channelIndex < 0)
                {
                    // A negative index adds a combined intensity channel at position 0. It is left
                    // writable while every original channel was just made read-only, which is how
                    // the completion delegate tells it apart later.
                    IJobController job = new DummyJobController();
                    using (IJob dummyJob = job.StartJob("Generating intensity image"))
                    {
                        Image combImage = ImageVis.GetCombinedGrayscaleImage(fld, GrayscaleMethod.Intensity);
                        if (combImage != null)
                        {
                            combImage.ReadOnly = false;
                            ImagingUtility.AddChannel(fld, combImage, 0);

                            if (modifiedFields == null)
                            {
                                modifiedFields = new FieldList();
                            }

                            modifiedFields.Fields.Add(fld);
                        }
                    }
                }

                // This list gets one entry per modified field. The completion handler reads it with
                // the same index as modifiedFields.
                if (modifiedFields != null && modifiedFields.Fields.Count > modifiedChannels.Count)
                {
                    modifiedChannels.Add(channelIndex);
                }
            }


            // The window title falls back to the recipe name when the recipe has no application
            // name.
            appFrame.Title = string.IsNullOrWhiteSpace(recipe.ApplicationName) ? recipe.Name : recipe.ApplicationName;

            ValbeVio.SVInterface.SVInterface svInterface = ValbeVio.SVInterface.SVInterface.Instance;
            // Runs the recipe over every field of the frame and every decoded range; the delegate
            // runs when the apply completes and reverses the channel changes recorded above.
            svInterface.StartMultiRangeRecipeApply(new[] { recipe }, fields.Fields.ToArray(), zRanges,
                    delegate(object sender, RunWorkerCompletedEventArgs args)
                    {
                        if(modifiedFields != null)
                        {
                            Field fld = null;
                            for (int i = 0; i < modifiedFields.Fields.Count; ++i)
                            {
                                fld = modifiedFields.Fields[i];
                                // Moves channel 0 back to the position it came from: [B,R,G] with
                                // recorded index 2 becomes [R,G,B] again. Skipped when fewer than
                                // two channels remain.
                                if (modifiedChannels[i] > 0)
                                {
                                    if (fld.Channels.Count > 1)
                                    {
                                        Image tmp = ImagingUtility.GetChannel(fld, 0);
                                        fld.Channels.RemoveAt(0);
                                        fld.Channels.Insert(modifiedChannels[i], tmp);
                                        ImagingUtility.FixupMaskAssignments(fld);
                                    }
                                }
                                else if (modifiedChannels[i] < 0)
                                {
                                    Image tmp = ImagingUtility.GetChannel(fld, 0);
                                    // Only a writable channel 0 is the added intensity image; each
                                    // of its masks is passed to AddMask with -1 before that
                                    // channel is deleted.
                                    if (tmp != null && !tmp.ReadOnly)
                                    {
                                        Image[] masks = ImagingUtility.GetMasks(fld, 0);
                                        foreach (Image mask in masks)
                                        {
                                            ImagingUtility.AddMask(fld, mask, -1);
                                        }
                                        ImagingUtility.DeleteChannel(fld, 0, false);
                                    }
                                }
                            }
                        }

                        // channelIndex is the captured loop variable, so it holds the value
                        // computed for the last field.
                        appFrame.Viewer.ActiveChannelIndex = channelIndex;
                        appFrame.Viewer.ActiveMaskIndex = 0;

                        // A cancelled apply aborts the executor instance; any other result only
                        // leaves the view updated.
                        if (args.Result is RecipeApplyStatus &&
                            (RecipeApplyStatus)args.Result == RecipeApplyStatus.Cancelled)
                        {
                            SVRecipeExecutor.Instance.AbortInstance();
                        }
                    });
            // Called once the apply has been started; the completion delegate does its own work
            // separately.
            SVRecipeExecutor.Instance.UpdateRecentItemMenu(appFrame);
        }

        [Spec(2646)]
        private void OnAbortProcessing()
        {
            throw new NotImplementedException();
        }

        [Spec(2647)]
        private void OnShutDown()
        {
            // Clears the flags first, then closes the app form before the main form, then ends the
            // message loop. Closing the app form raises FormClosed, so HandleAppFormClosed also
            // posts CQID_Quit during shutdown.
            log.Debug("Shutdown called");
            Stop();
            if (MainForm.Instance != null)
            {
                if (MainForm.Instance.AppForm != null)
                {
                    MainForm.Instance.AppForm.Close();
                }
                MainForm.Instance.Close();
            }
            System.Windows.Forms.Application.Exit();
        }

        private void HandleAppFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Tells the other process to quit whenever the app form closes, whether the user
            // closed it or OnShutDown did.
            this.Post(CQIDCode.CQID_Quit);
        }

        public TagData TagRequestCallback(int expirement, int index)
        {
        
            // Serves the current requestedData for any request and ignores both arguments; the
            // payload is logged as UTF-16 text first.
            log.Debug("Sending message: {0}", ByteToStr(requestedData.Data));
            return requestedData;
  

        }

        [Spec(2642)]
        private CQDistWrapper.TagData retrieveApplications()
        {
            log.Debug("Responding to application list query");
            StringBuilder applicationBuff = new StringBuilder();
            

            // The sorted, de-duplicated names are joined with commas, e.g. ["A","B","C"] gives
            // "A,B,C"; an empty set becomes a single comma.
            string[] applications = this.getApplications();

            if (applications.Length > 0)
            {
                int i;
                for (i = 0; i < applications.Length - 1;i++)
                {
                    applicationBuff.Append(applications[i]);
                    applicationBuff.Append(",");
                }

                applicationBuff.Append(applications[applications.Length - 1]);
            }

            // Must return a non-zero string...we will return the empty string 
            if (applicationBuff.Length <= 0)
            {
                applicationBuff.Append(",");
            }


            byte[] data = StrToByte(applicationBuff.ToString());

            CQDistWrapper.TagData blob = new CQDistWrapper.TagData();
            blob.Data = data;

            log.Debug("Sending {0} application(s)", applications.Length);
            return blob;

            
        }

        [Spec(2643)]
        private CQDistWrapper.TagData getRecipeLicenses(IRecipe[] recipesToCheck)
        {
            log.Debug("Recipe license tag data created");

            StringBuilder licensesBuff = new StringBuilder();

            int i;
            string license;
            if (recipesToCheck.Length > 0)
            {
                // One entry per recipe in input order, so position i in the string matches recipe
                // i; blank license ids become "#". Example: ids "L1", null, "L3" give "L1,#,L3".
                for (i = 0; i < recipesToCheck.Length - 1; i++)
                {
                    license = recipesToCheck[i].LicenseID;
                    licensesBuff.Append((string.IsNullOrWhiteSpace(license)) ? "#" : license);
                    licensesBuff.Append(",");
                }

                license = recipesToCheck[recipesToCheck.Length - 1].LicenseID;
                licensesBuff.Append((string.IsNullOrWhiteSpace(license)) ? "#" : license);
            }

            // Must return a non-zero string...we will return the empty string 
            if (licensesBuff.Length <= 0)
            {
                licensesBuff.Append(",");
            }

            
            CQDistWrapper.TagData blob = new CQDistWrapper.TagData();
            blob.Data = StrToByte(licensesBuff.ToString());

            log.Debug("Recipe licenses tag data created.  Number of licenses to check {0}", recipesToCheck.Length);
            return blob;
        }

        [Spec(2643)]
        public bool[] CheckRecipeLicenses(params IRecipe[] recipesToCheck)
        {
            // No recipes means no exchange: the mutex isn't taken and an empty array is returned.
            if (recipesToCheck.Length <= 0)
            {
                return new bool[0];
            }

            bool[] retVal = new bool[recipesToCheck.Length];

            try
            {
                // Holding the lock keeps an inbound PostCallBack from overwriting requestedData or
                // issuing its own Request between the post and the Request below.
                postLock.WaitOne();

                requestedData = getRecipeLicenses(recipesToCheck);
                // Posts the done code so the other process fetches the license list through
                // TagRequestCallback, then pulls its answer: one byte per recipe in the same
                // order, with non-zero meaning licensed.
                this.Post(CQIDCode.CQID_RecipeLicenseQueryDone);

                CQDistWrapper.TagData licenseCheckResult = new CQDistWrapper.TagData();
                commNode.Request(OTHER_PROCESS_ID, ref licenseCheckResult);

                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = licenseCheckResult.Data[i] != 0;
                }
            }
            catch (Exception e)
            {
                TalridorCommunicator.log.Error("Error checking recipe licenses", e.Message);

                // Any failure, including a reply shorter than the recipe count, leaves every entry
                // false.
                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = false;
                }
            }
            finally
            {
                postLock.ReleaseMutex();
            }

            return retVal;
        }

        public void Ping()
        {
            commNode.Ping(TalridorCommunicator.OTHER_PROCESS_ID);
        }

        [Spec(2642)]
        private string[] getApplications()
        {
            // The SortedSet both removes duplicates and orders the names; blank converted names
            // are left out.
            SortedSet<string> appNames = new SortedSet<string>();
            string appName;
            foreach (IRecipeViewModel curr in SVRecipeExecutor.Instance.GetRecipeSet())
            {
                appName = RecipeUtil.convertApplicationName(curr.Application);
                if( !string.IsNullOrWhiteSpace(appName) && !appNames.Contains(appName) )
                {
                    appNames.Add(appName);
                }
            }

            return appNames.ToArray();
        }


        private IRecipe getRecipe(string uniqueName)
        {
            // Exact, case-sensitive match on RecipeName; the first match wins, and null is
            // returned when nothing matches.
            foreach (IRecipeViewModel curr in SVRecipeExecutor.Instance.GetRecipeSet())
            {
                if (string.Equals(uniqueName, curr.RecipeName))
                {
                    return curr.RecipeModel;
                }
            }

            log.Debug( "No recipe named {0} exists", uniqueName );
            return null;
        }


        [Spec(2644)]
        private FieldList loadImage(string path)
        {
            IModel retVal = null;
            try
            {
                //check to see if the file exists
                if (File.Exists(path))
                {
                    IModel loaded = ValbeVio.MainGUI.ObjectManager.Instance.Load(path);
                    if (loaded is FieldList)
                    {
                        imageFilePath = path;
                        return loaded as FieldList;
                    }
                }
            }
            catch (Exception e)
            {
                TalridorCommunicator.log.Error("Error loading image. \n{0}\n\n {1}", e.Message, e.StackTrace);
            }
            return retVal as FieldList;
        }

        private string ByteToStr(byte[] str)
        {
            // Encoding.Unicode is UTF-16 little-endian with no byte-order mark, so "A" becomes the
            // two bytes 0x41 0x00; StrToByte uses the same encoding, and all string tags in both
            // directions go through this pair.
            return Encoding.Unicode.GetString(str);
        }

        private byte[] StrToByte(string str)
        {
            return Encoding.Unicode.GetBytes(str);
        }

        private uint[] decodeIntBuffer(CQDistWrapper.TagData intDataBuffer)
        {
            byte[] bytes = intDataBuffer.Data;
            // The first byte is the width of each value (2, 4 or 8 bytes); the remaining bytes are
            // values read with BitConverter in the machine's byte order, with 8-byte values cut to
            // 32 bits. Example: [4, 1,0,0,0, 2,0,0,0] on a little-endian machine gives a count of
            // (9-1)/4 = 2 and the values 1, 2.
            byte step = bytes[0];

            uint[] retVal = new uint[(bytes.Length - 1) / step];

            switch (step)
            {
                case 2:
                {
                    for (int i = 1, j = 0; i < bytes.Length; i += step, ++j)
                    {
                        retVal[j] = BitConverter.ToUInt16(bytes, i);
                    }
                    break;
                }
                case 4:
                {
                    for (int i = 1, j = 0; i < bytes.Length; i += step, ++j)
                    {
                        retVal[j] = BitConverter.ToUInt32(bytes, i);
                    }
                    break;
                }
                case 8:
                {
                    for (int i = 1, j = 0; i < bytes.Length; i += step, ++j)
                    {
                        retVal[j] = (uint)BitConverter.ToUInt64(bytes, i);
                    }
                    break;
                }
                default:
                    {
                        throw new Exception("Encoding size not supported");
                    }

            }

            return retVal;
        }


        private void decodeApplyFramesAndChannels(RecipeApplyParameters applyParams, uint[] framesAndChannelsBuffer)
        {
            // Two or fewer values can't hold plane, component and a frame, so the defaults are
            // plane 0, component 0 and one infinite range. Otherwise the layout is [plane,
            // component, frames...]: for example [0, 1, 5, 3, 4, 9] gives plane 0, component 1 and
            // frames 5, 3, 4, 9.
            if (framesAndChannelsBuffer.Length <= 2)
            {
                log.Debug("Incomplete sequence data transmitted.  Making range infinite T");
                applyParams.SelectedPlane = 0;
                applyParams.SelectedComponent = 0;
                applyParams.ApplyRanges = new ZTRange[] { ZTRange.Infinite };
                return;
            }

            // The TALRIDOR Tool sends selected plane and component separately 
            applyParams.SelectedPlane = framesAndChannelsBuffer[0];
            applyParams.SelectedComponent = (int)framesAndChannelsBuffer[1];

            uint[] rawRangePts = new uint[framesAndChannelsBuffer.Length - 2];
            Array.Copy(framesAndChannelsBuffer, 2, rawRangePts, 0, rawRangePts.Length);
            applyParams.ApplyRanges = decodeFrameRanges(rawRangePts);

        }


        private static ZTRange[] decodeFrameRanges(uint[] rangeBuffer)
        {
            int z = 0;
            List<ZTRange> retVal = new List<ZTRange>();

            // Sorting in place means frames may arrive in any order. Each value then gets a run
            // number that goes up after any gap, so sorted 3, 4, 5, 9 gets 1, 1, 1, 2; a repeated
            // value also starts a new run, because 3 - 3 isn't 1.
            Array.Sort(rangeBuffer, 0, rangeBuffer.Length);

            short[] seqNums = new short[rangeBuffer.Length];
            short seqNumIndex = 1;
            for (int i = 0; i < (rangeBuffer.Length - 1); ++i)
            {
                seqNums[i] = seqNumIndex;
                if (rangeBuffer[i + 1] - rangeBuffer[i] != 1)
                {
                    ++seqNumIndex;
                }
            }

            seqNums[rangeBuffer.Length - 1] = seqNumIndex;


            // Walks the runs: each stretch of equal run numbers becomes one ZTRange, with z fixed
            // at 0 as the first and third arguments and the run's first and last value as the
            // second and fourth. For 3, 4, 5, 9 this gives 3 to 5 and 9 to 9.
            int range = 1;
            seqNumIndex = 1;
            int act = 0;
            while (act < seqNums.Length)
            {
                range = 1;
                while (act + range < seqNums.Length && seqNums[act + range] == seqNums[act + range - 1])
                {
                    ++range;
                }

                retVal.Add(new ZTRange(z, (int)rangeBuffer[act], z, (int)rangeBuffer[act] + range - 1, 1, 1));
                ++seqNumIndex; // Skip over the range we just covered
                act += range;
            }

            return retVal.ToArray();
        }


        /// <summary>
        /// Holds what OnProcessJob reads from the other process: the recipe name, plus the plane,
        /// component and frame ranges filled in by decodeApplyFramesAndChannels.
        /// </summary>
        private class RecipeApplyParameters
        {
            public string RecipeName { get; set; }
            public uint SelectedPlane { get; set; }
            public int SelectedComponent { get; set; }
            public ZTRange[] ApplyRanges { get; set; }
        }
    }
}
