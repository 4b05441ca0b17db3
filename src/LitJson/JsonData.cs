/*
 * Declares shared LitJson types: Condition values, the exporter, importer and wrapper-factory
 * delegate shapes, and PropertyMetadata.
 */
using System;


namespace LitJson
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);

    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
    public delegate IJsonWrapper WrapperFactory ();

    /// <summary>
    /// Describes one reflected member: its MemberInfo, whether it is a field, and its type.
    /// </summary>
    internal struct PropertyMetadata
    {
        public System.Reflection.MemberInfo Info;
        public bool IsField;
        public System.Type Type;
    }
}
