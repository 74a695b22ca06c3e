/*
 * A value type that pairs a measurement name with a list of twenty numeric values.
 */
using System.Collections.Generic;

namespace ValbeVio.Presentation.Support
{
    public struct DataMeasurement
    {
        public string MeasurementName { get; set; }

        public List<double> Measurement { get; private set; }

        public DataMeasurement(string name, double measurement)
            : this()
        {
            MeasurementName = name;
            Measurement = new List<double>();
            // Fills the list with the values 0 through 19, so every instance built here starts
            // with twenty entries.
            for (int i = 0; i < 20; i++)
            {
                Measurement.Add(i);
            }
        }
        public DataMeasurement(string name)
            : this(name, 0)
        {
        }
    }

}
