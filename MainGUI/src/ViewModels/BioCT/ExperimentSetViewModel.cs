/*
 * Holds the loaded experiments, the selected experiment and the field viewer that all plates
 * share. AddExperiment(FieldList) splits a field list into plates by runs of plate id and gives
 * each plate a vessel. The vessel comes from a table built in the constructor, or is made from the
 * field's tags when its id is not in the table. Each new experiment is then added and selected.
 * Setting FieldView pushes the viewer to every loaded plate, and createPlate hands it to plates
 * made later. Vessel thumbnails are drawn with System.Drawing and turned into WPF bitmap sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using ValbeVio.MainGUI.Model.BioCT;
using ValbeVio.Presentation.Support;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
	/// <summary>
	/// Contains the experiment engines and the currently selected experiment(s)
	/// </summary>
	public class ExperimentSetViewModel : ViewModelBase
	{
		/// <summary>
		/// These keys are the property names raised in change notices for SelectedExperiment and
		/// FieldView.
		/// </summary>
		public const string SelectedExperimentKey = "SelectedExperiment";
		public const string FieldViewKey = "FieldView";

		/// <summary>
		/// List of experiments which are currently loaded. This is synced to the moving band
		/// </summary>
		private ObservableCollection<ExperimentViewModel> experiments;

		/// <summary>
		/// List of experiment viewmodels to populate the main grid view
		/// </summary>
		private ReadOnlyObservableCollection<ExperimentViewModel> readonlyExperiments;

		/// <summary>
		/// Currently selected experiment. This is an item on the members of the experiment list
		/// and triggers the load of an experiment
		/// </summary>
		private ExperimentViewModel selectedExperiment;

		/// <summary>
		/// The view that the grid uses to lay out the relative location of the plates
		/// </summary>
		private FieldViewerViewModel fieldView;

		/// <summary>
		/// Wraps the same collection that AddExperiment and RemoveExpirement change, so bindings
		/// see every add and remove while callers cannot edit the list.
		/// </summary>
		public ReadOnlyObservableCollection<ExperimentViewModel> Experiments { get { return readonlyExperiments; } }
		public ExperimentViewModel SelectedExperiment
		{
			get { return this.selectedExperiment; }
			// The setter acts only on a real change. It marks the first plate selected before
			// raising the notice, so bound views already see a chosen plate. For example, an
			// experiment with three plates gets Plates[0].IsSelected set to true, while null or a
			// plateless experiment gets no plate selected.
			set
			{
				if (this.selectedExperiment != value)
				{
					this.selectedExperiment = value;
					if (this.selectedExperiment != null && this.selectedExperiment.Plates.Count > 0)
					{
						this.SelectedExperiment.Plates[0].IsSelected = true;
					}
					this.OnPropertyChanged(ExperimentSetViewModel.SelectedExperimentKey);
				}
			}
		}
		public FieldViewerViewModel FieldView
		{
			get { return this.fieldView; }
			// On a change, the new viewer is written to every plate of every loaded experiment.
			// Plates created afterwards pick it up in createPlate.
			set
			{
				if (this.fieldView != value)
				{
					this.fieldView = value;
					this.OnPropertyChanged(ExperimentSetViewModel.FieldViewKey);

					// Update the children viewmodels to use the same field as the dataset
					foreach (ExperimentViewModel experiment in this.experiments)
					{
						foreach (PlateViewModel plate in experiment.Plates)
						{
							plate.FieldView = this.fieldView;
						}
					}
				}
			}
		}

		/// <summary>
		/// The constructor replaces this empty dictionary with the table from initIDToVessel.
		/// </summary>
		private Dictionary<string, Vessel> idToVessel = new Dictionary<string, Vessel>();

		/// <summary>
		/// Load thepackage uri and the images
		/// </summary>
		public ExperimentSetViewModel()
		{
			this.experiments = new ObservableCollection<ExperimentViewModel>();
			this.readonlyExperiments = new ReadOnlyObservableCollection<ExperimentViewModel>(this.experiments);
			this.idToVessel = this.initIDToVessel();
		}

		/// <summary>
		/// Adds an experiment directly to the list
		/// </summary>
		/// <param name="add"></param>
		public void AddExperiment(ExperimentViewModel add)
		{
			// Adding also selects, so the newest experiment becomes the selection and its first
			// plate is marked.
			this.experiments.Add(add);
			this.SelectedExperiment = add;
		}

		/// <summary>
		/// Adds an experiment from a list of fields
		/// </summary>
		/// <param name="experimentList"></param>
		public void AddExperiment(FieldList experimentList)
		{
			// An empty field list adds nothing and leaves the selection as it was.
			if (experimentList.Fields.Count <= 0)
				return;

			// Get the experiment id, the mode and the name
			string id = TagUtil.GetStringTag(experimentList, "experiment id");
			// Falls back to "Normal" when the stage mode tag yields null.
			string mode = TagUtil.GetTag<string>(experimentList, "stage mode") ?? "Normal";
			string name = experimentList.Name;

			// Create a container for this experiment
			ExperimentViewModel container = new ExperimentViewModel(id, name, mode, experimentList);

			// plateId holds the previous field's plate id, and plateList collects the current run
			// of fields that share it.
			string plateId = string.Empty;
			List<Field> plateList = new List<Field>();

			for (int i = 0; i < experimentList.Fields.Count; i++)
			{
				Field field = experimentList.Fields[i];

				string samplePosition = TagUtil.GetStringTag(field, "sample position");
				string currentPlateId = TagUtil.GetStringTag(field, "plate id");

				// This is a dummy condition for the next checks
				if (plateList.Count > 0)
				{
					// A new plate starts when the plate id is a new one
					if (!string.IsNullOrEmpty(plateId) && currentPlateId != plateId)
					{
						// A plate is closed only when the previous id is nonempty and the current
						// id differs from it. Grouping follows adjacent runs, so ids A,A,B,B,A
						// give three plates: A with 2 fields, B with 2 and A with 1. A field after
						// an empty id joins that group, so "",X gives one plate with id X.
						container.AddPlate(createPlate(plateList, plateId));
						plateList.Clear();
					}
				}

				plateList.Add(field);
				plateId = currentPlateId;
			}

			// Flushes the last run; without this, the final plate would never be added.
			if (plateList.Count > 0)
			{
				container.AddPlate(createPlate(plateList, plateId));
				plateList.Clear();
			}

			// Goes through the other overload so the new container is also selected.
			this.AddExperiment(container);
		}

		private PlateViewModel createPlate(List<Field> plateFields, string experimentID)
		{
			// Only the first field's vessel tags are read, and they stand for the whole group.
			string vesselName = DravoNia.Modeling.TagUtil.GetStringTag(plateFields[0], "vessel type name");
			string vesselID = TagUtil.GetStringTag(plateFields[0], "vessel id");
			Vessel vessel;
			// A known vessel id reuses the instance from the table. An unknown id gets a new
			// DefaultVessel that is not stored back in the table.
			if (idToVessel.ContainsKey(vesselID))
			{
				vessel = idToVessel[vesselID];
			}
			else
			{
				// The type is matched case-insensitively, and "flask" is checked before "plate".
				// For example, "T25 Flask" gives Flask, "Culture Plate" gives Plate, and "35mm"
				// gives Dish.
				VesselType vesselType = (vesselName.ToLower().Contains("flask")) ? VesselType.Flask : (vesselName.ToLower().Contains("plate")) ? VesselType.Plate : VesselType.Dish;
				// The new vessel's count is the number of fields in the group, and it uses the
				// shared blank thumbnail.
				vessel = new DefaultVessel(vesselID, vesselName, vesselType, plateFields.Count, BLANK_MACRO_IMAGE, 0);
			}

			PlateViewModel result = new PlateViewModel(experimentID, plateFields, vessel);
			// New plates take the current viewer, matching plates that the FieldView setter has
			// already updated.
			result.FieldView = this.FieldView;
			return result;
		}

		private bool isNextOrSamePosition(string previous, string current)
		{
			// Letters and digits are pulled out separately, so their order inside the string does
			// not matter.
			string lastLetters = new string(previous.Where(c => Char.IsLetter(c)).ToArray());
			string currentLetters = new string(current.Where(c => Char.IsLetter(c)).ToArray());

			// A position with no digits makes Int32.Parse throw FormatException. This happens
			// before any letter check.
			int lastNumber = Int32.Parse(new string(previous.Where(c => Char.IsDigit(c)).ToArray()));
			int currentNumber = Int32.Parse(new string(current.Where(c => Char.IsDigit(c)).ToArray()));

			// If one position has letters and the other does not, the result is false.
			if ((lastLetters.Length > 0) != (currentLetters.Length > 0))
				return false;

			if (lastLetters.Length > 0)
			{
				// String.Compare is culture-sensitive. Different letters decide the result, so
				// "B12" to "C1" is true, but "C1" to "B12" is false.
				if (String.Compare(lastLetters, currentLetters) > 0)
				{
					return false;
				}
				else if (String.Compare(lastLetters, currentLetters) < 0)
				{
					return true;
				}
			}

			// else number is greater or equal
			return currentNumber >= lastNumber;
		}

		public void RemoveExpirement(ExperimentViewModel remove)
		{
			// Removal goes through the observable collection, so the read-only view and its
			// bindings update.
			this.experiments.Remove(remove);
		}

		/// <summary>
		/// Initialize a set of dummy vessels for demo purposes until it is tied in
		/// </summary>
		private Dictionary<string, Vessel> initIDToVessel()
		{
            // The images are loaded from pack URIs that point into the Presentation assembly's
            // resources.
            const string Prefix = "pack://application:,,,/Presentation;component/Resources/Icons/Talridor/";
            System.Windows.Media.ImageSource blankImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(Prefix + "BlankPlateImage.png"));
            System.Windows.Media.ImageSource well1 = new System.Windows.Media.Imaging.BitmapImage(new Uri(Prefix + "Well1.png"));
            System.Windows.Media.ImageSource well2 = new System.Windows.Media.Imaging.BitmapImage(new Uri(Prefix + "Well2.png"));
            new System.Windows.Media.Imaging.BitmapImage(new Uri(Prefix + "Well4.png"));
            System.Windows.Media.ImageSource well96 = new System.Windows.Media.Imaging.BitmapImage(new Uri(Prefix + "Well96.png"));
			// Dish thumbnails are drawn from each layout's positions, with a well count equal to
			// the layout length. The 12-, 24- and 48-well thumbnails are drawn from the same rows
			// and columns as the plate's grid.
			List<Vessel> vessels = new List<Vessel>()
			{
				new DishVessel("0001", "35mmDish", 1277600, 854800, DrawDish(DishVessel.Dish4LayoutPos),DishVessel.Dish4LayoutPos.Length,  39500),
				new DishVessel("0002", "35mmDish", 1277600, 854800, DrawDish(DishVessel.Dish5LayoutPos),DishVessel.Dish5LayoutPos.Length,  39500),
				new WellPlateVessel("0003", "60mmDish", 1277600, 854800, well2, 1, 2, 60000),
				new WellPlateVessel("0004", "100mmDish", 1277600, 854800, well1, 1, 1, 92500),
				new WellPlateVessel("0011", "6Well-Plate", 1277600, 854800, blankImage, 2, 3, 34800),
				new WellPlateVessel("0012", "12Well-Plate", 1277600, 854800, DrawWell(3, 4), 3, 4, 22110),
				new WellPlateVessel("0013", "24Well-Plate", 1277600, 854800,  DrawWell(4, 6), 4, 6, 16260),
				new WellPlateVessel("0014", "48Well-Plate", 1277600, 854800,  DrawWell(6, 8), 6, 8, 9500),
				new WellPlateVessel("0015", "96Well-Plate", 1277600, 854800, well96, 8, 12, 6200),
				new DefaultVessel("0016", "1Well-Plate", VesselType.Plate, 1, new BitmapImage(new Uri(Prefix + "Plate1Well.png")), 0),
			};
			Dictionary<string, Vessel> result = new Dictionary<string, Vessel>(vessels.Count);
			foreach (Vessel vessel in vessels)
			{
				// Indexer assignment means a duplicate ID keeps the last entry instead of
				// throwing, as Add would.
				result[vessel.ID] = vessel;
			}
			return result;
		}

		/// <summary>
		/// The width and height are constants declared below, which is fine because constants are
		/// compile-time values and not ordered field initializers. Every DefaultVessel made in
		/// createPlate shares this one empty 100×50 ARGB image.
		/// </summary>
		private static readonly BitmapSource BLANK_MACRO_IMAGE = WPFUtil.CreateBitmapSource(new System.Drawing.Bitmap(MACRO_IMAGE_WIDTH, MACRO_IMAGE_HEIGHT, System.Drawing.Imaging.PixelFormat.Format32bppArgb));
		private const int MACRO_IMAGE_WIDTH = 100;
		private const int MACRO_IMAGE_HEIGHT = 50;

		private static BitmapSource DrawWell(int rows, int columns)
		{
			float strokeWidth = 1;

			Bitmap result = new System.Drawing.Bitmap(MACRO_IMAGE_WIDTH, MACRO_IMAGE_HEIGHT, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			// A transparent background lets only the drawn circles show.
			result.MakeTransparent();

			Pen pen = new Pen(Brushes.Black, 1);

			// Each cell is the image divided by the grid, and the circle uses the smaller side so
			// wells stay round. For 4×6, cells are about 16.67×12.5 and each circle is 10.5 across
			// after a 1-pixel inset on both sides.
			float wellSizeX = MACRO_IMAGE_WIDTH / ((float)columns);
			float wellSizeY = MACRO_IMAGE_HEIGHT / ((float)rows);
			float wellSize = Math.Min(wellSizeX, wellSizeY);

			using (Graphics targetContext = Graphics.FromImage(result))
			{
				targetContext.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

				for (int r = 0; r < rows; ++r)
				{
					for (int c = 0; c < columns; ++c)
					{
						targetContext.FillEllipse(Brushes.White, wellSizeX * c + strokeWidth, wellSizeY * r + strokeWidth, wellSize - strokeWidth * 2, wellSize - strokeWidth * 2);
						targetContext.DrawEllipse(pen, wellSizeX * c + strokeWidth, wellSizeY * r + strokeWidth, wellSize - strokeWidth * 2, wellSize - strokeWidth * 2);
					}
				}
			}
			return WPFUtil.CreateBitmapSource(result);
		}

		private static BitmapSource DrawDish(PointF[] dishLayoutPositions)
		{
			float strokeWidth = 1;

			Bitmap result = new System.Drawing.Bitmap(MACRO_IMAGE_WIDTH, MACRO_IMAGE_HEIGHT, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			result.MakeTransparent();

			Pen pen = new Pen(Brushes.Black, 1);

			float wellSize = 20;

			using (Graphics targetContext = Graphics.FromImage(result))
			{
				targetContext.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				for (int i = 0; i < dishLayoutPositions.Length; ++i)
				{
					// Layout positions are circle centers in units of 20 pixels, and subtracting
					// 0.5 turns a center into a top-left corner. For example, (1,1) gives a corner
					// at (11,11) and a circle that spans 11 to 31.
					float modifiedX = (dishLayoutPositions[i].X - 0.5f) * wellSize + strokeWidth;
					float modifiedY = (dishLayoutPositions[i].Y - 0.5f) * wellSize + strokeWidth;
					targetContext.FillEllipse(Brushes.White, modifiedX, modifiedY, wellSize, wellSize);
					targetContext.DrawEllipse(pen, modifiedX, modifiedY, wellSize, wellSize);
				}
			}
			return WPFUtil.CreateBitmapSource(result);
		}

		private bool ContainsVessel(string id)
		{
			return this.idToVessel.ContainsKey(id);
		}

		public Vessel GetVessel(string id)
		{
			// An unknown id throws KeyNotFoundException. Only the table from initIDToVessel is
			// searched, so vessels created in createPlate are not found here.
			return this.idToVessel[id];
		}
	}
}
