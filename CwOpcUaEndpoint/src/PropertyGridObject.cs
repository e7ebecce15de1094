using System;
using System.ComponentModel;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// An object shown in a property grid, one of whose properties is read-only at times: its
    /// description comes from the reflected type, except that the property named by
    /// ReadOnlyProperty is given to the grid as read-only.
    /// </summary>
    public abstract class PropertyGridObject : ICustomTypeDescriptor
    {
        /// <summary>
        /// The name of the property that is read-only now, or null when none is.
        /// </summary>
        protected abstract string ReadOnlyProperty { get; }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptor[] list = new PropertyDescriptor[props.Count];
            for (int i = 0; i < props.Count; i++)
            {
                if (props[i].Name == ReadOnlyProperty)
                    list[i] = TypeDescriptor.CreateProperty(GetType(), props[i], ReadOnlyAttribute.Yes);
                else
                    list[i] = props[i];
            }
            return new PropertyDescriptorCollection(list);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
