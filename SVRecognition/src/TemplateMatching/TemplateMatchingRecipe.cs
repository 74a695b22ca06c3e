/*
 * Holds the settings of one template-matching step as a recipe: a search rectangle, allowed
 * rotation and scale ranges, a result limit, a minimum score and an algorithm choice, plus a
 * BasicPatternMatchWrapper with pattern data. A recipe is built empty, copied field by field
 * through CopyFrom (used by the copy constructor and Clone), or rebuilt from a SerializationInfo
 * through SetObjectData. GetObjectData and SetObjectData use the same key names. The wrapper
 * writes its data into, and reads it from, the same SerializationInfo after the recipe's own keys.
 * Several IUpdatableRecipe members return fixed values and ignore their setters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Utility;
using System.Drawing;
using PatternMatching_m;

namespace ValbeVio.SVRecognition.TemplateMatching
{
    /// <summary>
    /// Because the class implements ISerializable, the formatter calls GetObjectData when saving
    /// and the (SerializationInfo, StreamingContext) constructor when loading, instead of copying
    /// fields directly.
    /// </summary>
    [Serializable, Model(Name = "Template Matching Procedure")]
    public class TemplateMatchingRecipe : RecipeBase, ISerializable, IUpdatableRecipe
    {
        /// <summary>
        /// Saved recipes store these values as ints, so reordering or inserting members changes how
        /// existing saved recipes load. BestFit is 0, which makes it both the field default and the
        /// value a missing key leaves.
        /// </summary>
        public enum algorithms 
        {
            BestFit,
            General, //use all possible transformations
            NoRotation,//Do not look for any rotation of template
            NoScale, // do not look for any scaling of template
            ExactMatch

            
        }

        /// <summary>
        /// This field is never serialized, so a deserialized recipe also has a null teaching image.
        /// </summary>
        private DravoNia.Imaging.Image teachingImage;
        /// <summary>
        /// CopyFrom copies only this reference, so a copy and its source share one wrapper.
        /// SetObjectData replaces it with a fresh instance.
        /// </summary>
        private BasicPatternMatchWrapper basicPatternMatchData;
        /// <summary>
        /// Backs both the read-only FloatsUpParams and the FloatUpParams override, so a write
        /// through either is seen by both.
        /// </summary>
        private bool floatsUpParams;
        /// <summary>
        /// The search rectangle is kept as four separate ints so each can be serialized as its own
        /// key. SetRectangle and GetRectangle convert to and from Rectangle.
        /// </summary>
        private int topLeftX, topLeftY, height, width;
        /// <summary>
        /// A recipe saved without the algorithm loads as BestFit.
        /// </summary>
        private algorithms algorithm;
        // userDefined
        private string annotation = "";
        
        private string applicationName = "";
        private bool isUpdateable = true;
        /// <summary>
        /// Default search window is -180 to 180 for rotation and 0.5 to 2 for scale. The setters
        /// below store any value as given, with no range check in this class.
        /// </summary>
        private int minRotation = -180, maxRotation =180;
        private float minScale = 0.5f, maxScale = 2f;
        /// <summary>
        /// By default the search reports at most 10 results and needs a score of at least 0.75.
        /// </summary>
        private int maxNumberOfResults = 10;
        private float minScore = 0.75f;
        
        /// <summary>
        /// This is the only constructor that creates the wrapper itself. The other two take it from
        /// CopyFrom or SetObjectData.
        /// </summary>
        public TemplateMatchingRecipe()
        {
            basicPatternMatchData = new BasicPatternMatchWrapper();
        }

        /// <summary>
        /// A null oldRecipe throws NullReferenceException as soon as CopyFrom reads its Name.
        /// </summary>
        public TemplateMatchingRecipe(TemplateMatchingRecipe oldRecipe)
        {
            CopyFrom(oldRecipe);
        }

        /// <summary>
        /// Everything comes from SetObjectData, so fields it does not read keep their declared
        /// defaults.
        /// </summary>
        public TemplateMatchingRecipe(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        #region public properties
        public BasicPatternMatchWrapper BasicPatternMatchData
        {
            get
            {
                return basicPatternMatchData;
            }
            set
            {
                basicPatternMatchData = value;
            }
        }

        public DravoNia.Imaging.Image TeachingImage
        {
            get
            {
                return teachingImage;
            }
            set
            {
                teachingImage = value;
            }
        }

        /// <summary>
        /// This setter stores null as given, while CustomAnnotation maps null to "", although both
        /// write the same field.
        /// </summary>
        public string Annotation
        {
            get
            {
                return annotation;
            }
            set
            {
                annotation = value;
            }
        }

        public int MinRotation
        {
            get
            {
                return minRotation;
            }
            set
            {
                minRotation = value;
            }

        }

        public int MaxRotation
        {
            get
            {
                return maxRotation;
            }
            set
            {
                maxRotation = value;
            }

        }

        public float MinScale
        {
            get
            {
                return minScale;
            }
            set
            {
                minScale = value;
            }

        }

        public float MaxScale
        {
            get
            {
                return maxScale;
            }
            set
            {
                maxScale = value;
            }
        }

        public int MaxNumberOfResults
        {
            get
            {
                return maxNumberOfResults;
            }
            set
            {
                maxNumberOfResults = value;
            }

        }

        public float MinScore
        {
            get
            {
                return minScore;
            }
            set
            {
                minScore = value;
            }
        }

        /// <summary>
        /// Read-only view of floatsUpParams. Writes go through the FloatUpParams override.
        /// </summary>
        public bool FloatsUpParams
        {
            get
            {
                return floatsUpParams;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Example: new Rectangle(10, 20, 30, 40) stores topLeftX 10, topLeftY 20, width 30 and
        /// height 40, and GetRectangle rebuilds the same rectangle.
        /// </summary>
        public void SetRectangle(Rectangle rect)
        {
            topLeftX = rect.Left;
            topLeftY = rect.Top;
            width = rect.Width;
            height = rect.Height;
        }

        public Rectangle GetRectangle()
        {
            return new Rectangle(topLeftX, topLeftY, width, height);
        }

        public algorithms GetAlg()
        {
            return algorithm;
        }

        public void SetAlg(algorithms alg)
        {
            algorithm = alg;
        }

        #endregion

        #region CloningRoutines

        /// <summary>
        /// Goes through the copy constructor, so the clone shares this recipe's wrapper.
        /// </summary>
        public object Clone()
        {
            return new TemplateMatchingRecipe(this);
        }

        public void CopyFrom(TemplateMatchingRecipe copyingRecipe)
        {
            base.name = copyingRecipe.Name;
            base.modified = copyingRecipe.Modified;
            // The teaching image is not copied here, so a copy keeps a null image.
            this.algorithm = copyingRecipe.algorithm;
            this.floatsUpParams = copyingRecipe.floatsUpParams;
            this.annotation = copyingRecipe.annotation;
            this.applicationName = copyingRecipe.applicationName;
            this.isUpdateable = copyingRecipe.isUpdateable;
            this.minRotation = copyingRecipe.minRotation;
            this.maxRotation = copyingRecipe.maxRotation;
            this.maxNumberOfResults = copyingRecipe.maxNumberOfResults;
            this.maxScale = copyingRecipe.maxScale;
            this.minScale = copyingRecipe.minScale;
            this.minScore = copyingRecipe.minScore;
            this.topLeftY = copyingRecipe.topLeftY;
            this.topLeftX = copyingRecipe.topLeftX;
            this.width = copyingRecipe.width;
            this.height = copyingRecipe.height;

            // Copies only the reference, not the wrapper's contents, so a change made through one
            // recipe's wrapper shows in the other.
            this.basicPatternMatchData = copyingRecipe.basicPatternMatchData;
        }

        #endregion

        #region IUpdatableRecipe Members

        public bool IsUpdateable
        {
            get
            {
                return isUpdateable;
            }
            set
            {
                isUpdateable = value;
            }
        }

        /// <summary>
        /// Always true, and the setter discards its value.
        /// </summary>
        public bool WizardCreatedRecipe
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Returns a new empty FieldList on each read, and assigned values are discarded.
        /// </summary>
        public FieldList LearningSet
        {
            get
            {
                return new FieldList();
            }
            set { }
        }

        /// <summary>
        /// Kept in the base Tags under "Uri". The setter turns null into "", and the getter's
        /// as-cast yields null if the stored value is not a string.
        /// </summary>
        public string SerializedUri
        {
            get
            {
                return this.Tags["Uri"] as string;
            }
            set
            {
                this.Tags["Uri"] = value ?? "";
            }
        }

        /// <summary>
        /// Always an empty array, and assignments are ignored.
        /// </summary>
        public string[] SavedImagePaths
        {
            get
            {
                return new string[] { };
            }
            set { }
        }

        public override bool CreatesObjects
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Returns a fresh list holding only this recipe, so the recipe is its own single
        /// user-parameterized operation. The setter ignores its value.
        /// </summary>
        public override System.Collections.IList UserParametizedOp
        {
            get
            {
                return new List<IRecipe>() { this };
            }
            set { }
        }


        public override bool IsParameterized
        {
            get
            {
                return true;
            }
        }


        public override bool FloatUpParams
        {
            get
            {
                return floatsUpParams;
            }
            set
            {
                floatsUpParams = value;
            }
        }


        /// <summary>
        /// Maps null to "", so the annotation read back is never null after this setter runs.
        /// </summary>
        public override string CustomAnnotation
        {
            get
            {
                return annotation;
            }
            set
            {
                annotation = value ?? "";
            }
        }

        /// <summary>
        /// Maps null to "", as CustomAnnotation does.
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
            set
            {
                applicationName = value ?? "";
            }
        }

        #endregion

        #region serialization methods
        /// <summary>
        /// The teaching image and the base modified flag are not written. The wrapper adds its
        /// entries to the same info, so its key names must differ from these, because AddValue
        /// throws SerializationException on a duplicate name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {            
            info.AddValue("name", this.name);            
            info.AddValue("floatsUpParams", floatsUpParams);            
            info.AddValue("annotation", annotation);            
            info.AddValue("applicationName", applicationName);            
            info.AddValue("isUpdateable", isUpdateable);            
            info.AddValue("minRotation", minRotation);            
            info.AddValue("maxRotation", maxRotation);           
            info.AddValue("maxNumberOfResults", maxNumberOfResults);            
            // The float values are widened to double here and narrowed back to float in
            // SetObjectData, so both sides must agree on the type.
            info.AddValue("maxScale", (double)maxScale);            
            info.AddValue("minScale", (double)minScale);            
            info.AddValue("minScore", (double)minScore);            
            info.AddValue("topLeftY", topLeftY);            
            info.AddValue("topLeftX", topLeftX);            
            info.AddValue("width", width);            
            info.AddValue("height", height);
            // Stored as a plain int so SetObjectData can unbox it directly from the entry value.
            info.AddValue("algorithm", (int)algorithm);

            basicPatternMatchData.GetObjectData(info, context); 
        }
        /// <summary>
        /// Keys are looked up by name, so the order of reads need not match the order of writes.
        /// </summary>
        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every key but the algorithm is read unconditionally, so data saved without any one of
            // these keys throws SerializationException instead of falling back to the field defaults.
            name = info.GetString("name"); 
            floatsUpParams=info.GetBoolean("floatsUpParams"); 
            annotation=info.GetString("annotation");
            applicationName=info.GetString("applicationName"); 
            isUpdateable=info.GetBoolean("isUpdateable"); 
            minRotation=info.GetInt32("minRotation"); 
            maxRotation=info.GetInt32("maxRotation"); 
            maxNumberOfResults=info.GetInt32("maxNumberOfResults"); 
            maxScale =(float)info.GetDouble("maxScale");
            minScale=(float)info.GetDouble("minScale");
            minScore=(float)info.GetDouble("minScore");
            topLeftX=info.GetInt32("topLeftX");
            topLeftY=info.GetInt32("topLeftY");
            width =info.GetInt32("width"); 
            height=info.GetInt32("height");
            // Scans the entries instead of calling GetInt32, so a missing key leaves algorithm
            // unchanged instead of throwing.
            foreach (SerializationEntry entry in info)
                if (entry.Name == "algorithm")
                    algorithm = (algorithms)(int)entry.Value;

            // A fresh wrapper is needed here because the deserialization constructor does not
            // create one. The wrapper then reads its own keys from the same info.
            basicPatternMatchData = new BasicPatternMatchWrapper();
            basicPatternMatchData.SetObjectData(info, context); 

        }
        #endregion

        #region IUpdatableRecipe Members


        /// <summary>
        /// Always false, and the setter discards its value.
        /// </summary>
        public bool UpdateFromScratch
        {
            get
            {
                return false;
            }
            set { }
        }

        /// <summary>
        /// Does nothing, because this recipe keeps no data that needs clearing here.
        /// </summary>
        public void ClearDataIfRequired()
        {
        }

        #endregion
    }
}
