/*
 * Holds one selectable measurement entry of a wizard recipe: a feature key, a display name, an
 * optional user-given name, unit metadata, a selection flag and an optional MeasureOp. An entry
 * normally sits under a WizardMeasurementList. When that chain of parents is set, GroupName and
 * CategoryName come from the group and category above it instead of the entry's own fields.
 * IsSelected mirrors the flag into the op when one is present. Static helpers turn strings into a
 * unit type or degree and give default units for an OfcMeasure.
 */
using System;
using System.Runtime.Serialization;
using ValbeVio.SVMeasurement.MeasurementOperations;
using DravoNia.Measurement.FeatureCalculation;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    [Serializable]
    public class WizardSingleMeasurement : ICloneable
    {
        protected WizardMeasurementList parent = null;
        public WizardMeasurementList Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        protected string feature = String.Empty;
        public string Feature
        {
            get { return feature; }
            set { feature = value; }
        }

        protected string name = String.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        protected string givenName = String.Empty;
        public string GivenName
        {
            // A null or empty givenName falls back to name, so an entry named "Area" with no given
            // name shows "Area".
            get { return String.IsNullOrEmpty(givenName) ? name : givenName; }
            set { givenName = value; }
        }

        /// <summary>
        /// OptionalField lets data saved without this field still deserialize. The field is then
        /// left at its type default, because deserialization does not run field initializers.
        /// </summary>
        [OptionalField]
        protected string groupName = String.Empty;
        public string GroupName
        {
            // Once the list has a parent group, the group's GroupType wins and the stored
            // groupName is ignored. CategoryName below works the same way, three levels up.
            get { return parent?.Parent != null ? parent.Parent.GroupType : groupName; }
            set { groupName = value; }
        }

        [OptionalField]
        protected string categoryName = String.Empty;
        public string CategoryName
        {
            get { return parent?.Parent?.Parent != null ? parent.Parent.Parent.CategoryName : categoryName; }
            set { categoryName = value; }
        }

        protected bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            // The setter also writes op.Selected, keeping the op's selection in step with the
            // entry's. Setting the field directly would skip this.
            set { isSelected = value; if (op != null) op.Selected = value; }
        }

        [OptionalField]
        protected bool isSupportOnly = false;
        public bool IsSupportOnly
        {
            get { return isSupportOnly; }
            set { isSupportOnly = value; }
        }

        protected WizardMeasurementUnitType unitType = WizardMeasurementUnitType.None;
        public WizardMeasurementUnitType UnitType
        {
            get { return unitType; }
            set { unitType = value; }
        }
        protected int unitDegree = 1;
        public int UnitDegree
        {
            get { return unitDegree; }
            set { unitDegree = value; }
        }

        protected string unitName = String.Empty;
        public string UnitName
        {
            get { return unitName; }
            set { unitName = value; }
        }

        /// <summary>
        /// Only the MeasureOp constructor among the constructors sets op; Clone and Reconfigure
        /// copy the reference from another entry.
        /// </summary>
        protected MeasureOp op = null;
        public MeasureOp Op
        {
            get
            {
                return op;
            }
        }

        public WizardSingleMeasurement()
        {
        }

        public WizardSingleMeasurement(string featName)
        {
            this.name = featName;
            this.feature = featName;
        }

        public WizardSingleMeasurement(string feat, string featName)
        {
            this.name = featName;
            this.feature = feat;
        }

        public WizardSingleMeasurement(string feat, WizardMeasurementUnitType unit, string featName)
        {
            this.feature = feat;
            this.unitType = unit;
            this.name = featName;
        }

        /// <summary>
        /// Name and Feature both come from theOp.Name, and the entry keeps the result of
        /// theOp.Clone() rather than theOp itself.
        /// </summary>
        public WizardSingleMeasurement(MeasureOp theOp)
            : this(theOp.Name)
        {
            this.op = theOp.Clone() as MeasureOp;
        }

        public object Clone()
        {
            // The copy shares the same op reference and gets no parent. Until a parent is set, its
            // GroupName and CategoryName come from the copied fields.
            return new WizardSingleMeasurement()
            {
                op = this.op,
                feature = this.feature,
                name = this.name,
                givenName = this.givenName,
                groupName = this.groupName,
                categoryName = this.categoryName,
                unitType = this.unitType,
                unitDegree = this.unitDegree,
                unitName = this.unitName,
                IsSelected = this.isSelected,
                IsSupportOnly = this.isSupportOnly
            };
        }

        public void Reconfigure(WizardSingleMeasurement otherMeasurement)
        {
            // op is replaced before IsSelected is set so the selection is pushed into the newly
            // adopted op. Feature, name, group, category and parent are left unchanged.
            this.op = otherMeasurement.op;
            this.givenName = otherMeasurement.givenName;
            this.unitType = otherMeasurement.unitType;
            this.unitDegree = otherMeasurement.unitDegree;
            this.unitName = otherMeasurement.unitName;
            this.IsSelected = otherMeasurement.isSelected;
            this.IsSupportOnly = otherMeasurement.IsSupportOnly;
        }

        public override String ToString()
        {
            // Joins group, category and name with dots, dropping any empty part along with its
            // dot. For example, group "Cell", category "" and name "Area" give "Cell.Area".
            string result = Name;
            var groupName = GroupName;
            var category = CategoryName;
            return $"{(!String.IsNullOrEmpty(groupName) ? groupName + "." : "")}{(!String.IsNullOrEmpty(category) ? category + "." : "")}{result}";
        }

        public static WizardMeasurementUnitType ParseUnitType(string unitType)
        {
            WizardMeasurementUnitType type = WizardMeasurementUnitType.None;
            try
            {
                // Any parse failure, such as a null or unknown name, yields None. Enum.Parse is
                // case-sensitive here and also accepts numeric strings.
                type = (WizardMeasurementUnitType)Enum.Parse(typeof(WizardMeasurementUnitType), unitType);
            }
            catch
            {
                // Ignore parsing exception.
                type = WizardMeasurementUnitType.None;
            }
            return type;
        }

        public static int ParseUnitDegree(string unitDegree)
        {
            int degree = 1;
            // Only "1" to "5" are recognised; any other string, including null, gives degree 1.
            switch (unitDegree)
            {
                case "1":
                    degree = 1;
                    break;

                case "2":
                    degree = 2;
                    break;
                case "3":
                    degree = 3;
                    break;
                case "4":
                    degree = 4;
                    break;
                case "5":
                    degree = 5;
                    break;
                default:
                    degree = 1;
                    break;
            }

            return degree;
        }

        public static WizardMeasurementUnitType LookupUnitType(DravoNia.Measurement.FeatureCalculation.OfcMeasure measure)
        {
            // Distance covers size and extent measures, and Rotation covers orientation. For
            // example, OFC_CAREA maps to Distance and, in LookupUnitDegree, to degree 2, i.e. an
            // area unit.
            switch (measure)
            {
                case OfcMeasure.OFC_CAREA:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_PERIMETER:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_MAJOR_AXIS:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_MINOR_AXIS:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_HEIGHT:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_WIDTH:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_ROW_RANGE:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_COL_RANGE:
                    return WizardMeasurementUnitType.Distance;
                case OfcMeasure.OFC_WP_ORIENTATION:
                    return WizardMeasurementUnitType.Rotation;
                default:
                    return WizardMeasurementUnitType.None;
            }
        }

        public static int LookupUnitDegree(DravoNia.Measurement.FeatureCalculation.OfcMeasure measure)
        {
            // Just four measures have a degree other than 1; all others default to 1.
            switch (measure)
            {
                case OfcMeasure.OFC_CAREA:
                    return 2;

                case OfcMeasure.OFC_DCELL_MEAN:
                    return 2;

                case OfcMeasure.OFC_DT_MAX:
                    return 3;

                case OfcMeasure.OFC_SD_SKEWNESS:
                    return 4;

                default:
                    return 1;
            }
        }
    }
}
