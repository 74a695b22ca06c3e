/*
 * Supplies the shared state and change notifications for recipe view models whose concrete recipe
 * is reached through the abstract RecipeModel. Name, application, annotation and the modified flag
 * read and write that model directly, while flags such as modifiable, previewable and help display
 * live in fields here. Two extra events let listeners separate changes that affect cached results
 * from changes that affect layout. Setting TargetImage or DisplaySettings moves event
 * subscriptions from the old object to the new one, so later list or setting changes refresh the
 * channel text or widen the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DravoNia.Utility;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using DravoNia.Recipe;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Recipe.Models;

namespace ValbeVio.Presentation.ViewModels
{
	public abstract class RecipeViewModelBase : ViewModelBase, IRecipeViewModel
	{
		/// <summary>
		/// Property names passed to change notifications, so subclasses and listeners match on one
		/// spelling.
		/// </summary>
		public const string BindingTableKey = "BindingTable";
		public const string DisplaySettingsKey = "DisplaySettings";
		public const string IsModifiableKey = "IsModifiable";
		public const string IsModifiedKey = "IsModified";
		public const string IsWizardUpdateableKey = "IsWizardUpdateable";
		public const string IsDisplayingHelpKey = "IsDisplayingHelp";
		public const string IsSelectedKey = "IsSelected";
		public const string IsPreviewableKey = "IsPreviewable";
		public const string CanApplyKey = "CanApply";


		private bool isViewExpanded;
		private RecipeApplyViewState appliedState;
		private bool isDisplayingHelp;
		private bool isSelected;

		private IFieldListSource targetImage;
		private string targetImageText;

		/// <summary>
		/// Protected so subclasses can read or replace the graph directly, which skips the
		/// BindingTable notification.
		/// </summary>
		protected RecipeDependencyGraph bindingTable;

		/// <summary>
		/// Starts with its own settings object, but its PropertyChanged is only subscribed once
		/// DisplaySettings is assigned through the setter.
		/// </summary>
		private WizardDisplaySettingsViewModel displaySettings = new WizardDisplaySettingsViewModel();

		#region IRecipeViewModel Members

		public abstract IRecipe RecipeModel { get; }

		public abstract void SaveState();

		public abstract void RevertState();

		public string RecipeName 
		{
			get { return RecipeModel.Name; }
			set 
			{
				// Only a real change writes the model and notifies, so assigning the same name
				// twice raises one event at most.
				if (RecipeModel.Name != value)
				{
					RecipeModel.Name = value;
					OnPropertyChanged("RecipeName");
				}
			}
		}

		public string Application
		{
			get { return RecipeModel.ApplicationName; }
			set
			{
				if (!RecipeModel.ApplicationName.Equals(value))
				{
					RecipeModel.ApplicationName = value;
					OnPropertyChanged("Application");
				}
			}
		}

		public string Annotation 
		{
			get { return RecipeModel.CustomAnnotation; }
			set 
			{
				if (RecipeModel.CustomAnnotation != value) 
				{
					RecipeModel.CustomAnnotation = value;
					OnPropertyChanged("Annotation");
				} 
			}
		}

		public event EventHandler CacheDependentPropertyChanged;
		public event EventHandler LayoutDependentPropertyChanged;

		public bool IsViewExpanded 
		{
			get { return isViewExpanded; }
			set 
			{
				if (isViewExpanded != value) 
				{
					// Expansion is kept only while the recipe is modifiable; e.g. with
					// IsModifiable false, assigning true stores false yet still raises the layout
					// event.
					isViewExpanded = value && IsModifiable;
					OnLayoutDependentProperptyChanged("IsViewExpanded");
				}
			}
		}

		public RecipeApplyViewState AppliedState 
		{
			get { return appliedState; }
			set 
			{
				if (appliedState != value) 
				{
					appliedState = value;
					OnPropertyChanged("AppliedState");
				}
			}
		}

		public bool IsModified
		{
			// Backed by the recipe model's Modified flag rather than a field of this class.
			get { return RecipeModel.Modified; }
			set { 
				if (IsModified != value) 
				{
					RecipeModel.Modified = value;
					OnPropertyChanged(IsModifiedKey);
				}
			}
		}

		private bool isModifiable = true;
		public bool IsModifiable
		{
			get { return isModifiable; }
			protected set 
			{
				if (isModifiable != value) 
				{
					isModifiable = value;
					// Turning modifiability off also collapses an expanded view, whose layout
					// event fires before this property's own notification.
					if (!IsModifiable) 
					{
						IsViewExpanded = false;
					}
					OnPropertyChanged(IsModifiableKey);
				}
			}
		}

		private bool isPreviewable = true;
		public bool IsPreviewable
		{
			get { return isPreviewable; }
			protected set
			{
				if (isPreviewable != value)
				{
					isPreviewable = value;
					OnPropertyChanged(IsPreviewableKey);
				}
			}
		}

		private bool canApply = true;
		public bool CanApply
		{
			get { return canApply; }
			set
			{
				if (canApply != value)
				{
					canApply = value;
					OnPropertyChanged(CanApplyKey);
				}
			}
		}

		private bool isWizardUpdateable = true;
		public bool IsWizardUpdateable
		{
			get { return isWizardUpdateable; }
			protected set
			{
				if (isWizardUpdateable != value)
				{
					isWizardUpdateable = value;
					OnPropertyChanged(IsWizardUpdateableKey);
				}
			}
		}

		public bool IsDisplayingHelp
		{
			get { return isDisplayingHelp; }
			set
			{
				if (isDisplayingHelp != value)
				{
					isDisplayingHelp = value;
					OnPropertyChanged(IsDisplayingHelpKey);
				}
			}
		}

		public bool IsSelected 
		{
			get { return isSelected; }
			set 
			{
				if (isSelected != value) 
				{
					isSelected = value;
					OnPropertyChanged(IsSelectedKey);
				}
			}
		}

		public virtual IFieldListSource TargetImage {
			get { return targetImage; }
			set {
				if (targetImage != value) 
				{
					// Detach from the old image first so its list changes stop refreshing this
					// view model.
					if (targetImage != null) 
					{
						targetImage.ListChanged -= new EventHandler(targetImage_ListChanged);
					}
					targetImage = value;
					OnPropertyChanged("TargetImage");
					// The channel text is refreshed for the new image before subscribing to that
					// image's list events.
					OnTargetImageUpdated();
					if (targetImage != null) 
					{
						targetImage.ListChanged += new EventHandler(targetImage_ListChanged);
					}
				}
			}
		}

		public virtual ReadOnlyObservableCollection<MessageViewModel> Messages
		{
			// Each read builds a new empty read-only collection; subclasses override this to
			// expose real messages.
			get { return new ReadOnlyObservableCollection<MessageViewModel>(new ObservableCollection<MessageViewModel>()); }
		}

		public string TargetImageText 
		{
			get { return targetImageText; }
			protected set 
			{
				if (targetImageText != value) 
				{
					targetImageText = value;
					OnPropertyChanged("TargetImageText");
				}
			}
		}

		public virtual RecipeDependencyGraph BindingTable {
			get { return bindingTable; }
			set 
			{
				if (bindingTable != value) 
				{
					bindingTable = value;
					OnPropertyChanged(BindingTableKey);
				}
			}
		}

		public virtual WizardDisplaySettingsViewModel DisplaySettings {
			get { return displaySettings; }
			set 
			{
				if (displaySettings != value) 
				{
					// The handler moves from the old settings object to the new one, so only the
					// current one can widen the view.
					if (displaySettings != null) 
					{
						displaySettings.PropertyChanged -= new PropertyChangedEventHandler(displaySettings_PropertyChanged);
					}

					displaySettings = value;

					if (displaySettings != null) 
					{
						displaySettings.PropertyChanged += new PropertyChangedEventHandler(displaySettings_PropertyChanged);
					}

					OnPropertyChanged(DisplaySettingsKey);
				}
			}
		}

		public override void RefreshProperties()
		{
			// Adds notifications for the two model-backed properties before the base refresh runs.
			OnPropertyChanged("RecipeName",
			                  IsModifiedKey);

			base.RefreshProperties();
		}
		#endregion

		protected void OnCacheDependentPropertyChanged(string propertyName) 
		{
			OnPropertyChanged(propertyName);
			NotifyCacheDependentPropertyChanged();
		}

		/// <summary>
		/// Raises the cache-dependent event once per name, so passing four names gives four events.
		/// </summary>
		protected void OnCacheDependentPropertyChanged(params string[] propertyNames) 
		{
			foreach (string property in propertyNames) 
			{
				OnPropertyChanged(property);
				NotifyCacheDependentPropertyChanged();
			}
		}

		protected void NotifyCacheDependentPropertyChanged() 
		{
			if (CacheDependentPropertyChanged != null) 
			{
				CacheDependentPropertyChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Used by IsViewExpanded; raises the named change first, then the layout event.
		/// </summary>
		protected void OnLayoutDependentProperptyChanged(string propertyName) 
		{
			OnPropertyChanged(propertyName);
			NotifyLayoutDependentPropertyChanged();
		}

		protected void NotifyLayoutDependentPropertyChanged() 
		{
			if (LayoutDependentPropertyChanged != null) 
			{
				LayoutDependentPropertyChanged(this, EventArgs.Empty);
			}
		}

		public override string ToString()
		{
			// Returns an empty string for every recipe.
			return String.Empty;
		}

		private void targetImage_ListChanged(object sender, EventArgs e)
		{
			OnTargetImageUpdated();		
		}

		protected virtual void OnTargetImageUpdated()
		{
			// Uses the first channel name of the first field; with no image, no fields, or a first
			// field without channels it falls back to "Channel 0".
			if (targetImage != null && targetImage.List.Fields.Count > 0 && targetImage.List.Fields[0].Channels.Count>0)
				TargetImageText = targetImage.List.Fields[0].ChannelNames[0];
			else
				TargetImageText = "Channel 0";		
		}

		void displaySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnDisplaySettingsChanged(e.PropertyName);
			// Subclass handling runs first; a ViewLevel above zero as an integer then expands the
			// view, which IsViewExpanded still limits to modifiable recipes.
			if (e.PropertyName == "ViewLevel" && (int)DisplaySettings.ViewLevel > 0)
			{
				IsViewExpanded = true;
			}
		}

		/// <summary>
		/// Hook for subclasses, called for every settings change before the expansion check; does
		/// nothing here.
		/// </summary>
		protected virtual void OnDisplaySettingsChanged(string propertyName)
		{
		}
	}
}
