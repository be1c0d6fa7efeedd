/*
 * Attribute holding one string, set by its constructor and readable as UnitName.
 */
using System;

namespace SMU.Model
{
    public class UnitNameAttribute : System.Attribute
    {
        public string UnitName { get; protected set; }

        public UnitNameAttribute(string value)
        {
            UnitName = value;
        }

    }
}
