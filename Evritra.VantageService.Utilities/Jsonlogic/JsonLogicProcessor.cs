using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    public interface IJsonLogicProcessor
    {
        object Evaluate(JToken rule, object data);
    }

    /// <summary>
    /// Evaluates a JsonLogic rule against a context object: a value gives itself, an array gives its evaluated
    /// elements, and an object with one property is an operator of LogicOperators applied to its arguments, which
    /// it gets unevaluated (as JTokens) and evaluates itself.
    /// </summary>
    public class JsonLogicProcessor : IJsonLogicProcessor
    {
        public object Evaluate(JToken rule, object data)
        {
            switch (rule)
            {
                case null:
                    return null;
                case JValue value when value.Type == JTokenType.Date:
                    // JSON has no dates: a text that JToken.Parse read as a date stays text
                    return value.ToString(Formatting.None).Trim('"');
                case JValue value:
                    return value.Value;
                case JArray array:
                    // Every element is evaluated against the same data.
                    return array.Select(item => Evaluate(item, data)).ToArray();
                // Only an object with exactly one property is an operator. Objects with no
                // properties or several properties fall to default and come back as the JObject
                // itself.
                case JObject operation when operation.Count == 1:
                    var property = operation.Properties().First();
                    var func = LogicOperators.GetOperator(property.Name)
                               ?? throw new ArgumentException("Unknown JsonLogic operator: " + property.Name);
                    // A single argument is wrapped, so {"var":"a"} and {"var":["a"]} both pass one
                    // argument.
                    var args = property.Value is JArray list ? list.Children().ToArray() : new[] { property.Value };
                    return func(this, args, data);
                default:
                    return rule;
            }
        }
    }
}
