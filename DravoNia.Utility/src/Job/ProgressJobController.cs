/*
 * Tracks nested progress for long-running work as a stack of scopes, each splitting its share into
 * a count of items. Callers open a scope with StartJob or StartNestedJob, call Advance on it for
 * each item, and Dispose it when done. The scope's Progressed and Finished delegates call back
 * into the controller, which either recomputes the two bar values or pops the stack and folds a
 * share into the parent. Scopes must be disposed innermost first, because ScopeFinished pops the
 * stack top rather than the sender. KillAllJobs sets the abort flag, after which the next Advance
 * or scope AbortThrow throws AbortException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DravoNia.Utility.Job {
    /// <summary>
    /// Tracks progress using ProgressJobScope objects.
    /// </summary>
    public class ProgressJobController : IJobController {

        #region Inner classes

        /// <summary>
        /// One level of the stack; its progress is jobsFinished out of totalJobs, plus a fraction
        /// pushed up by finished child scopes.
        /// </summary>
        class ProgressJobScope : IJob, IDisposable {

            /// <summary>
            /// Called by Dispose and AbortThrow; the controller attaches ScopeFinished here, which
            /// pops the scope normally but only raises ProgressFinished after an abort.
            /// </summary>
            public EventHandler Finished; // also acts as abort callback
            public EventHandler Progressed;
            public event PropertyChangedEventHandler DescriptionChanged;

            private void NotifyPropertyChanged(String propertyName) {

                PropertyChangedEventHandler handler = DescriptionChanged;
                if (handler != null) {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public ProgressJobController Controller { get; private set; }

            double percentOfCurrentJobCompleted = 0.0;
            public double PercentOfCurrentJobCompleted {
                get {
                    return this.percentOfCurrentJobCompleted;
                }
                set {
                    this.percentOfCurrentJobCompleted = value;
                }
            }

            private int jobsFinished = 0;
            private int totalJobs = 1;
            public int TotalJobs {
                get {
                    return totalJobs;
                }
                set {
                    this.totalJobs = value;
                }
            }

            private string description = string.Empty;
            public string Description {
                get {
                    return this.description;
                }
                set {
                    // Only a real change raises DescriptionChanged; the constructor sets
                    // Description before any handler is attached, so the initial text raises no
                    // event.
                    if (this.description != value) {
                        this.description = value;
                        this.NotifyPropertyChanged("Description");
                    }
                }
            }

            public bool IsAbortable {
                get;
                private set;
            }

            public ProgressJobScope(int itemCount, string description, ProgressJobController controller, bool abortable = true) {
                // A count of zero or less becomes 1, so AmountCompleted never divides by zero.
                itemCount = Math.Max(itemCount, 1);
                this.totalJobs = itemCount;
                this.Description = description;
                this.IsAbortable = abortable;
                this.Controller = controller;
            }

            string IJob.Description {
                get {
                    return this.Description;
                }
                set {
                    this.Description = value;
                }
            }

            public TimeSpan Elapsed {
                get { return TimeSpan.FromSeconds(1); }
            }

            /// <summary>
            /// Example: 4 items with 1 advanced and 0.125 added by finished children gives 1/4 +
            /// 0.125 = 0.375.
            /// </summary>
            public double AmountCompleted {
                get {
                    return (double)jobsFinished / totalJobs + this.PercentOfCurrentJobCompleted;
                }
            }

            /// <summary>
            /// Resetting the child share here means fractions from finished children count only
            /// toward the current item. The abort check comes after the notification, so the step
            /// is still reported before AbortException is thrown.
            /// </summary>
            public void Advance() {
                jobsFinished++;
                this.PercentOfCurrentJobCompleted = 0.0;
                Progressed(this, EventArgs.Empty);
                if (Controller.IsAborted) {
                    throw new AbortException("Recipe processing aborted.");
                }
            }

            /// <summary>
            /// Does nothing unless the controller is aborted. In that case it shows "Aborting",
            /// calls Finished, which sees the flag and leaves the stack alone, and then throws.
            /// </summary>
            public void AbortThrow() {
                if (Controller.IsAborted) {
                    this.Description = "Aborting";
                    if (Finished != null)
                        Finished(this, EventArgs.Empty);
                    throw new AbortException("Recipe processing aborted.");
                }
            }

            /// <summary>
            /// Setting jobsFinished to totalJobs makes AmountCompleted at least 1 before Finished
            /// lets the controller pop this scope.
            /// </summary>
            public void Dispose() {
                jobsFinished = totalJobs;
                this.PercentOfCurrentJobCompleted = 0.0;
                if (Finished != null)
                    Finished(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Private Members

        /// <summary>
        /// The top is the innermost open scope, and enumerating a Stack runs from top to bottom.
        /// </summary>
        Stack<ProgressJobScope> jobScopes = new Stack<ProgressJobScope>();


        #endregion // Private members

        public event PropertyChangedEventHandler DescriptionChanged;
        public EventHandler ProgressChanged;
        public EventHandler ProgressFinished;

        double bottomBarProgress;
        public double BottomBarProgress {
            get {
                return this.bottomBarProgress;
            }
            set {
                bottomBarProgress = value;
            }
        }

        double topBarProgress;
        public double TopBarProgress {
            get {
                return this.topBarProgress;
            }
            set {
                this.topBarProgress = value;
            }
        }

        bool isAborted = false;
        public bool IsAborted {
            get {
                return this.isAborted;
            }
            set {
                this.isAborted = value;
            }
        }

        public int JobCount {
            get {
                return this.jobScopes.Count();
            }
        }

        // Derived
        int totalWorkSections;


        /// <summary>
        /// Returns an empty string when no scope is open.
        /// </summary>
        public string GetCurrentDescription() {
            string currentWorkScopeDescription = string.Empty;
            if (this.jobScopes.Count > 0)
                currentWorkScopeDescription = this.jobScopes.Peek().Description;
            return currentWorkScopeDescription;
        }

        /// <summary>
        /// Peek throws InvalidOperationException when no scope is open.
        /// </summary>
        public double GetItemCount() {
            return this.jobScopes.Peek().TotalJobs;
        }

        public IJob StartJob() {
            return StartJob(1, string.Empty);
        }

        public IJob StartJob(bool trackProgress) {
            return StartJob(1, string.Empty);
        }

        public IJob StartJob(string description) {     // For convenience
            return StartJob(1, description);
        }

        /// <summary>
        /// Open scopes stay on the stack; the flag stops the work at the next Advance or scope
        /// AbortThrow, and only Reset clears it.
        /// </summary>
        public void KillAllJobs() {
            this.IsAborted = true;
            if (this.ProgressFinished != null)
                this.ProgressFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Open up a new section of the progress bar
        /// </summary>
        /// <param name="itemCount">Number of discrete items of work to be completed before this progress is finished.</param>
        /// <param name="description">Description of this unit of work.</param>
        public IJob StartJob(int itemCount, string description) {
            var scope = new ProgressJobScope(itemCount, description, this);

            // Adds the raw count, then clamps the running total to at least 1; the scope has
            // already clamped its own count.
            totalWorkSections += itemCount;
            if (totalWorkSections < 1) {
                totalWorkSections = 1;
            }

            scope.Progressed += this.ScopeProgressChanged;
            scope.Finished += this.ScopeFinished;

            jobScopes.Push(scope);
            scope.DescriptionChanged += new PropertyChangedEventHandler(ProgressJobController_DescriptionChanged);

            // StartJob notifies listeners at once, while StartNestedJob does not.
            if (ProgressChanged != null) {
                this.ProgressChanged(this, EventArgs.Empty);
            }

            return scope;
        }

        // Just pass this up the line.
        void ProgressJobController_DescriptionChanged(object sender, PropertyChangedEventArgs e) {
            PropertyChangedEventHandler handler = DescriptionChanged;

            if (handler != null) {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Folds the stack from the innermost scope outward: at each step the running value is
        /// divided by that scope's TotalJobs and its AmountCompleted is added. Example: an inner
        /// scope of 2 items at 0.5 under an outer scope of 4 items at 0.25 gives 0.5, then 0.5/4 +
        /// 0.25 = 0.375 for the top bar; the bottom bar keeps the value before the last step, 0.5.
        /// </summary>
        public void ScopeProgressChanged(object sender, EventArgs e) {

            double progressBarUpperSectionProgress = 0;
            double progressBarLowerSectionProgress = 0;

            foreach (var job in jobScopes) {

                // When the loop ends, this holds the value from before the outermost scope was
                // folded in.
                progressBarLowerSectionProgress = progressBarUpperSectionProgress;

                progressBarUpperSectionProgress /= job.TotalJobs;
                progressBarUpperSectionProgress += job.AmountCompleted;
            }

            // Math.Max stops the top bar from moving backwards; with an empty stack both sums are
            // 0, so the top bar keeps its last value.
            TopBarProgress = Math.Max(progressBarUpperSectionProgress, TopBarProgress);
            BottomBarProgress = progressBarLowerSectionProgress;

            if (ProgressChanged != null) {
                this.ProgressChanged(this, EventArgs.Empty);
            }

        }

        public void ScopeFinished(object sender, EventArgs e) {
            // After an abort nothing is popped, so each scope's Finished just raises
            // ProgressFinished again.
            if (IsAborted == true) {
                if (ProgressFinished != null) {
                    ProgressFinished(this, EventArgs.Empty);
                }
                return;          // Already finished, don't keep trying to progress
            }

            // Pops the stack top, not the sender, which holds only when scopes finish innermost
            // first.
            var scope = jobScopes.Pop();
            if (jobScopes.Count > 0) {

                // Example: a child of 2 items finishing under a parent of 4 items adds 1/(2*4) =
                // 0.125 to the parent's current item share.
                double scopePercentContribution = 1.0 / (scope.TotalJobs * jobScopes.Peek().TotalJobs);
                jobScopes.Peek().PercentOfCurrentJobCompleted += Math.Min(scopePercentContribution, 1);

            } else {
                // The outermost scope is done, so both bars show complete.
                TopBarProgress = 1;
                BottomBarProgress = 1;
            }

            if (ProgressChanged != null) {
                this.ProgressChanged(this, EventArgs.Empty);
            }

            if (jobScopes.Count == 0) {                 // We're fully done now, tell who's listening to us!
                if (ProgressFinished != null) {
                    ProgressFinished(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Prints the open scopes outermost first, each one tab deeper than its parent, then three
        /// blank lines. ToList on a Stack is top-first, so the loop starts at the last index.
        /// </summary>
        private void printDebugScope() {    // used for debugging

            List<ProgressJobScope> jobScopes2 = jobScopes.ToList();
            int[] scopeTotals = new int[jobScopes2.Count];
            int val = 0;
            for (int i = jobScopes2.Count - 1; i >= 0; i--) {
                val += jobScopes2[i].TotalJobs;
                scopeTotals[i] = val;
            }

            for (int i = jobScopes2.Count - 1; i >= 0; i--) {
                for (int tab = 0; tab < jobScopes2.Count - i; tab++) {
                    Console.Write("\t");
                }

                Console.WriteLine("{0}: {1}", jobScopes2[i].AmountCompleted, jobScopes2[i].Description);
            }

            for (int doit = 0; doit < 3; doit++) {

                Console.WriteLine();
            }

        }

        #region v.2 spec additions
        public IJob StartNestedJob(double itemCount) {
            return this.StartNestedJob(itemCount, string.Empty);
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.9 opens 2 items, and 0.5 becomes 0, which is then
        /// clamped to 1.
        /// </summary>
        public IJob StartNestedJob(double itemCount, string description) {
            return this.StartNestedJob((int)itemCount, description);
        }

        public IJob StartNestedJob(int itemCount, string description) {
            if (itemCount < 1) {
                itemCount = 1;
            }
            var scope = new ProgressJobScope(itemCount, description, this);

            totalWorkSections += itemCount;

            scope.Progressed += ScopeProgressChanged;
            scope.Finished += ScopeFinished;

            jobScopes.Push(scope);
            scope.DescriptionChanged += new PropertyChangedEventHandler(ProgressJobController_DescriptionChanged);

            return scope;
        }

        public bool IsAbortFlag() {
            return this.IsAborted;
        }

        /// <summary>
        /// Throws every time, unlike the scope's AbortThrow, which checks the abort flag first.
        /// </summary>
        public void AbortThrow() {
            throw new AbortException("Recipe canceled.");
        }

        /// <summary>
        /// Drops every open scope without calling its Finished, so no ProgressFinished is raised.
        /// </summary>
        public void Reset() {
            this.TopBarProgress = 0.0;
            this.BottomBarProgress = 0.0;
            this.jobScopes.Clear();
            this.IsAborted = false;
        }

        /// <summary>
        /// Leaves the top bar, the stack and the abort flag unchanged.
        /// </summary>
        public void ResetProgress() {
            this.BottomBarProgress = 0.0;
        }
        #endregion
    }
}
