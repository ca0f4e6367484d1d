/*
 * Defines two attributes that each carry one name string: one for fields and properties, one for
 * classes and structs. Both store the constructor argument in a settable Name property.
 */
namespace Talrelor.Uep.MSDataAccess
{
    using System;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal class ColumnNameAttribute : Attribute
    {
        private string _Name;
        public string Name
        {
            set { this._Name = value; }
            get { return this._Name; }
        }

        public ColumnNameAttribute(String name)
        {
            // The name is stored as given, with no check for null or empty.
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    internal class TableNameAttribute : Attribute
    {
        private string _Name;
        public string Name
        {
            set { this._Name = value; }
            get { return this._Name; }
        }

        public TableNameAttribute(String name)
        {
            // As with the column attribute, any string, including null, is accepted.
            this.Name = name;
        }
    }
}
