/*
 * Extension methods that read an object's members by reflection. GetFieldValue returns the value
 * of a field with the given name, or null when no field matches. ToDynamic copies every property
 * and public field into an ExpandoObject keyed by member name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;

namespace hudclock.src.busineslogic
{
    public static class Reflector
    {
        public static object GetFieldValue(this object obj, string fieldName)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            Type objType = obj.GetType();
            // Private fields declared on base classes are not returned by this lookup. Name
            // matching is exact and case-sensitive.
            FieldInfo[] fieldInfo = objType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fieldInfo.Length; i++)
            {
                if (fieldInfo[i].Name.Equals(fieldName))
                {
                    return fieldInfo[i].GetValue(obj);
                }
            }
            return null;
        }

        public static ExpandoObject ToDynamic(this object value)
        {
            IDictionary<string, object> expando = new ExpandoObject();

            // value must not be null, because GetType is called on it.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value.GetType()))
                expando.Add(property.Name, property.GetValue(value));

            var fields = value.GetType().GetFields();

            // If a field shares a name with a property, Add throws because ExpandoObject keys must
            // be unique.
            foreach (var field in fields) expando.Add(field.Name, field.GetValue(value));

            return expando as ExpandoObject;
        }
    }
}
