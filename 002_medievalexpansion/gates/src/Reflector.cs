/*
 * Reflection extension methods: one reads a single field by name, the other copies an object's
 * public properties and fields into a dynamic ExpandoObject.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.ComponentModel;
using Vintagestory.API.Common;

namespace gates.src
{
    public static class Reflector
    {
        /// <summary>
        /// Only fields declared on or visible through the runtime type are searched, with a
        /// case-sensitive name match. A missing name returns null, which can't be told apart from a
        /// field that holds null.
        /// </summary>
        public static object GetFieldValue(this object obj, string fieldName)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            // Find the field.
            Type objType = obj.GetType();
            foreach (var f in objType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (f.Name.Equals(fieldName))
                {
                    return f.GetValue(obj);
                }
            }

            // Return null if the field wasn't found.
            return null;
        }
        
        public static ExpandoObject ToDynamic(this object value)
        {
            IDictionary<string, object> expando = new ExpandoObject();

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value.GetType()))
                expando.Add(property.Name, property.GetValue(value));
            // Runs after the properties have been added. GetFields() with no flags returns public
            // static fields as well as public instance fields.
            foreach (System.Reflection.FieldInfo field in value.GetType().GetFields())
                expando.Add(field.Name, field.GetValue(value));
            
            return expando as ExpandoObject;
        }

    }
}
