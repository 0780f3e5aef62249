/*
 * Callback that receives a value together with its string array of indicies.
 */
namespace JsonPath
{
    public delegate void JsonPathResultAccumulator(object value, string[] indicies);
}
