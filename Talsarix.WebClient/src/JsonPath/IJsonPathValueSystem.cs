/*
 * Abstracts how a JSON path walker inspects values: it tests for and looks up members, lists them,
 * and classifies a value as object, array or primitive. JsonNetValueSystem implements it over
 * Json.NET.
 */
namespace JsonPath
{
    using System.Collections;

    public interface IJsonPathValueSystem
    {
        bool HasMember(object value, string member);
        object GetMemberValue(object value, string member);
        IEnumerable GetMembers(object value);
        bool IsObject(object value);
        bool IsArray(object value);
        bool IsPrimitive(object value);
    }
}
