// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
using System;
using System.Globalization;

namespace EloixClient.IndexServer;

// One aspect line value; type says which of the value members the wrapper stores (1: intValue, 2: doubleValue, else stringValue).
public class IndexValue
{
    public int type { get; set; }
    public int intValue { get; set; }
    public double doubleValue { get; set; }
    public string stringValue { get; set; }

    public void SetIndexValue(object value)
    {
        stringValue = Convert.ToString(value, CultureInfo.InvariantCulture);
        if (double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
        {
            doubleValue = number;
            if (number >= int.MinValue && number <= int.MaxValue)
                intValue = (int)number;
        }
    }

    public bool IsEmptyValue()
    {
        return string.IsNullOrEmpty(stringValue);
    }
}
