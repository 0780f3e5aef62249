/*
 * Signature for evaluating a script string against a value and a context string, returning an
 * object.
 */
namespace JsonPath
{
    public delegate object JsonPathScriptEvaluator(string script, object value, string context);
}
