/*
 * Describes one recipe measurement: a name, one or two feature names, an operation combining them,
 * a unit type and degree, and a list of channel image names it is switched off for.
 * SVCellFeatureMgr decides whether each feature name is recognized, which makes the entry a
 * single- or dual-feature measurement. DecodeOpType translates the operation into an
 * OperandFunction. The static helpers turn strings and feature kinds into operation types, unit
 * types and unit degrees, falling back to None or 1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DravoNia.Recipe;
using DravoNia.Measurement.FeatureCalculation;
using System.Xml.Serialization;

namespace ValbeVio.SVMeasurement.Recipes
{
  [Serializable()]
  public class SingleMeasurement :ICloneable
  {
    private string feature1 = string.Empty;
    private string feature2 = string.Empty;
    /// <summary>
    /// Holds "Operation:Unit" text, but only the OperationType and UnitType setters write it. The
    /// constructors assign the fields directly, so it stays empty until one of those setters runs.
    /// </summary>
    private string operation = string.Empty;
    private string name = string.Empty;
    private bool isSelected = false;
    /// <summary>
    /// Channel image names this measurement is switched off for, maintained by CheckAFeature.
    /// </summary>
    private ArrayList uncheckedList = new ArrayList();
    protected MeasurementOperationType operationType = MeasurementOperationType.None;
    protected MeasurementUnitType unitType = MeasurementUnitType.None;
    protected int unitDegree = 1;

    public SingleMeasurement()
    {
    }

    /// <summary>
    /// The single name serves as both the display name and the first feature.
    /// </summary>
    public SingleMeasurement(string featName)
    {
      this.name = featName;
      this.feature1 = featName;
    }

    public SingleMeasurement(string feat1, string featName)
    {
      this.name = featName;
      this.feature1 = feat1;
    }

    public SingleMeasurement(string feat1, string feat2, MeasurementOperationType op, string featName)
    {
      this.feature1 = feat1;
      this.feature2 = feat2;
      this.operationType = op;
      this.name = featName;
    }

    public SingleMeasurement(string feat1, string feat2, MeasurementOperationType op, MeasurementUnitType unit, string featName)
    {
      this.feature1 = feat1;
      this.feature2 = feat2;
      this.operationType = op;
      this.unitType = unit;
      this.name = featName;
    }

    public string Feature1
    {
      get { return feature1; }
      set { feature1 = value; }
    }

    public string Feature2
    {
      get { return feature2; }
      set { feature2 = value; }
    }

    /// <summary>
    /// Returns only the operation enum's name, not the combined text in the operation field.
    /// </summary>
    public string Operation
    {
      get { return this.operationType.ToString(); }
    }

    public MeasurementOperationType OperationType
    {
      get { return operationType; }
      set {
        operationType = value;
        // Example: Ratio with unit Distance gives "Ratio:Distance". The field is assigned first,
        // so the text includes the new value.
        operation = OperationType.ToString() + TokenDelimiter + UnitType.ToString();
      }
    }

    public OperandFunction OperationTypeDecoded
    {
      get { return DecodeOpType(this.operationType); }
    }

    public MeasurementUnitType UnitType
    {
      get { return unitType; }
      set
      {
          unitType = value;
          operation = OperationType.ToString() + TokenDelimiter + UnitType.ToString();
      }
    }

    public int UnitDegree
    {
        get { return unitDegree; }
        set { unitDegree = value; }
    }
    
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public bool IsSelected
    {
      get { return isSelected; }
      set { isSelected = value; }
    }

    public ArrayList UncheckedList
    {
      get { return uncheckedList; }
    }

    public bool IsSingleFeature()
    {
        // Single means the first feature is recognized and the second is not, regardless of
        // OperationType.
        if((SVCellFeatureMgr.GetFeatureType(feature1) != OfcMeasure.None) &&
          (SVCellFeatureMgr.GetFeatureType(feature2) == OfcMeasure.None))
        {
            return true;
        }
        return false;
    }

    public bool IsDualFeature()
    {
        // Dual also requires a real operation; with the default None, two recognized features
        // still count as neither single nor dual.
        if((SVCellFeatureMgr.GetFeatureType(feature1) != OfcMeasure.None) &&
            (SVCellFeatureMgr.GetFeatureType(feature2) != OfcMeasure.None) &&
            (OperationType != MeasurementOperationType.None))
        {
            return true;
        }
        return false;
    }
    public bool CheckAFeature(string channelImageName, bool selection)
    {
      // false adds the name once, without duplicates, and true removes it. The return value is
      // always true.
      if (!selection)
        {
              if (!uncheckedList.Contains(channelImageName))
                  {  
                      uncheckedList.Add(channelImageName);  
                  }
        }
      else
        {
              if (uncheckedList.Contains(channelImageName))
              {
                  uncheckedList.Remove(channelImageName);  
              }
        }
      return true;
    }

    public object Clone()
    {
      SingleMeasurement clone = new SingleMeasurement();
      //shallow copy
      clone.Feature1 = this.feature1;
      clone.Feature2 = this.feature2;
      clone.operation = this.operation;
      clone.operationType = this.operationType;
      clone.unitType = this.unitType;
      clone.unitDegree = this.unitDegree;
      clone.Name = this.name;
      clone.IsSelected = this.isSelected;
      //deep copy
      clone.uncheckedList = this.uncheckedList.Clone() as ArrayList;
      return clone;
    }
    
    public static MeasurementOperationType ParseOperationType(string opName)
    {
      MeasurementOperationType opType = MeasurementOperationType.None;
      try
      {
        // Enum.Parse is case-sensitive and throws on null, empty or unknown names. The catch turns
        // any of these into None.
        opType = (MeasurementOperationType)Enum.Parse(typeof(MeasurementOperationType), opName);
      }
      catch
      {
        opType = MeasurementOperationType.None;
      }
      return opType;
    }

    public static MeasurementUnitType ParseUnitType(string unitType)
    {
      MeasurementUnitType ut = MeasurementUnitType.None;
      try
      {
         ut = (MeasurementUnitType)Enum.Parse(typeof(MeasurementUnitType),unitType);
      }
      catch
      {
        ut = MeasurementUnitType.None;
      }
      return ut;
    }

    public static MeasurementUnitType LookupUnitType(OfcMeasure measure)
    {
     // Length-like measures map to Distance and SecOrient maps to Rotation; every other measure
     // has no unit.
     switch(measure)
     {
       case OfcMeasure.Length:
       case OfcMeasure.Height:
       case OfcMeasure.Width:
       case OfcMeasure.MajorAxis:
       case OfcMeasure.MinorAxis:
       case OfcMeasure.CellSpacing:
       case OfcMeasure.SectionLength:
       case OfcMeasure.SectionSpacing:
        return MeasurementUnitType.Distance;
       case OfcMeasure.SecOrient:
        return MeasurementUnitType.Rotation; 
       default:
           break;
     }
     return MeasurementUnitType.None;
    }
    
    public static int LookupUnitDegree(OfcMeasure measure)
    {
     // Listed measures get degree 2, 3 or 4; every other measure gets 1.
     switch(measure)
     {
       case OfcMeasure.CellArea:
       case OfcMeasure.HalfHeightArea:
        return 2;
       case OfcMeasure.SectionArea:
        return 3;
       case OfcMeasure.ExpandBy50:
        return 4;
       default:
           break;
     }
     return 1;
    }
      
    public static OperandFunction DecodeOpType(MeasurementOperationType op)
    {
      switch (op)
      {
          case MeasurementOperationType.None:
              return OperandFunction.None;
          case MeasurementOperationType.Sum:
              return OperandFunction.Add;
          case MeasurementOperationType.Product:
              return OperandFunction.Multiply;
          case MeasurementOperationType.Ratio:
              return OperandFunction.Divide;
          case MeasurementOperationType.ReverseRatio:
              return OperandFunction.RevDivide;
          case MeasurementOperationType.Difference:
              return OperandFunction.Subtract;
          case MeasurementOperationType.ReverseDifference:
              return OperandFunction.RevSubtract;
          case MeasurementOperationType.AbsDifference:
              return OperandFunction.AbsSubtract;
          case MeasurementOperationType.Max:
              return OperandFunction.Max;
          case MeasurementOperationType.Min:
              return OperandFunction.Min;
          case MeasurementOperationType.Mean:
              return OperandFunction.Mean;
          case MeasurementOperationType.Contrast:
              return OperandFunction.Contrast;

          case MeasurementOperationType.Log:
              return OperandFunction.Log;

          // Values not listed map to Pass, whereas None maps to OperandFunction.None.
          default:
              return OperandFunction.Pass;
      }
    }
      /// <summary>
      /// Separator between the operation and unit names in the operation field.
      /// </summary>
      public static readonly char TokenDelimiter = ':';
  }
}
