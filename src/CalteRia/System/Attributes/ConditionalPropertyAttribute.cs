/*
 * Attribute built from a function name; its visibility check returns true for any object passed
 * in.
 */
using System;
using System.Reflection;
namespace CalteRia.Attributes
{
    public class ConditionalPropertyAttribute : Attribute
    {
        public delegate bool ConditionDelegate(object obj);

        MethodInfo _condition;
        Type _type;

        public ConditionalPropertyAttribute(string funcName)
        {
        }

        public bool ShouldPropertyBeVisible(object obj)
        {
            return true;
        }
    }
}
