using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core.Documents
{
    /// <summary>
    /// Binds the type names in a document file to the document types of this library alone, so a
    /// file cannot have any other type built.
    /// </summary>
    public class DocumentSerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var assembly = typeof(IDocument).GetTypeInfo().Assembly;
            var type = assemblyName == assembly.GetName().Name ? assembly.GetType(typeName) : null;
            if (type == null || type.Namespace != typeof(IDocument).Namespace)
            {
                throw new JsonSerializationException($"Type {typeName}, {assemblyName} is not a document type");
            }
            return type;
        }
    }
}
