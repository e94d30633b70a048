/*
 * Marks an integer field to be shown as an enum, named either by a type-name string or by a Type.
 * Each constructor fills only its own field and leaves the other null.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Attributes
{
    public class EnumForIntegerAttribute : PropertyAttribute
    {
        public string EditorEnumTypeName;
        public Type EnumType;

        public EnumForIntegerAttribute(string editorTypeName)
        {
            EditorEnumTypeName = editorTypeName;
        }

        public EnumForIntegerAttribute(Type type)
        {
            EnumType = type;
        }
    }
}
