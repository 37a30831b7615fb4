using System;

namespace EvroRia.Common
{
    /// <summary>The kinds of qualifier a class's qualifier editor offers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class InstrumentTypeAttribute : Attribute
    {
        public InstrumentTypeAttribute(QualifierTypes dataType)
        {
            DataType = dataType;
        }

        public QualifierTypes DataType { get; private set; }
    }
}
