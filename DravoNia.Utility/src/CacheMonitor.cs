/*
 * A Windows Forms control that shows the live state and history of an ICache and lets the user
 * change its limits and run actions on it. The constructor builds the controls, fills them once
 * with Sync, sets up the refresh timer and then subscribes to the cache's insertion, removal, hit
 * and miss events; OnHandleDestroyed removes those subscriptions. Sync copies cache state into
 * labels and up-downs, while the up-down handlers store user input in the temp fields and the
 * limit check boxes push those fields into the cache. A limit of -1 means no limit for count and
 * cost, and TimeSpan.MaxValue means no limit for age. When the timer is off, cache events trigger
 * the refreshes instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;


namespace DravoNia.Utility
{
	public class CacheMonitor : UserControl
	{
		private static readonly LogMessenger Msg = new LogMessenger("CacheMonitor");

		/// <summary>
		/// Assigned once in the constructor; every handler reads and writes the cache through this
		/// field.
		/// </summary>
		private ICache cache;
		/// <summary>
		/// Copy of beepCheck.Checked, read by HandleRemoval on each removal.
		/// </summary>
		private bool beep;
		/// <summary>
		/// Tick count of the last beep, used to allow at most one beep per second.
		/// </summary>
		private long lastBeep;

		/// <summary>
		/// The monitored cache
		/// </summary>

		public ICache Cache
		{
			get { return cache; }
		}

		/// <summary>
		/// Constructor - requires the cache to monitor
		/// </summary>

		public CacheMonitor(ICache cache)
		{
			InitializeComponent();

			// beep is still false here, so the box starts unchecked.
			beepCheck.Checked = beep;

			this.cache = cache;

			// cache is dereferenced here, so a null cache fails at this point before any event is
			// subscribed.
			typeLabel.Text = string.Format("Cache <{0}, {1}>", 
				cache.KeyType.Name, cache.ValueType.Name);

			// Sync does nothing while the control is not Visible; OnVisibleChanged catches up
			// later.
			this.Sync();
			// intervalUpDown starts at zero, so the timer stays off and cache events drive
			// refreshes until the user picks an interval.
			this.UpdateTimer();

			cache.Insertion += new EventHandler<CacheEventArgs>(this.HandleInsertion);
			cache.Removal += new EventHandler<CacheEventArgs>(this.HandleRemoval);
			cache.Hit += new EventHandler<CacheEventArgs>(this.HandleHit);
			cache.Miss += new EventHandler<CacheEventArgs>(this.HandleMiss);
		}

        /// <summary>
        /// Event handler system
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
			// Removing a new delegate instance works because delegates compare equal when their
			// target and method match.
			cache.Insertion -= new EventHandler<CacheEventArgs>(this.HandleInsertion);
			cache.Removal -= new EventHandler<CacheEventArgs>(this.HandleRemoval);
			cache.Hit -= new EventHandler<CacheEventArgs>(this.HandleHit);
			cache.Miss -= new EventHandler<CacheEventArgs>(this.HandleMiss);
		}

		/// <summary>
		/// Performance optimization
		/// </summary>

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// While the control was hidden, Sync skipped every update, so showing it refreshes
			// once. With the timer running, the next tick does this instead.
			if(this.Visible && ! timer1.Enabled)
			{
				this.Sync();
			}
		}

		/// <summary>
		/// Synchronize the timer
		/// </summary>

		protected void UpdateTimer()
		{
			// The interval is in whole seconds and zero turns the timer off; for example, 5 gives
			// a 5000 ms tick.
			if((int) intervalUpDown.Value > 0)
			{
				timer1.Interval = (int) intervalUpDown.Value * 1000;
				timer1.Enabled = true;
			}
			else if(timer1.Enabled)
			{
				timer1.Enabled = false;
			}
		}

		/// <summary>
		/// Sync controls with the cache
		/// </summary>

		public void Sync()
		{
			if(! Visible)
			{
				return;
			}

			// Painting stays off while many controls change; the finally block turns it back on
			// and repaints even if a cache call throws.
			FormsUtil.AllowPaint(this, false);

			try
			{
				countValLabel.Text = cache.Count.ToString();
				costValLabel.Text = cache.TotalCost.ToString();
				// The cast truncates to whole seconds, so 12.9 s shows as 12.
				freshnessValLabel.Text = ((long) cache.GetFreshness().TotalSeconds).ToString();
				stalenessValLabel.Text = ((long) cache.GetStaleness().TotalSeconds).ToString();

				suspendedLabel.Visible = cache.IsTrimSuspended;
			
				CacheStats history = cache.History;

				// The placeholders are out of order on purpose: {2} is the rounded percentage. A
				// HitRate of 0.756 shows as 76, and Math.Round rounds 12.5 to the even value 12.
				hitsLabel.Text = string.Format("Hit rate {2}% ({0} hits, {1} misses)", 
					history.Hits, history.Misses, Math.Round(history.HitRate * 100));
				insertedLabel.Text = string.Format("Inserted {0}, avg cost {2}, total {1}", 
					history.Inserted, history.InsertedCosts, history.AverageInsertedCost);
				// The "+" is added only for a positive difference; negative numbers bring their
				// own minus sign and zero shows as 0.
				replacedLabel.Text = string.Format("Replaced {0}, total adjustment {1}{2}", 
					history.Replaced, history.ReplacedCostDifference > 0 ? "+" : "", 
					history.ReplacedCostDifference);
				removedLabel.Text = string.Format("Removed {0}, avg age {2}s, total cost {1}", 
					history.Removed, history.RemovedCosts, (long) history.AverageRemovedAge.TotalSeconds);

				maxCountValLabel.Text = history.MaxCount.ToString();
				maxSizeValLabel.Text = history.MaxSize.ToString();
				forcedValLabel.Text = history.GcForced.ToString();
				unforcedValLabel.Text = history.GcUnforced.ToString();

				enabledCheck.Checked = cache.Enabled;
				
				// These three flags decide whether each up-down shows the cache's real limit or
				// the last value the user typed.
				bool limitCount = cache.MaxCount > -1;
				bool limitTotalCost = cache.MaxTotalCost > -1;
				bool limitAge = cache.MaxAge != TimeSpan.MaxValue;

				// Setting Value raises the up-down's ValueChanged handler, which updates the temp
				// field and, if the limit is on, writes the same value back to the cache.
				countMaxUpDown.Value = limitCount ? Math.Max(-1, cache.MaxCount) : tempMaxCount;
				countTargetUpDown.Value = limitCount ? Math.Max(-1, cache.TargetCount) : tempTargetCount;
				// Setting Checked can raise countCheck_CheckedChanged, which writes the temp
				// fields into the cache. The up-downs are set first so those fields already hold
				// the cache's values.
				countCheck.Checked = limitCount;

				costMaxUpDown.Value = limitTotalCost ? Math.Max(-1, cache.MaxTotalCost) : tempMaxCost;
				costTargetUpDown.Value = limitTotalCost ? Math.Max(-1, cache.TargetTotalCost) : tempTargetCost;
				costCheck.Checked = limitTotalCost;

				ageMaxUpDown.Value = limitAge ? (decimal) cache.MaxAge.TotalSeconds : tempMaxAge;
				ageTargetUpDown.Value = limitAge ? (decimal) cache.TargetAge.TotalSeconds : tempTargetAge;
				ageCheck.Checked = limitAge;

				// The cache uses int.MaxValue as "no threshold" and the up-down shows that as -1;
				// collectUpDown_ValueChanged maps it back.
				collectUpDown.Value = cache.GcThreshold != int.MaxValue ? cache.GcThreshold : -1;

				suspendCheck.Checked = cache.SuspendTrimDuringTx;
				spillCheck.Checked = cache.SpillWhenTrimSuspended;
			}
			finally
			{
				FormsUtil.AllowPaint(this, true);
				Refresh();
			}
		}

		/// <summary>
		/// Control events
		/// </summary>

		private void timer1_Tick(object sender, EventArgs e)
		{
			this.Sync();
		}

		private void intervalUpDown_ValueChanged(object sender, EventArgs e)
		{
			this.UpdateTimer();
		}

		private void trackBar1_ValueChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Turning the limit on needs both temp values to be non-negative. Otherwise the box
		/// unchecks itself, which re-enters this handler in the else branch and sets both limits to
		/// -1.
		/// </summary>
		private void countCheck_CheckedChanged(object sender, EventArgs e)
		{
			if(countCheck.Checked)
			{
				if(tempTargetCount > -1 && tempMaxCount > -1)
				{
					cache.TargetCount = tempTargetCount;
					cache.MaxCount = tempMaxCount;
				}
				else
				{
					countCheck.Checked = false;
				}
			}
			else
			{
				cache.TargetCount = -1;
				cache.MaxCount = -1;
			}
		}

		/// <summary>
		/// Unlike the count handler, this one does no check. Temp values still at -1 reach the
		/// cache as -1 while the box stays checked.
		/// </summary>
		private void costCheck_CheckedChanged(object sender, EventArgs e)
		{
			if(costCheck.Checked)
			{
				cache.TargetTotalCost = tempTargetCost;
				cache.MaxTotalCost = tempMaxCost;
			}
			else
			{
				cache.TargetTotalCost = -1;
				cache.MaxTotalCost = -1;
			}
		}

		private void ageCheck_CheckedChanged(object sender, EventArgs e)
		{
			if(ageCheck.Checked)
			{
				cache.TargetAge = TimeSpan.FromSeconds(tempTargetAge);
				cache.MaxAge = TimeSpan.FromSeconds(tempMaxAge);
			}
			else
			{
				// TimeSpan.MaxValue is the value Sync tests for to decide that age is unlimited.
				cache.TargetAge = TimeSpan.MaxValue;
				cache.MaxAge = TimeSpan.MaxValue;
			}
		}

		/// <summary>
		/// Last values taken from the up-downs, -1 until the user or Sync sets them. They persist
		/// while a limit is off, so checking the box again restores them.
		/// </summary>
		private int tempMaxCount = -1;
		private int tempMaxCost = -1;
		private int tempMaxAge = -1;
		private int tempTargetCount = -1;
		private int tempTargetCost = -1;
		private int tempTargetAge = -1;

		/// <summary>
		/// This handler keeps target ≤ max by lowering the target up-down, which runs that
		/// control's own handler. For example, with target 80, setting max to 50 moves the target
		/// to 50. A negative max turns the limit off.
		/// </summary>
		private void countMaxUpDown_ValueChanged(object sender, EventArgs e)
		{
			tempMaxCount = (int) countMaxUpDown.Value;

			if(tempTargetCount > tempMaxCount)
			{
				countTargetUpDown.Value = tempMaxCount;
			}

			if(tempMaxCount < 0)
			{
				countCheck.Checked = false;
			}
			else if(countCheck.Checked)
			{
				cache.MaxCount = tempMaxCount;
			}
		}

		/// <summary>
		/// A target above the max is pushed back to the max. That assignment re-enters this
		/// handler, which then writes the clamped value; for example, entering 120 with max 100
		/// ends with TargetCount 100 if the limit is on.
		/// </summary>
		private void countTargetUpDown_ValueChanged(object sender, EventArgs e)
		{
			tempTargetCount = (int) countTargetUpDown.Value;

			if(tempTargetCount > tempMaxCount)
			{
				countTargetUpDown.Value = tempMaxCount;
			}
			else if(countCheck.Checked)
			{
				cache.TargetCount = tempTargetCount;
			}
		}

		private void costMaxUpDown_ValueChanged(object sender, EventArgs e)
		{
			// Same flow as countMaxUpDown_ValueChanged, applied to the total cost limit.
			tempMaxCost = (int) costMaxUpDown.Value;

			if(tempTargetCost > tempMaxCost)
			{
				costTargetUpDown.Value = tempMaxCost;
			}

			if(tempMaxCost < 0)
			{
				costCheck.Checked = false;
			}
			else if(costCheck.Checked)
			{
				cache.MaxTotalCost = tempMaxCost;
			}
		}

		private void costTargetUpDown_ValueChanged(object sender, EventArgs e)
		{
			tempTargetCost = (int) costTargetUpDown.Value;

			if(tempTargetCost > tempMaxCost)
			{
				costTargetUpDown.Value = tempMaxCost;
			}
			else if(costCheck.Checked)
			{
				cache.TargetTotalCost = tempTargetCost;
			}
		}

		private void ageMaxUpDown_ValueChanged(object sender, EventArgs e)
		{
			// Same flow as the count handler; seconds become a TimeSpan only when they are written
			// to the cache.
			tempMaxAge = (int) ageMaxUpDown.Value;

			if(tempTargetAge > tempMaxAge)
			{
				ageTargetUpDown.Value = tempMaxAge;
			}

			if(tempMaxAge < 0)
			{
				ageCheck.Checked = false;
			}
			else if(ageCheck.Checked)
			{
				cache.MaxAge = TimeSpan.FromSeconds(tempMaxAge);
			}
		}

		private void ageTargetUpDown_ValueChanged(object sender, EventArgs e)
		{
			tempTargetAge = (int) ageTargetUpDown.Value;

			if(tempTargetAge > tempMaxAge)
			{
				ageTargetUpDown.Value = tempMaxAge;
			}
			else if(ageCheck.Checked)
			{
				cache.TargetAge = TimeSpan.FromSeconds(tempTargetAge);
			}
		}

		private void collectUpDown_ValueChanged(object sender, EventArgs e)
		{
			int val = (int) collectUpDown.Value;
			// A negative entry maps to int.MaxValue, the value Sync shows as -1.
			cache.GcThreshold = val < 0 ? int.MaxValue : val;
		}

		private void suspendCheck_CheckedChanged(object sender, EventArgs e)
		{
			cache.SuspendTrimDuringTx = suspendCheck.Checked;
		}

		private void spillCheck_CheckedChanged(object sender, EventArgs e)
		{
			cache.SpillWhenTrimSuspended = spillCheck.Checked;
		}

		private void enabledCheck_CheckedChanged(object sender, EventArgs e)
		{
			cache.Enabled = enabledCheck.Checked;
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			// Each action is followed by Sync so that the display shows the result even when the
			// timer is off.
			cache.Clear();
			this.Sync();
		}

		private void gcButton_Click(object sender, EventArgs e)
		{
			Runtime.GCFullCollect();
		}

		private void trimCountButton_Click(object sender, EventArgs e)
		{
			// The trim buttons pass the cache's own hard limits, not the values currently typed in
			// the up-downs.
			cache.TrimCount(cache.MaxCount);
			this.Sync();
		}

		private void trimCostButton_Click(object sender, EventArgs e)
		{
			cache.TrimCost(cache.MaxTotalCost);
			this.Sync();
		}

		private void trimAgeButton_Click(object sender, EventArgs e)
		{
			cache.Expire(cache.MaxAge);
			this.Sync();
		}

		private void trimSuspendButton_Click(object sender, EventArgs e)
		{
			cache.SuspendTrim();
			this.Sync();
		}

		private void trimResumeButton_Click(object sender, EventArgs e)
		{
			cache.ResumeTrim();
			this.Sync();
		}

		private void beepCheck_CheckedChanged(object sender, EventArgs e)
		{
			beep = beepCheck.Checked;
		}

		/// <summary>
		/// Cache events
		/// </summary>

		private void HandleInsertion(object sender, CacheEventArgs e)
		{
			// With the timer running, the tick already refreshes, so events only trigger a full
			// Sync when the timer is off.
			if(! timer1.Enabled)
			{
				this.Sync();
			}
		}

		private void HandleRemoval(object sender, CacheEventArgs e)
		{
			if(! timer1.Enabled)
			{
				this.Sync();
			}

			if(beep)
			{
				long now = DateTime.Now.Ticks;
				// Beeps are limited to one per second: removals 0.2 s apart give a beep only after
				// more than TimeSpan.TicksPerSecond has passed since the previous one. Each beep
				// is 1000 Hz for 50 ms.
				if(now - lastBeep > TimeSpan.TicksPerSecond)
				{
					Console.Beep(1000, 50);
					lastBeep = now;
				}
			}
		}

		private void HandleHit(object sender, CacheEventArgs e)
		{
			// Hits and misses refresh only the hit line instead of running a full Sync. Visible is
			// checked here because this path skips Sync's own visibility guard.
			if(!timer1.Enabled && Visible)
			{
				CacheStats history = cache.History;

				hitsLabel.Text = string.Format("Hit rate {2}% ({0} hits, {1} misses)", 
					history.Hits, history.Misses, Math.Round(history.HitRate * 100));
			}
		}

		private void HandleMiss(object sender, CacheEventArgs e)
		{
			if(!timer1.Enabled && Visible)
			{
				CacheStats history = cache.History;

				hitsLabel.Text = string.Format("Hit rate {2}% ({0} hits, {1} misses)", 
					history.Hits, history.Misses, Math.Round(history.HitRate * 100));
			}
		}

		/// <summary>
		/// Clean up resources
		/// </summary>

		protected override void Dispose(bool disposing)
		{
			// components owns timer1, so disposing it also stops and frees the timer.
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
			    } // if
            } // if

			base.Dispose(disposing);
        } // Dispose

		#region Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel tracePanel;

		/// <summary>
		/// Raises timer1_Tick, which calls Sync; Interval and Enabled are set only by UpdateTimer.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.NumericUpDown intervalUpDown;
		private System.Windows.Forms.Label rangeLabel;
		private System.Windows.Forms.GroupBox statusBox;
		private System.Windows.Forms.GroupBox historyBox;
		private System.Windows.Forms.Panel controlPanel;
		private System.Windows.Forms.GroupBox configBox;
		private System.Windows.Forms.GroupBox actionsBox;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.CheckBox enabledCheck;
		private System.Windows.Forms.Label trimLabel;
		private System.Windows.Forms.Button gcButton;
		private System.Windows.Forms.Button trimAgeButton;
		private System.Windows.Forms.Button trimCostButton;
		private System.Windows.Forms.Button trimCountButton;
		private System.Windows.Forms.Button trimResumeButton;
		private System.Windows.Forms.Button trimSuspendButton;
		private System.Windows.Forms.CheckBox suspendCheck;
		private System.Windows.Forms.NumericUpDown collectUpDown;
		private System.Windows.Forms.Label collectLabel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown costTargetUpDown;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown costMaxUpDown;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown countTargetUpDown;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown countMaxUpDown;
		private System.Windows.Forms.CheckBox countCheck;
		private System.Windows.Forms.CheckBox costCheck;
		private System.Windows.Forms.CheckBox spillCheck;
		private System.Windows.Forms.CheckBox ageCheck;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown ageTargetUpDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown ageMaxUpDown;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.Label costLabel;
		private System.Windows.Forms.Label stalenessLabel;
		private System.Windows.Forms.Label freshnessLabel;
		private System.Windows.Forms.Label suspendedLabel;
		private System.Windows.Forms.Label removedLabel;
		private System.Windows.Forms.Label replacedLabel;
		private System.Windows.Forms.Label insertedLabel;
		private System.Windows.Forms.Label hitsLabel;
		private System.Windows.Forms.Label unforcedLabel;
		private System.Windows.Forms.Label forcedLabel;
		private System.Windows.Forms.Label maxSizeLabel;
		private System.Windows.Forms.Label maxCountLabel;
		private System.Windows.Forms.Label countValLabel;
		private System.Windows.Forms.Label costValLabel;
		private System.Windows.Forms.Label stalenessValLabel;
		private System.Windows.Forms.Label freshnessValLabel;
		private System.Windows.Forms.Label unforcedValLabel;
		private System.Windows.Forms.Label forcedValLabel;
		private System.Windows.Forms.Label maxSizeValLabel;
		private System.Windows.Forms.Label maxCountValLabel;
		private System.Windows.Forms.Label typeLabel;
		private System.Windows.Forms.CheckBox beepCheck;
		#endregion Designer generated code

		/// <summary>
		/// Creates and lays out every child control and wires each control's event to its handler.
		/// The constructor calls it before cache is assigned.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tracePanel = new System.Windows.Forms.Panel();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.intervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.rangeLabel = new System.Windows.Forms.Label();
			this.statusBox = new System.Windows.Forms.GroupBox();
			this.stalenessValLabel = new System.Windows.Forms.Label();
			this.freshnessValLabel = new System.Windows.Forms.Label();
			this.costValLabel = new System.Windows.Forms.Label();
			this.countValLabel = new System.Windows.Forms.Label();
			this.stalenessLabel = new System.Windows.Forms.Label();
			this.freshnessLabel = new System.Windows.Forms.Label();
			this.costLabel = new System.Windows.Forms.Label();
			this.countLabel = new System.Windows.Forms.Label();
			this.suspendedLabel = new System.Windows.Forms.Label();
			this.historyBox = new System.Windows.Forms.GroupBox();
			this.unforcedValLabel = new System.Windows.Forms.Label();
			this.forcedValLabel = new System.Windows.Forms.Label();
			this.maxSizeValLabel = new System.Windows.Forms.Label();
			this.maxCountValLabel = new System.Windows.Forms.Label();
			this.unforcedLabel = new System.Windows.Forms.Label();
			this.forcedLabel = new System.Windows.Forms.Label();
			this.maxSizeLabel = new System.Windows.Forms.Label();
			this.maxCountLabel = new System.Windows.Forms.Label();
			this.removedLabel = new System.Windows.Forms.Label();
			this.replacedLabel = new System.Windows.Forms.Label();
			this.insertedLabel = new System.Windows.Forms.Label();
			this.hitsLabel = new System.Windows.Forms.Label();
			this.controlPanel = new System.Windows.Forms.Panel();
			this.actionsBox = new System.Windows.Forms.GroupBox();
			this.trimAgeButton = new System.Windows.Forms.Button();
			this.trimCostButton = new System.Windows.Forms.Button();
			this.trimCountButton = new System.Windows.Forms.Button();
			this.trimResumeButton = new System.Windows.Forms.Button();
			this.trimSuspendButton = new System.Windows.Forms.Button();
			this.trimLabel = new System.Windows.Forms.Label();
			this.gcButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.enabledCheck = new System.Windows.Forms.CheckBox();
			this.configBox = new System.Windows.Forms.GroupBox();
			this.ageCheck = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ageTargetUpDown = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.ageMaxUpDown = new System.Windows.Forms.NumericUpDown();
			this.spillCheck = new System.Windows.Forms.CheckBox();
			this.costCheck = new System.Windows.Forms.CheckBox();
			this.countCheck = new System.Windows.Forms.CheckBox();
			this.suspendCheck = new System.Windows.Forms.CheckBox();
			this.collectUpDown = new System.Windows.Forms.NumericUpDown();
			this.collectLabel = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.costTargetUpDown = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.costMaxUpDown = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.countTargetUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.countMaxUpDown = new System.Windows.Forms.NumericUpDown();
			this.typeLabel = new System.Windows.Forms.Label();
			this.beepCheck = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).BeginInit();
			this.statusBox.SuspendLayout();
			this.historyBox.SuspendLayout();
			this.controlPanel.SuspendLayout();
			this.actionsBox.SuspendLayout();
			this.configBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ageTargetUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ageMaxUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.collectUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.costTargetUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.costMaxUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.countTargetUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.countMaxUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// tracePanel
			// 
			this.tracePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.tracePanel.BackColor = System.Drawing.Color.Black;
			this.tracePanel.Location = new System.Drawing.Point(12, 28);
			this.tracePanel.Name = "tracePanel";
			this.tracePanel.Size = new System.Drawing.Size(315, 141);
			this.tracePanel.TabIndex = 0;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// trackBar1
			// 
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar1.Location = new System.Drawing.Point(337, 49);
			this.trackBar1.Maximum = 100;
			this.trackBar1.Minimum = 1;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackBar1.Size = new System.Drawing.Size(45, 109);
			this.trackBar1.TabIndex = 1;
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar1.Value = 1;
			this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
			// 
			// intervalUpDown
			// 
			this.intervalUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.intervalUpDown.Location = new System.Drawing.Point(333, 30);
			this.intervalUpDown.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.intervalUpDown.Name = "intervalUpDown";
			this.intervalUpDown.Size = new System.Drawing.Size(33, 20);
			this.intervalUpDown.TabIndex = 2;
			this.intervalUpDown.ValueChanged += new System.EventHandler(this.intervalUpDown_ValueChanged);
			// 
			// rangeLabel
			// 
			this.rangeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.rangeLabel.Location = new System.Drawing.Point(334, 156);
			this.rangeLabel.Name = "rangeLabel";
			this.rangeLabel.Size = new System.Drawing.Size(32, 16);
			this.rangeLabel.TabIndex = 3;
			this.rangeLabel.Text = "0s";
			this.rangeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// statusBox
			// 
			this.statusBox.Controls.Add(this.stalenessValLabel);
			this.statusBox.Controls.Add(this.freshnessValLabel);
			this.statusBox.Controls.Add(this.costValLabel);
			this.statusBox.Controls.Add(this.countValLabel);
			this.statusBox.Controls.Add(this.stalenessLabel);
			this.statusBox.Controls.Add(this.freshnessLabel);
			this.statusBox.Controls.Add(this.costLabel);
			this.statusBox.Controls.Add(this.countLabel);
			this.statusBox.Location = new System.Drawing.Point(3, 3);
			this.statusBox.Name = "statusBox";
			this.statusBox.Size = new System.Drawing.Size(348, 70);
			this.statusBox.TabIndex = 4;
			this.statusBox.TabStop = false;
			this.statusBox.Text = "Status";
			// 
			// stalenessValLabel
			// 
			this.stalenessValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.stalenessValLabel.Location = new System.Drawing.Point(219, 42);
			this.stalenessValLabel.Name = "stalenessValLabel";
			this.stalenessValLabel.Size = new System.Drawing.Size(78, 16);
			this.stalenessValLabel.TabIndex = 8;
			this.stalenessValLabel.Text = "0";
			this.stalenessValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// freshnessValLabel
			// 
			this.freshnessValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.freshnessValLabel.Location = new System.Drawing.Point(219, 19);
			this.freshnessValLabel.Name = "freshnessValLabel";
			this.freshnessValLabel.Size = new System.Drawing.Size(78, 16);
			this.freshnessValLabel.TabIndex = 7;
			this.freshnessValLabel.Text = "0";
			this.freshnessValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// costValLabel
			// 
			this.costValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.costValLabel.Location = new System.Drawing.Point(76, 42);
			this.costValLabel.Name = "costValLabel";
			this.costValLabel.Size = new System.Drawing.Size(78, 16);
			this.costValLabel.TabIndex = 6;
			this.costValLabel.Text = "0";
			this.costValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// countValLabel
			// 
			this.countValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.countValLabel.Location = new System.Drawing.Point(76, 19);
			this.countValLabel.Name = "countValLabel";
			this.countValLabel.Size = new System.Drawing.Size(78, 16);
			this.countValLabel.TabIndex = 5;
			this.countValLabel.Text = "0";
			this.countValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// stalenessLabel
			// 
			this.stalenessLabel.AutoSize = true;
			this.stalenessLabel.Location = new System.Drawing.Point(160, 43);
			this.stalenessLabel.Name = "stalenessLabel";
			this.stalenessLabel.Size = new System.Drawing.Size(53, 13);
			this.stalenessLabel.TabIndex = 3;
			this.stalenessLabel.Text = "Staleness";
			// 
			// freshnessLabel
			// 
			this.freshnessLabel.AutoSize = true;
			this.freshnessLabel.Location = new System.Drawing.Point(160, 18);
			this.freshnessLabel.Name = "freshnessLabel";
			this.freshnessLabel.Size = new System.Drawing.Size(55, 13);
			this.freshnessLabel.TabIndex = 2;
			this.freshnessLabel.Text = "Freshness";
			// 
			// costLabel
			// 
			this.costLabel.AutoSize = true;
			this.costLabel.Location = new System.Drawing.Point(12, 43);
			this.costLabel.Name = "costLabel";
			this.costLabel.Size = new System.Drawing.Size(55, 13);
			this.costLabel.TabIndex = 1;
			this.costLabel.Text = "Total Cost";
			// 
			// countLabel
			// 
			this.countLabel.AutoSize = true;
			this.countLabel.Location = new System.Drawing.Point(12, 19);
			this.countLabel.Name = "countLabel";
			this.countLabel.Size = new System.Drawing.Size(35, 13);
			this.countLabel.TabIndex = 0;
			this.countLabel.Text = "Count";
			// 
			// suspendedLabel
			// 
			this.suspendedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.suspendedLabel.AutoSize = true;
			this.suspendedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.suspendedLabel.ForeColor = System.Drawing.Color.Red;
			this.suspendedLabel.Location = new System.Drawing.Point(282, 6);
			this.suspendedLabel.Name = "suspendedLabel";
			this.suspendedLabel.Size = new System.Drawing.Size(84, 13);
			this.suspendedLabel.TabIndex = 4;
			this.suspendedLabel.Text = "Trim Suspended";
			// 
			// historyBox
			// 
			this.historyBox.Controls.Add(this.unforcedValLabel);
			this.historyBox.Controls.Add(this.forcedValLabel);
			this.historyBox.Controls.Add(this.maxSizeValLabel);
			this.historyBox.Controls.Add(this.maxCountValLabel);
			this.historyBox.Controls.Add(this.unforcedLabel);
			this.historyBox.Controls.Add(this.forcedLabel);
			this.historyBox.Controls.Add(this.maxSizeLabel);
			this.historyBox.Controls.Add(this.maxCountLabel);
			this.historyBox.Controls.Add(this.removedLabel);
			this.historyBox.Controls.Add(this.replacedLabel);
			this.historyBox.Controls.Add(this.insertedLabel);
			this.historyBox.Controls.Add(this.hitsLabel);
			this.historyBox.Location = new System.Drawing.Point(3, 79);
			this.historyBox.Name = "historyBox";
			this.historyBox.Size = new System.Drawing.Size(348, 169);
			this.historyBox.TabIndex = 5;
			this.historyBox.TabStop = false;
			this.historyBox.Text = "History";
			// 
			// unforcedValLabel
			// 
			this.unforcedValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.unforcedValLabel.Location = new System.Drawing.Point(279, 141);
			this.unforcedValLabel.Name = "unforcedValLabel";
			this.unforcedValLabel.Size = new System.Drawing.Size(50, 16);
			this.unforcedValLabel.TabIndex = 15;
			this.unforcedValLabel.Text = "0";
			this.unforcedValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// forcedValLabel
			// 
			this.forcedValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.forcedValLabel.Location = new System.Drawing.Point(115, 141);
			this.forcedValLabel.Name = "forcedValLabel";
			this.forcedValLabel.Size = new System.Drawing.Size(50, 16);
			this.forcedValLabel.TabIndex = 14;
			this.forcedValLabel.Text = "0";
			this.forcedValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// maxSizeValLabel
			// 
			this.maxSizeValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.maxSizeValLabel.Location = new System.Drawing.Point(251, 112);
			this.maxSizeValLabel.Name = "maxSizeValLabel";
			this.maxSizeValLabel.Size = new System.Drawing.Size(78, 16);
			this.maxSizeValLabel.TabIndex = 13;
			this.maxSizeValLabel.Text = "0";
			this.maxSizeValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// maxCountValLabel
			// 
			this.maxCountValLabel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.maxCountValLabel.Location = new System.Drawing.Point(84, 113);
			this.maxCountValLabel.Name = "maxCountValLabel";
			this.maxCountValLabel.Size = new System.Drawing.Size(78, 16);
			this.maxCountValLabel.TabIndex = 12;
			this.maxCountValLabel.Text = "0";
			this.maxCountValLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// unforcedLabel
			// 
			this.unforcedLabel.AutoSize = true;
			this.unforcedLabel.Location = new System.Drawing.Point(170, 141);
			this.unforcedLabel.Name = "unforcedLabel";
			this.unforcedLabel.Size = new System.Drawing.Size(103, 13);
			this.unforcedLabel.TabIndex = 11;
			this.unforcedLabel.Text = "Collections unforced";
			// 
			// forcedLabel
			// 
			this.forcedLabel.AutoSize = true;
			this.forcedLabel.Location = new System.Drawing.Point(18, 141);
			this.forcedLabel.Name = "forcedLabel";
			this.forcedLabel.Size = new System.Drawing.Size(91, 13);
			this.forcedLabel.TabIndex = 10;
			this.forcedLabel.Text = "Collections forced";
			// 
			// maxSizeLabel
			// 
			this.maxSizeLabel.AutoSize = true;
			this.maxSizeLabel.Location = new System.Drawing.Point(170, 115);
			this.maxSizeLabel.Name = "maxSizeLabel";
			this.maxSizeLabel.Size = new System.Drawing.Size(75, 13);
			this.maxSizeLabel.TabIndex = 9;
			this.maxSizeLabel.Text = "High total cost";
			// 
			// maxCountLabel
			// 
			this.maxCountLabel.AutoSize = true;
			this.maxCountLabel.Location = new System.Drawing.Point(18, 115);
			this.maxCountLabel.Name = "maxCountLabel";
			this.maxCountLabel.Size = new System.Drawing.Size(59, 13);
			this.maxCountLabel.TabIndex = 8;
			this.maxCountLabel.Text = "High count";
			// 
			// removedLabel
			// 
			this.removedLabel.AutoSize = true;
			this.removedLabel.Location = new System.Drawing.Point(18, 90);
			this.removedLabel.Name = "removedLabel";
			this.removedLabel.Size = new System.Drawing.Size(53, 13);
			this.removedLabel.TabIndex = 7;
			this.removedLabel.Text = "Removed";
			// 
			// replacedLabel
			// 
			this.replacedLabel.AutoSize = true;
			this.replacedLabel.Location = new System.Drawing.Point(18, 66);
			this.replacedLabel.Name = "replacedLabel";
			this.replacedLabel.Size = new System.Drawing.Size(53, 13);
			this.replacedLabel.TabIndex = 6;
			this.replacedLabel.Text = "Replaced";
			// 
			// insertedLabel
			// 
			this.insertedLabel.AutoSize = true;
			this.insertedLabel.Location = new System.Drawing.Point(18, 42);
			this.insertedLabel.Name = "insertedLabel";
			this.insertedLabel.Size = new System.Drawing.Size(45, 13);
			this.insertedLabel.TabIndex = 5;
			this.insertedLabel.Text = "Inserted";
			// 
			// hitsLabel
			// 
			this.hitsLabel.AutoSize = true;
			this.hitsLabel.Location = new System.Drawing.Point(18, 19);
			this.hitsLabel.Name = "hitsLabel";
			this.hitsLabel.Size = new System.Drawing.Size(41, 13);
			this.hitsLabel.TabIndex = 4;
			this.hitsLabel.Text = "Hit rate";
			// 
			// controlPanel
			// 
			this.controlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.controlPanel.AutoScroll = true;
			this.controlPanel.Controls.Add(this.beepCheck);
			this.controlPanel.Controls.Add(this.actionsBox);
			this.controlPanel.Controls.Add(this.configBox);
			this.controlPanel.Controls.Add(this.statusBox);
			this.controlPanel.Controls.Add(this.historyBox);
			this.controlPanel.Location = new System.Drawing.Point(12, 175);
			this.controlPanel.Name = "controlPanel";
			this.controlPanel.Size = new System.Drawing.Size(354, 568);
			this.controlPanel.TabIndex = 6;
			// 
			// actionsBox
			// 
			this.actionsBox.Controls.Add(this.trimAgeButton);
			this.actionsBox.Controls.Add(this.trimCostButton);
			this.actionsBox.Controls.Add(this.trimCountButton);
			this.actionsBox.Controls.Add(this.trimResumeButton);
			this.actionsBox.Controls.Add(this.trimSuspendButton);
			this.actionsBox.Controls.Add(this.trimLabel);
			this.actionsBox.Controls.Add(this.gcButton);
			this.actionsBox.Controls.Add(this.clearButton);
			this.actionsBox.Controls.Add(this.enabledCheck);
			this.actionsBox.Location = new System.Drawing.Point(3, 435);
			this.actionsBox.Name = "actionsBox";
			this.actionsBox.Size = new System.Drawing.Size(348, 99);
			this.actionsBox.TabIndex = 7;
			this.actionsBox.TabStop = false;
			this.actionsBox.Text = "Actions";
			// 
			// trimAgeButton
			// 
			this.trimAgeButton.Location = new System.Drawing.Point(145, 70);
			this.trimAgeButton.Name = "trimAgeButton";
			this.trimAgeButton.Size = new System.Drawing.Size(75, 23);
			this.trimAgeButton.TabIndex = 8;
			this.trimAgeButton.Text = "Age";
			this.trimAgeButton.UseVisualStyleBackColor = true;
			this.trimAgeButton.Click += new System.EventHandler(this.trimAgeButton_Click);
			// 
			// trimCostButton
			// 
			this.trimCostButton.Location = new System.Drawing.Point(145, 44);
			this.trimCostButton.Name = "trimCostButton";
			this.trimCostButton.Size = new System.Drawing.Size(75, 23);
			this.trimCostButton.TabIndex = 7;
			this.trimCostButton.Text = "Cost";
			this.trimCostButton.UseVisualStyleBackColor = true;
			this.trimCostButton.Click += new System.EventHandler(this.trimCostButton_Click);
			// 
			// trimCountButton
			// 
			this.trimCountButton.Location = new System.Drawing.Point(144, 18);
			this.trimCountButton.Name = "trimCountButton";
			this.trimCountButton.Size = new System.Drawing.Size(75, 23);
			this.trimCountButton.TabIndex = 6;
			this.trimCountButton.Text = "Count";
			this.trimCountButton.UseVisualStyleBackColor = true;
			this.trimCountButton.Click += new System.EventHandler(this.trimCountButton_Click);
			// 
			// trimResumeButton
			// 
			this.trimResumeButton.Location = new System.Drawing.Point(222, 44);
			this.trimResumeButton.Name = "trimResumeButton";
			this.trimResumeButton.Size = new System.Drawing.Size(75, 23);
			this.trimResumeButton.TabIndex = 5;
			this.trimResumeButton.Text = "Resume";
			this.trimResumeButton.UseVisualStyleBackColor = true;
			this.trimResumeButton.Click += new System.EventHandler(this.trimResumeButton_Click);
			// 
			// trimSuspendButton
			// 
			this.trimSuspendButton.Location = new System.Drawing.Point(222, 18);
			this.trimSuspendButton.Name = "trimSuspendButton";
			this.trimSuspendButton.Size = new System.Drawing.Size(75, 23);
			this.trimSuspendButton.TabIndex = 4;
			this.trimSuspendButton.Text = "Suspend";
			this.trimSuspendButton.UseVisualStyleBackColor = true;
			this.trimSuspendButton.Click += new System.EventHandler(this.trimSuspendButton_Click);
			// 
			// trimLabel
			// 
			this.trimLabel.AutoSize = true;
			this.trimLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.trimLabel.Location = new System.Drawing.Point(107, 24);
			this.trimLabel.Name = "trimLabel";
			this.trimLabel.Size = new System.Drawing.Size(31, 13);
			this.trimLabel.TabIndex = 3;
			this.trimLabel.Text = "Trim";
			// 
			// gcButton
			// 
			this.gcButton.Location = new System.Drawing.Point(18, 71);
			this.gcButton.Name = "gcButton";
			this.gcButton.Size = new System.Drawing.Size(75, 23);
			this.gcButton.TabIndex = 2;
			this.gcButton.Text = "Collect";
			this.gcButton.UseVisualStyleBackColor = true;
			this.gcButton.Click += new System.EventHandler(this.gcButton_Click);
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(18, 42);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(75, 23);
			this.clearButton.TabIndex = 1;
			this.clearButton.Text = "Clear";
			this.clearButton.UseVisualStyleBackColor = true;
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// enabledCheck
			// 
			this.enabledCheck.AutoSize = true;
			this.enabledCheck.Location = new System.Drawing.Point(18, 19);
			this.enabledCheck.Name = "enabledCheck";
			this.enabledCheck.Size = new System.Drawing.Size(59, 17);
			this.enabledCheck.TabIndex = 0;
			this.enabledCheck.Text = "Enable";
			this.enabledCheck.UseVisualStyleBackColor = true;
			this.enabledCheck.CheckedChanged += new System.EventHandler(this.enabledCheck_CheckedChanged);
			// 
			// configBox
			// 
			this.configBox.Controls.Add(this.ageCheck);
			this.configBox.Controls.Add(this.label1);
			this.configBox.Controls.Add(this.ageTargetUpDown);
			this.configBox.Controls.Add(this.label2);
			this.configBox.Controls.Add(this.ageMaxUpDown);
			this.configBox.Controls.Add(this.spillCheck);
			this.configBox.Controls.Add(this.costCheck);
			this.configBox.Controls.Add(this.countCheck);
			this.configBox.Controls.Add(this.suspendCheck);
			this.configBox.Controls.Add(this.collectUpDown);
			this.configBox.Controls.Add(this.collectLabel);
			this.configBox.Controls.Add(this.label7);
			this.configBox.Controls.Add(this.costTargetUpDown);
			this.configBox.Controls.Add(this.label8);
			this.configBox.Controls.Add(this.costMaxUpDown);
			this.configBox.Controls.Add(this.label6);
			this.configBox.Controls.Add(this.countTargetUpDown);
			this.configBox.Controls.Add(this.label4);
			this.configBox.Controls.Add(this.countMaxUpDown);
			this.configBox.Location = new System.Drawing.Point(3, 254);
			this.configBox.Name = "configBox";
			this.configBox.Size = new System.Drawing.Size(348, 175);
			this.configBox.TabIndex = 6;
			this.configBox.TabStop = false;
			this.configBox.Text = "Settings";
			// 
			// ageCheck
			// 
			this.ageCheck.AutoSize = true;
			this.ageCheck.Location = new System.Drawing.Point(16, 71);
			this.ageCheck.Name = "ageCheck";
			this.ageCheck.Size = new System.Drawing.Size(68, 17);
			this.ageCheck.TabIndex = 47;
			this.ageCheck.Text = "Limit age";
			this.ageCheck.UseVisualStyleBackColor = true;
			this.ageCheck.CheckedChanged += new System.EventHandler(this.ageCheck_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(109, 71);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(31, 17);
			this.label1.TabIndex = 46;
			this.label1.Text = "hard";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ageTargetUpDown
			// 
			this.ageTargetUpDown.Location = new System.Drawing.Point(254, 68);
			this.ageTargetUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.ageTargetUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.ageTargetUpDown.Name = "ageTargetUpDown";
			this.ageTargetUpDown.Size = new System.Drawing.Size(78, 20);
			this.ageTargetUpDown.TabIndex = 45;
			this.ageTargetUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ageTargetUpDown.ValueChanged += new System.EventHandler(this.ageTargetUpDown_ValueChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(223, 71);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(31, 17);
			this.label2.TabIndex = 44;
			this.label2.Text = "soft";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ageMaxUpDown
			// 
			this.ageMaxUpDown.Location = new System.Drawing.Point(141, 69);
			this.ageMaxUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.ageMaxUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.ageMaxUpDown.Name = "ageMaxUpDown";
			this.ageMaxUpDown.Size = new System.Drawing.Size(78, 20);
			this.ageMaxUpDown.TabIndex = 43;
			this.ageMaxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ageMaxUpDown.ValueChanged += new System.EventHandler(this.ageMaxUpDown_ValueChanged);
			// 
			// spillCheck
			// 
			this.spillCheck.AutoSize = true;
			this.spillCheck.Location = new System.Drawing.Point(17, 148);
			this.spillCheck.Name = "spillCheck";
			this.spillCheck.Size = new System.Drawing.Size(148, 17);
			this.spillCheck.TabIndex = 42;
			this.spillCheck.Text = "Spill when trim suspended";
			this.spillCheck.UseVisualStyleBackColor = true;
			this.spillCheck.CheckedChanged += new System.EventHandler(this.spillCheck_CheckedChanged);
			// 
			// costCheck
			// 
			this.costCheck.AutoSize = true;
			this.costCheck.Location = new System.Drawing.Point(16, 46);
			this.costCheck.Name = "costCheck";
			this.costCheck.Size = new System.Drawing.Size(93, 17);
			this.costCheck.TabIndex = 41;
			this.costCheck.Text = "Limit total cost";
			this.costCheck.UseVisualStyleBackColor = true;
			this.costCheck.CheckedChanged += new System.EventHandler(this.costCheck_CheckedChanged);
			// 
			// countCheck
			// 
			this.countCheck.AutoSize = true;
			this.countCheck.Location = new System.Drawing.Point(16, 21);
			this.countCheck.Name = "countCheck";
			this.countCheck.Size = new System.Drawing.Size(77, 17);
			this.countCheck.TabIndex = 9;
			this.countCheck.Text = "Limit count";
			this.countCheck.UseVisualStyleBackColor = true;
			this.countCheck.CheckedChanged += new System.EventHandler(this.countCheck_CheckedChanged);
			// 
			// suspendCheck
			// 
			this.suspendCheck.AutoSize = true;
			this.suspendCheck.Location = new System.Drawing.Point(17, 125);
			this.suspendCheck.Name = "suspendCheck";
			this.suspendCheck.Size = new System.Drawing.Size(179, 17);
			this.suspendCheck.TabIndex = 40;
			this.suspendCheck.Text = "Suspend trim during transactions";
			this.suspendCheck.UseVisualStyleBackColor = true;
			this.suspendCheck.CheckedChanged += new System.EventHandler(this.suspendCheck_CheckedChanged);
			// 
			// collectUpDown
			// 
			this.collectUpDown.Location = new System.Drawing.Point(129, 96);
			this.collectUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.collectUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.collectUpDown.Name = "collectUpDown";
			this.collectUpDown.Size = new System.Drawing.Size(78, 20);
			this.collectUpDown.TabIndex = 38;
			this.collectUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.collectUpDown.ValueChanged += new System.EventHandler(this.collectUpDown_ValueChanged);
			// 
			// collectLabel
			// 
			this.collectLabel.Location = new System.Drawing.Point(6, 98);
			this.collectLabel.Name = "collectLabel";
			this.collectLabel.Size = new System.Drawing.Size(117, 17);
			this.collectLabel.TabIndex = 37;
			this.collectLabel.Text = "Collect after removing";
			this.collectLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(109, 46);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(31, 17);
			this.label7.TabIndex = 36;
			this.label7.Text = "hard";
			this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// costTargetUpDown
			// 
			this.costTargetUpDown.Location = new System.Drawing.Point(254, 43);
			this.costTargetUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.costTargetUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.costTargetUpDown.Name = "costTargetUpDown";
			this.costTargetUpDown.Size = new System.Drawing.Size(78, 20);
			this.costTargetUpDown.TabIndex = 35;
			this.costTargetUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.costTargetUpDown.ValueChanged += new System.EventHandler(this.costTargetUpDown_ValueChanged);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(223, 46);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(31, 17);
			this.label8.TabIndex = 34;
			this.label8.Text = "soft";
			this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// costMaxUpDown
			// 
			this.costMaxUpDown.Location = new System.Drawing.Point(141, 44);
			this.costMaxUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.costMaxUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.costMaxUpDown.Name = "costMaxUpDown";
			this.costMaxUpDown.Size = new System.Drawing.Size(78, 20);
			this.costMaxUpDown.TabIndex = 33;
			this.costMaxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.costMaxUpDown.ValueChanged += new System.EventHandler(this.costMaxUpDown_ValueChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(109, 20);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(31, 17);
			this.label6.TabIndex = 31;
			this.label6.Text = "hard";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// countTargetUpDown
			// 
			this.countTargetUpDown.Location = new System.Drawing.Point(254, 17);
			this.countTargetUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.countTargetUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.countTargetUpDown.Name = "countTargetUpDown";
			this.countTargetUpDown.Size = new System.Drawing.Size(78, 20);
			this.countTargetUpDown.TabIndex = 30;
			this.countTargetUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.countTargetUpDown.ValueChanged += new System.EventHandler(this.countTargetUpDown_ValueChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(223, 20);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(31, 17);
			this.label4.TabIndex = 29;
			this.label4.Text = "soft";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// countMaxUpDown
			// 
			this.countMaxUpDown.Location = new System.Drawing.Point(141, 18);
			this.countMaxUpDown.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
			this.countMaxUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.countMaxUpDown.Name = "countMaxUpDown";
			this.countMaxUpDown.Size = new System.Drawing.Size(78, 20);
			this.countMaxUpDown.TabIndex = 28;
			this.countMaxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.countMaxUpDown.ValueChanged += new System.EventHandler(this.countMaxUpDown_ValueChanged);
			// 
			// typeLabel
			// 
			this.typeLabel.AutoSize = true;
			this.typeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.typeLabel.Location = new System.Drawing.Point(12, 5);
			this.typeLabel.Name = "typeLabel";
			this.typeLabel.Size = new System.Drawing.Size(92, 15);
			this.typeLabel.TabIndex = 7;
			this.typeLabel.Text = "Cache <K, V>";
			// 
			// beepCheck
			// 
			this.beepCheck.AutoSize = true;
			this.beepCheck.Location = new System.Drawing.Point(3, 541);
			this.beepCheck.Name = "beepCheck";
			this.beepCheck.Size = new System.Drawing.Size(104, 17);
			this.beepCheck.TabIndex = 8;
			this.beepCheck.Text = "Beep on remove";
			this.beepCheck.UseVisualStyleBackColor = true;
			this.beepCheck.CheckedChanged += new System.EventHandler(this.beepCheck_CheckedChanged);
			// 
			// CacheMonitor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.typeLabel);
			this.Controls.Add(this.controlPanel);
			this.Controls.Add(this.rangeLabel);
			this.Controls.Add(this.intervalUpDown);
			this.Controls.Add(this.trackBar1);
			this.Controls.Add(this.suspendedLabel);
			this.Controls.Add(this.tracePanel);
			this.Name = "CacheMonitor";
			this.Size = new System.Drawing.Size(377, 747);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).EndInit();
			this.statusBox.ResumeLayout(false);
			this.statusBox.PerformLayout();
			this.historyBox.ResumeLayout(false);
			this.historyBox.PerformLayout();
			this.controlPanel.ResumeLayout(false);
			this.controlPanel.PerformLayout();
			this.actionsBox.ResumeLayout(false);
			this.actionsBox.PerformLayout();
			this.configBox.ResumeLayout(false);
			this.configBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ageTargetUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ageMaxUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.collectUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.costTargetUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.costMaxUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.countTargetUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.countMaxUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	} // class

} // namespace
