/*
 * Attribute holding one string, set by its constructor and readable as ModeReturned.
 */
using System;

namespace SMU.Model
{
    public class ModeReturnedAttribute: System.Attribute
    {
        public string ModeReturned { get; protected set; }

        public ModeReturnedAttribute(string value)
        {
            ModeReturned = value;
        }
    }
}
