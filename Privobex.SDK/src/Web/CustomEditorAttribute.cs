/*
 * Names the editor control for a class or property, either directly as a Type or as a type name
 * that is resolved on first use.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class CustomEditorAttribute : Attribute
    {
        private Type type;
        private string typeName;

        public CustomEditorAttribute(Type editorType)
        {
            this.type = editorType;
        }
        public CustomEditorAttribute(string editorTypeName)
        {
            this.typeName = editorTypeName;
        }

        public Type EditorType
        {
            // Resolves typeName on the first read and caches the result in type. Type.GetType
            // returns null for a name it cannot find, so in that case the lookup runs again on
            // every read.
            get { return this.type ?? (this.type = Type.GetType(this.typeName)); }
        }
    }
}
