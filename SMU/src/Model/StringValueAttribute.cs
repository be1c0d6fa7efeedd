using System;

namespace SMU.Model
{
    /// <summary>
    /// Holds one text value given when the attribute is applied; read back by GetStringValue.
    /// </summary>
    public class StringValueAttribute : System.Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }
}
